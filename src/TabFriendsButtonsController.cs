/*
 * Wires the close button to the friends window: a click clears the global all-friends-window flag,
 * then asks the window controller to close.
 */
using UnityEngine;

public class TabFriendsButtonsController : MonoBehaviour 
{
	[SerializeField] private TabFriendsWindowController windowController;
	[SerializeField] private GameObject closeBtn;

	 void Start()
	{
		UIEventListener.Get(closeBtn).onClick += OnCloseClick;
	}

	void OnDestroy()
	{
		UIEventListener.Get(closeBtn).onClick -= OnCloseClick;
	}

	private void OnCloseClick(GameObject btn)
	{
		GlobalSceneManager.AllFriendWinActive = false;
		windowController.Close();
	}
}

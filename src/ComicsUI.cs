/*
 * Comics screen controls: the next and skip buttons both leave for the map. An orientation handler
 * is added to the global scene manager in Awake and removed in OnDestroy.
 */
using UnityEngine;

public class ComicsUI : MonoBehaviour {

	[SerializeField]
	private GameObject nextBtn;
	[SerializeField]
	private GameObject skipBtn;

	private void Awake()
	{
		GlobalSceneManager.instance.onScreenOrientationChange += UpdateOrientation;
		UIEventListener.Get(nextBtn).onClick += OnNextClick;
		UIEventListener.Get(skipBtn).onClick += OnSkipClick;
	}

	private void Start ()
	{
	}
	
	private void OnDestroy()
	{
		// Removing the handler here keeps the global event from holding a handler for a destroyed
		// component.
		GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
	}

	private void UpdateOrientation(ScreenOrientation newOrientation)
	{
	}

	private void OnNextClick(GameObject btn)
	{
		GlobalSceneManager.instance.ShowMap();
	}

	private void OnSkipClick(GameObject btn)
	{
		GlobalSceneManager.instance.ShowMap();
	}
}

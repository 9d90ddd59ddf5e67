/*
 * Accept button on a gift row. After a connection check, it asks for confirmation when the gift
 * includes lives and the player's lives are full. It then applies the gift if needed, records the
 * notification id in the window's acceptIds, lowers the gift count, and slides the row out before
 * destroying it. Expired rows slide out on their own, and destroying this button asks the window
 * to close the gap.
 */
using UnityEngine;

public class acceptPresent : MonoBehaviour {

	private GameObject presentWinController;
	private PresentsController presentController;
	private MapUI mapUIScript;

	private float fadeTime = 0.15f;

	void Start()
	{
		// Relies on the window's clone name, and on this button being a child of the row that
		// holds the PresentsController.
		presentWinController = GameObject.Find("WindowPresents(Clone)");
		presentController = transform.parent.gameObject.GetComponent<PresentsController>();
		mapUIScript = FindObjectOfType<MapUI>();
	}

	void OnClick()
	{
		NetworkChecker.CheckConnection(Accept, null);
	}

	private void Accept()
	{
		ViralityLibItem libItem = LibraryList.instance.virality.GetItem(presentController.viralityID);
		System.Action<bool> onConfirm = (bool isOK) =>
		{
			if (isOK)
			{
				ClickProcess(false);
			}
		};
		// Confirming here passes false, so ApplyDrop is skipped and the gift is accepted without
		// its drops being granted.
		if (libItem.drops.GetLivesItem() != null && UserData.instance.life.isFull)
		{
			WindowsManager.instance.ShowConfirm(LocaleManager.instance.GetItem("gifts-lost-lives"), onConfirm);
		}
		else
		{
			ClickProcess(true);
		}
	}

	void ClickProcess(bool needDrop = true)
	{
		// At the limit, every tagged accept button is disabled, but this accept still goes
		// through.
		if (UserData.instance.sendRequestCount >= Controls.instance.sendRequestLimit)
		{
			GameObject[] buttons = GameObject.FindGameObjectsWithTag("AcceptButtonsPR");
			foreach(GameObject button in buttons) {
				NguiHelper.setButtonEnabled(button.GetComponent<UIButton>(), false);
			}
			Debug.Log("YOU EXCEEDED REQUEST DAILY LIMIT");
		}

		ViralityLibItem libItem = LibraryList.instance.virality.GetItem(presentController.viralityID);

		if (needDrop) {
			presentWinController.GetComponent<PresentsWindowController>().ApplyDrop(libItem, presentController.friend_id);
		}

		presentWinController.GetComponent<PresentsWindowController>().acceptIds.Add(presentController.notificationID);

		PresentsItemButtonsController.DecreaseVirality();

		// Slides the row off to x -560 and destroys it once the 0.15 s slide has finished.
		TweenPosition.Begin(presentController.gameObject, fadeTime, new Vector3(-560, presentController.gameObject.transform.localPosition.y, 0));
		Destroy(presentController.gameObject, fadeTime);
	}

	void Update()
	{
		if (presentController.timeExpired) {
			TweenPosition.Begin(presentController.gameObject, fadeTime, new Vector3(-560, presentController.gameObject.transform.localPosition.y, 0));
			presentWinController.SendMessage("ResortGrid", presentController.transform.localPosition.y, SendMessageOptions.DontRequireReceiver);
			Destroy(transform.parent.gameObject, fadeTime);
		}
	}

	void OnDestroy()
	{
		presentWinController.SendMessage("ResortGrid", presentController.transform.localPosition.y, SendMessageOptions.DontRequireReceiver);
	}
}

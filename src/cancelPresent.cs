/*
 * Decline button on a gift row. After a connection check, it adds the row's notification id to the
 * window's cancelIds, lowers the gift count, and slides the row to x -560 before destroying it
 * after 0.15 s.
 */
using UnityEngine;

public class cancelPresent : MonoBehaviour {

	private GameObject presentWinController;
	private MapUI mapUIScript;

	private float fadeTime = 0.15f;

	void Start()
	{
		presentWinController = GameObject.Find("WindowPresents(Clone)");
		mapUIScript = FindObjectOfType<MapUI>();
	}

	void OnClick()
	{
		NetworkChecker.CheckConnection(Cancel, null);
	}

	private void Cancel()
	{
		presentWinController.GetComponent<PresentsWindowController>().cancelIds.Add(transform.parent.gameObject.GetComponent<PresentsController>().notificationID);

		PresentsItemButtonsController.DecreaseVirality();

		TweenPosition.Begin(transform.parent.gameObject, fadeTime, new Vector3(-560, transform.parent.gameObject.transform.localPosition.y, 0));
		Destroy(transform.parent.gameObject, fadeTime);
	}
}

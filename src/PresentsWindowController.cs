/*
 * Shows the player's pending gift notifications in a scrolling grid and records which ones the
 * player accepts or declines. Start opens the window, and OnOpened waits briefly, checks the
 * network and platform, then requests the list and builds one row per entry, choosing a system or
 * friend layout by sender. The row buttons add notification ids to acceptIds or cancelIds and call
 * ApplyDrop or ResortGrid. The collected ids are sent in comma-joined batches only when the window
 * is closed. A static path refreshes only the stored gift count without building rows.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TALTETRA;
using static TALTETRA.Request;

public class PresentsWindowController : WindowController {

	/// <summary>
	/// Sender id that marks a gift from the game itself rather than from a friend; it is compared
	/// as a string against from_user_id.
	/// </summary>
	private const string SYSTEM_USER = "0";

	[SerializeField] private GameObject closeBtn;
	[SerializeField] private GameObject itemPrefab;
	[SerializeField] UIGrid grid;
	[SerializeField] UILabel exceptionLabel;
	[SerializeField] Texture avatarSystemUser;

	private GameObject scrollBar;
	private PresentsController presentController;

	/// <summary>
	/// Filled by the row buttons while the window is open and sent to the server on close.
	/// </summary>
	public List<string> acceptIds = new List<string>();
	public List<string> cancelIds = new List<string>();

	void Awake()
	{
	}

	protected override void Start () {
		base.Start();

		GlobalSceneManager.PresentWinActive = true;

		scrollBar = GameObject.Find("ScrollBarVertical");

		UIEventListener.Get(closeBtn).onPress += OnCloseClick;
		exceptionLabel.enabled = false;
		scrollBar.SetActive(false);

		Open();
	}

	protected override void OnOpened()
	{
		base.OnOpened();
		StartCoroutine(CheckServerConnection());
	}

	IEnumerator CheckServerConnection()
	{
		// The short delay and both checks run before any request; either failed check shows a
		// localized message in place of the list and stops there.
		yield return new WaitForSeconds(0.2f);
		if (!InternetHelper.Available()) {
			exceptionLabel.text = LocaleManager.instance.GetItem("check-network-connection");
			scrollBar.SetActive(false);
			exceptionLabel.enabled = true;
			yield break;
		}
		if (SettingsManager.GetPlatform() != "vk") {
			exceptionLabel.text = LocaleManager.instance.GetItem("authorization-required");
			scrollBar.SetActive(false);
			exceptionLabel.enabled = true;
			yield break;
		}
		exceptionLabel.enabled = false;
		scrollBar.SetActive(false);
		LoadItems();
	}

	IEnumerator OnLoaded()
	{
		// Waits a frame so the grid sees its new children before repositioning; the scroll view is
		// then pinned to the top.
		yield return new WaitForEndOfFrame();
		grid.Reposition();
		grid.transform.parent.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.Top;
		grid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
	}

	private void OnCloseClick(GameObject btn, bool isPressed)
	{
		if (isPressed) {
			GlobalSceneManager.PresentWinActive = false;
			SendRequestOnServer();
			Close();
		}
	}

	private void LoadItems()
	{
		WindowsManager.instance.ShowLoading();
		RequestVirality.Get(OnViralityItemsGet);
	}

	private void OnViralityItemsGet(ResponseStatus status, string response)
	{
		WindowsManager.instance.HideLoading();

		// Guards against a reply that arrives after the grid is gone. An error status or an error
		// field in the reply leaves the grid empty with no message.
		if (grid == null) {
			return;
		}

		if (status == ResponseStatus.ERROR) {
			return;
		}

		JToken jtoken = JToken.Parse(response);
		if (jtoken["response"]["error"] != null) {
			return;
		}

		JArray items = (JArray)jtoken["response"]["data"];
		// The stored count is the number of entries returned, and it is set before any row is
		// built.
		UserData.instance.viralityCount = items.Count;
		foreach (JToken item in items) {
			GameObject obj = NGUITools.AddChild(grid.gameObject, itemPrefab);
			PresentsController presentController = obj.GetComponent<PresentsController>();

			JObject jsonObject = (JObject)item;

			int virality_id = (int)jsonObject.GetValue("virality_id");
			presentController.viralityID = virality_id;

			string notificationID = jsonObject.GetValue("id").ToString();
			presentController.notificationID = notificationID;

			string from_user_id = jsonObject.GetValue("from_user_id").ToString();
			presentController.friend_id = from_user_id;

			ViralityLibItem libItem = LibraryList.instance.virality.GetItem(virality_id);

			// System gifts get the fixed avatar and the library message. Friend gifts show the
			// action text, plus the friend's avatar when the friend is known and has an avatar
			// url.
			if (from_user_id == SYSTEM_USER) {
				// system messages
				presentController.SetSystemAvatar(avatarSystemUser);
				presentController.SetPresentIcon(libItem.drops.GetIcon(), SYSTEM_USER);
				presentController.SetSystemMessage(libItem.viralityMessage);
			} else {
				// friend messages
				string action = jsonObject.GetValue("action").ToString();
				presentController.SetPresentIcon(libItem.drops.GetIcon(), string.Empty);
				presentController.SetPresentLabel(action);

				BaseFriendData friendData = FriendsManager.GetBySocialId(from_user_id);
				if (from_user_id != SYSTEM_USER && friendData != null && !string.IsNullOrEmpty(friendData.AvatarUrl)) {
					string url = friendData.AvatarUrl;
					presentController.SetAvatar(url);
				}

				presentController.CheckSystemMessage();
			}

			presentController.SetTimeToExpire((int)jsonObject.GetValue("creation") - 5, 0, 0);
		}

		scrollBar.SetActive(true);
		GridIsNull();
		StartCoroutine(OnLoaded());
	}

	/// <summary>
	/// Each list is joined with commas, e.g. ids "12" and "15" become "12,15", and sent in one
	/// call. An empty list sends nothing, and no call is made offline or off the vk platform.
	/// </summary>
	private void SendRequestOnServer()
	{
		if (!InternetHelper.Available()) {
			return;
		}

		if (SettingsManager.GetPlatform() != "vk") {
			return;
		}

		if (acceptIds.Count != 0) {
			var finalAccept = String.Join(",", acceptIds.ToArray());
			RequestVirality.Accept(finalAccept);
		}

		if (cancelIds.Count != 0) {
			var finalCancel = String.Join(",", cancelIds.ToArray());
			RequestVirality.Cancel(finalCancel);
		}
	}

	/// <summary>
	/// Can run without the window open; the reply only updates UserData.instance.viralityCount.
	/// </summary>
	public static void GetPresentsCount()
	{
		if (SettingsManager.GetPlatform() != "vk") {
			return;
		}

		if (!InternetHelper.Available()) {
			return;
		}

		RequestVirality.Get(OnViralityGet);
	}

	private static void OnViralityGet(ResponseStatus status, string response)
	{
		if (status == ResponseStatus.COMPLETE) {
			JToken jtoken = JToken.Parse(response);
			if (jtoken["response"]["error"] != null) {
				return;
			}

			JArray items = (JArray)jtoken["response"]["data"];
			UserData.instance.viralityCount = items.Count;
		}
	}

	/// <summary>
	/// Called through SendMessage with the leaving row's local y. Every row below that bound slides
	/// up one cell over 0.25 s, e.g. with cellHeight 100 a row at y -200 under a bound of -100
	/// moves to -100. An empty grid shows the no-gifts message.
	/// </summary>
	public void ResortGrid(float boundCondition) 
	{
		BetterList<Transform> childs = grid.GetChildList();
		if (childs.size == 0) {
			Debug.LogWarning("ARRAY SIZE IS NULL");
			scrollBar.SetActive(false);
			exceptionLabel.enabled = true;
			exceptionLabel.text = LocaleManager.instance.GetItem("no-gifts");
		}
		foreach (Transform child in childs) {
			if (child.localPosition.y < boundCondition) {
				TweenPosition.Begin(child.gameObject, 0.25f, child.transform.localPosition + new Vector3(0, grid.cellHeight, 0));
			}
		}
	}

	private void GridIsNull()
	{
		BetterList<Transform> childs = grid.GetChildList();
		if (childs.size == 0) {
			scrollBar.SetActive(false);
			exceptionLabel.enabled = true;
			exceptionLabel.text = LocaleManager.instance.GetItem("no-gifts");
		}
	}

	/// <summary>
	/// Grants and saves the gift's drops first. If the library item names a follow-up gift, that
	/// gift's message is personalised with the player's first name and shown in a confirm box
	/// before a notification is sent to the friend.
	/// </summary>
	public void ApplyDrop(ViralityLibItem libItem, string friendID)
	{
		UserData.instance.ApplyDrops(libItem.drops);
		UserData.instance.Save();
		if (libItem.giveVirality != 0) {
			ViralityLibItem viralityObject = LibraryList.instance.virality.GetItem(libItem.giveVirality);
			string notificationMessage = System.Text.RegularExpressions.Regex.Replace(viralityObject.viralityMessage, "{friend.name}", UserData.instance.firstName);

			int length = 0;
			// When a closing brace remains, any bracketed segment is removed for sex values "2" or
			// "0" and replaced by "а" otherwise, then every brace and colon is stripped.
			if (notificationMessage.Contains("}")) {
				try {
					length = notificationMessage.IndexOf("}");
				} catch (Exception e) {
					Debug.LogError("Item exception " + e);
				}
				int length2 = notificationMessage.IndexOf("]");
				string text = notificationMessage.Substring(length, length2 - length);
				string[] array = text.Split(new char[]
				                            {
					'|'
				});
				if (UserData.instance.sex == "2" || UserData.instance.sex == "0") {
					notificationMessage = System.Text.RegularExpressions.Regex.Replace(notificationMessage, @"\[([^]]*)\]", string.Empty);
				} else {
					notificationMessage = System.Text.RegularExpressions.Regex.Replace(notificationMessage, @"\[([^]]*)\]", "а");
				}
				notificationMessage = notificationMessage.Replace("{", string.Empty);
				notificationMessage = notificationMessage.Replace(":", string.Empty);
				notificationMessage = notificationMessage.Replace("}", string.Empty);
			}

			Action<bool> onConfirm = (bool isOK) =>
			{
				if (isOK) {
					Debug.Log("FINAL = " + notificationMessage);
					WindowsManager.instance.ShowLoading();
					// Subscribed for each send and removed again in OnNotificationDone, so each
					// reply is handled once.
					VKSDK.onNotificationDone += OnNotificationDone;
					VKSDK.SendAppNotification(friendID, notificationMessage, "request", "send_gift");
				}
			};
			string windowMessage = LocaleManager.instance.GetItem("request-confirm").Replace("{text}", notificationMessage);
			WindowsManager.instance.ShowConfirm(windowMessage, onConfirm);
		}
	}

	private void OnNotificationDone(string response)
	{
		WindowsManager.instance.HideLoading();
		VKSDK.onNotificationDone -= OnNotificationDone;
		if (VKSDK.Success(response)) {
			string windowMessage = LocaleManager.instance.GetItem("request-success-send-gift");
			WindowsManager.instance.ShowPopup(windowMessage);
		} else {
			string windowMessage = LocaleManager.instance.GetItem("request-fail-send-gift");
			WindowsManager.instance.ShowPopup(windowMessage);
		}
	}
}

/*
 * Builds the presents window. After a short delay it checks the network and sync state, requests
 * the present list from the server, adds one grid item per entry and fills each item on a later
 * frame from its JSON. Items keep accept actions in separate landscape and portrait lists, so the
 * get-all button can invoke them for whichever layout is showing. The loading splash stays until
 * two completion signals arrive, one from OnLoaded and one from the orientation coroutine. On
 * destroy it sends whatever ids are in acceptIds and cancelIds to the server as comma-joined
 * lists, and a static path counts still-valid presents without opening the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class PresentsUI : ScrollableUI
{
	/// <summary>
	/// Number of CheckNeedHideSplash calls needed before the splash hides.
	/// </summary>
	private const int NEED_HIDE_SPLASH = 2;
	/// <summary>
	/// Sender id that marks a system present; it is also passed on as the boost gift type.
	/// </summary>
	private const string SYSTEM_USER = "0";

	[SerializeField]
	GameObject itemGridPrototype;
	[SerializeField]
	UILabel exceptionLabel;

	[SerializeField]
	private Texture avatarSystemUser;

	[SerializeField]
	GameObject getAllButton;

	/// <summary>
	/// When set, network and sync checks are bypassed and the response is replaced with
	/// DrasaVan.mail data.
	/// </summary>
	public static bool testMail = false;

	/// <summary>
	/// Never reset, so once it reaches 2 every later call hides the splash again.
	/// </summary>
	int canHideSplash = 0;

	public int CurrentAction { get; set; }

	public List<PresentsItemButtonsActions> landscapeGetAllActionList = new List<PresentsItemButtonsActions>();
	public List<PresentsItemButtonsActions> portraitGetAllActionList = new List<PresentsItemButtonsActions>();
	public List<string> acceptIds = new List<string>();
	public List<string> cancelIds = new List<string>();

	protected override void Awake()
    {
        base.Awake();
        UIEventListener.Get(getAllButton).onClick+= OnGetAllButtonClick;
        // Kept off until OnLoaded turns it back on, five frames after the items are created.
        orientationController.enabled = false;
        StartCoroutine(CheckServerConnection());
    }

    protected override void Start()
    {
    	DebugLogger.StartTracking("Mail");
        base.Start();

        exceptionLabel.enabled = false;


		AudioManager.instance.RemoveMusic("level");
        if (!AudioManager.instance.HasMusic("map"))
        {
            GameObject obj = AudioManager.instance.PlayLooped("map_theme_1_1", true, AudioManager.instance.gameObject);
            AudioManager.instance.AddMusic("map", obj);
        }

    }

    protected override void OnDestroy()
    {
    	// Reset here, so test mode lasts for one window only.
    	testMail = false;
    	GlobalSceneManager.PresentWinActive = false;
    	// Pending accepts and cancels are sent only here, when the window closes, and are not sent
    	// if the network is down or the account is not synchronized.
    	SendRequestOnServer();
        base.OnDestroy();
        DebugLogger.FinishTracking("Mail");
    }

    protected override IEnumerator ChangeOrientationCoroutine()
	{
        GlobalSceneManager.instance.ShowSplash();
		HideAnimatedElements();
		// The splash duration is split in two so that the scroll view is reset while the splash
		// still covers it.
		yield return new WaitForSeconds(GlobalSceneManager.splashDuration / 2);
		ResetScrollView();
		yield return new WaitForSeconds(GlobalSceneManager.splashDuration / 2);
		// Counts toward the two calls that CheckNeedHideSplash needs.
		CheckNeedHideSplash();
		Array.ForEach(animatorsList, (f) => f.Restart());
		ShowAnimatedElements();
	}

	private IEnumerator OnLoaded()
	{
		// Five end-of-frame waits let the per-item fill coroutines, which each wait one frame,
		// finish before orientation handling and the empty check run.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		orientationController.enabled = true;
		
		if(GetLeftedItemGridCount() <= 0) {
			TurnOffGetAllButton();
		}

		CheckNeedHideSplash();
	}

	private void CheckNeedHideSplash()
	{
		canHideSplash++;
		if(canHideSplash >= NEED_HIDE_SPLASH)
		{
			GlobalSceneManager.instance.HideSplash();
			// Starts scrollViewAnimator with an offset of minus the screen height times Ratio,
			// over 0.25 seconds.
			scrollViewAnimator.AnimateToCurrentPosition(new Vector2(0, -Screen.height * Ratio), 0, 0.25f);
		}
	}

	private IEnumerator CheckServerConnection()
	{
		// Without a network or sync, the window only shows an error label and makes no further
		// attempt; testMail skips both checks.
		yield return new WaitForSeconds(0.2f);
		if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable() && !testMail)
		{
			exceptionLabel.text = LocaleManager.instance.GetItem("check-network-connection");
			exceptionLabel.enabled = true;
		}
		else if (!SettingsManager.IsSynchronized() && !testMail) 
		{
			exceptionLabel.text = LocaleManager.instance.GetItem("authorization-required");
			exceptionLabel.enabled = true;
		}
		else
		{
			exceptionLabel.enabled = false;
			LoadItems();
		}
	}

	private void OnGetAllButtonClick(GameObject btn)
	{
		DebugLogger.StepTracking("Mail", string.Format("OnGetAllButtonClick {0}", btn));
		// Accept actions run only after NetworkChecker reports a connection; null is passed as its
		// second callback.
		NetworkChecker.CheckConnection(InvokeAcceptActionsFromList, null);
	}

	public void TurnOffGetAllButton()
	{
		getAllButton.GetComponent<Collider>().enabled = false;
        getAllButton.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, true);
	}

	public void AddGetAllActionInList(bool isLandscape, PresentsItemButtonsActions actions)
	{
		if(isLandscape) {
			landscapeGetAllActionList.Add(actions);
		} else {
			portraitGetAllActionList.Add(actions);
		}
	}

	public void RemoveGetAllActionFromList(bool isLandscape, PresentsItemButtonsActions actions)
	{
		// Any removal resets CurrentAction to 0.
		CurrentAction = 0;
		if(isLandscape) {
			landscapeGetAllActionList.Remove(actions);
		} else {
			portraitGetAllActionList.Remove(actions);
		}
	}

	public void InvokeAcceptActionsFromList()
	{
		// Only the list for the current orientation runs, because the two lists hold the actions
		// of the landscape and portrait views separately.
		if(orientationController.IsLandscape()) {
			foreach (PresentsItemButtonsActions actions in landscapeGetAllActionList) 
			{
				actions.acceptAction.Invoke();
			}
		} else {
			foreach (PresentsItemButtonsActions actions in portraitGetAllActionList) 
			{
				actions.acceptAction.Invoke();
			}
		}

	}

	public void InvokeAcceptWithoutAlertActionsFromList(bool isLandscape)
	{
		if(isLandscape) {
			foreach (PresentsItemButtonsActions actions in landscapeGetAllActionList) 
			{
				actions.acceptWithoutAlertAction.Invoke();
			}
		} else {
			foreach (PresentsItemButtonsActions actions in portraitGetAllActionList) 
			{
				actions.acceptWithoutAlertAction.Invoke();
			}
		}

	}

	private void LoadItems() 
	{
		TALTETRA.RequestVirality.Get(OnViralityItemsGet);
	}

	private void OnViralityItemsGet(TALTETRA.Request.ResponseStatus status, string response)
	{
		DebugLogger.StepTracking("Mail", string.Format("OnViralityItemsGet status {0} response {1}", status, response));

		if(itemsGrid == null) {
			return;
		}

		// An error status, or an error field in the reply, returns without building items or
		// showing the no-gifts label, so the window stays empty.
		if(status == TALTETRA.Request.ResponseStatus.ERROR) {
			return;
		}

		JToken root = JToken.Parse(response);
		if(root["response"]["error"] != null) {
			return;
		}

		if(testMail) {
			// The real reply has already been parsed and error-checked; the test payload then
			// replaces the whole root.
			root = DrasaVan.mail.ResponseMail();
		}

		JArray data = (JArray)root["response"]["data"];

		// Counts every entry, expired ones included, unlike OnViralityGet.
		UserData.instance.viralityCount = data.Count;

		foreach(JToken j in data)
		{
			PresentsItemController goItem = NGUITools.AddChild(itemsGrid.gameObject, itemGridPrototype).GetComponent<PresentsItemController>();
			// Each item is filled one frame later by its own coroutine, so CheckIsGridNull below
			// sees the new children but not their content.
			StartCoroutine(LoadAllDataFromJTokenToItem(j, goItem));
		}
		CheckIsGridNull();

		StartCoroutine(OnLoaded());
	}

	private IEnumerator LoadAllDataFromJTokenToItem(JToken token, PresentsItemController goItem)
	{
		yield return new WaitForEndOfFrame();
		JObject jsonObject = (JObject)token;

		int viralityId = (int)jsonObject.GetValue("virality_id");
		goItem.viralityID = viralityId;

		string notificationId = jsonObject.GetValue("id").ToString();
		goItem.notificationID = notificationId;

		// On platforms other than vk and ok every present is treated as a system one.
		string userId = SYSTEM_USER;
		if (SettingsManager.IsPlatform("vk"))
		{
			userId = jsonObject.GetValue("from_user_id").ToString();
		}
		else if (SettingsManager.IsPlatform("ok"))
		{
			userId =  jsonObject.GetValue("from_user")["platform_id"].ToString();
		}


        goItem.friend_id = userId;

		ViralityLibItem libItem = ViralityLibrary.instance.GetItem(viralityId);

		if(userId == SYSTEM_USER) {
			goItem.SetSystemAvatar(avatarSystemUser);
			// System presents pass "0" as the gift type, so the boost icon is shown, with the
			// 75x75 size in the icon path swapped for 256x256.
			goItem.SetupButtonForSystem(libItem.drops.GetIcon().Replace("75x75", "256x256"), SYSTEM_USER);
			goItem.SetSystemLabels();
		} else {
			string action = jsonObject.GetValue("action").ToString();

			// An empty gift type selects the life icon and the life labels, so the icon name has
			// no effect here.
			goItem.SetupButtonForSystem(libItem.drops.GetIcon(), string.Empty);
			goItem.SetDescription(action, string.Empty);
			
       		// A sender who is not in the friends list leaves the name label and the avatar
       		// unchanged.
       		BaseFriendData friend = FriendsManager.friendsList.Find(fr => fr.SocialId == userId);

			if (userId != SYSTEM_USER && friend != null)
			{
				goItem.SetFriendNameLabel(friend.FirstName, friend.LastName);
				if(!string.IsNullOrEmpty(friend.AvatarUrl)) {
					goItem.SetAvatar(friend.AvatarUrl);
				}
			}

			goItem.SetUserMessage();
		}

		// Example: a creation time of 1000 with a lifetime of 3600 yields an expireTime of 4595,
		// the same value that OnViralityGet computes.
		goItem.SetTimeToExpire((int)jsonObject.GetValue("creation") - 5, 0, 0) ;
	}

	private void SendRequestOnServer()
	{
		DebugLogger.StepTracking("Mail", "SendRequestOnServer");
		if(!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable()) 
	    {
	    	return;
	    }

		if (SettingsManager.IsSynchronized())
		{
			if (acceptIds.Count != 0)
			{
				string acceptReqIds = string.Join(",", acceptIds.ToArray());
				TALTETRA.RequestVirality.Accept(acceptReqIds);
			}

			if (cancelIds.Count != 0)
			{
				string cancelReqIds = string.Join(",", cancelIds.ToArray());
				TALTETRA.RequestVirality.Cancel(cancelReqIds);
			}
		}
	}

	public static void GetPresentsCount()
	{
		if (SettingsManager.IsSynchronized() && Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
		{
			TALTETRA.RequestVirality.Get(OnViralityGet);
		}
	}

	private static void OnViralityGet(TALTETRA.Request.ResponseStatus status, string response)
	{
		DebugLogger.StepTracking("Mail", string.Format("OnViralityGet status {0} response {1}", status, response));
		if(status == TALTETRA.Request.ResponseStatus.SUCCESS)
		{
			JToken root = JToken.Parse(response);
			if (root["response"]["error"] != null)
			{
				return;
			}

			JArray data = (JArray)root["response"]["data"];

			int validvirality = 0;
			foreach (JToken j in data)
			{
				JObject jsonObject = (JObject)j;
				// Uses the same expiry as an item: a creation time of 1000 and a lifetime of 3600
				// give 4595, so at timestamp 4595 t is 0 and the present no longer counts.
				int createTime = (int)jsonObject.GetValue("creation") - 5;
				int dataPacking = createTime + Controls.instance.viralityLifetime;
				int t = dataPacking - PFExtensions.PFExtension.GetTimestamp();

				if(t > 0) {
					validvirality++;
				}
			}

			// Updated only on success; after an error the previous count stays.
			UserData.instance.viralityCount = validvirality;
		}
	}

	public int GetLeftedItemGridCount()
	{
		return itemsGrid.transform.childCount;
	}

	/// <summary>
	/// Every child whose local y is below boundCondition slides up by one cellHeight over 0.25
	/// seconds; an empty grid shows the no-gifts label instead.
	/// </summary>
	public void ResortGrid(float boundCondition)
	{
		List<Transform> children = new List<Transform>(itemsGrid.GetChildList());
		if(children.Count == 0) 
		{
			Debug.LogWarning("ARRAY SIZE IS NULL");
			exceptionLabel.enabled = true;
			exceptionLabel.text = LocaleManager.instance.GetItem("no-gifts");
		}

		foreach (Transform tr in children) 
		{
			if (tr.localPosition.y < boundCondition)
			{
				TweenPosition.Begin(tr.gameObject, 0.25f, tr.localPosition + new Vector3(0, itemsGrid.cellHeight));
			}
		}
	}

	protected override void RebuildGridChangeablePart()
	{
		// Hook that runs mid-rebuild while the scroll view is invisible; it disables the get-all
		// button once no items remain.
		if(GetLeftedItemGridCount() <= 0) {
			TurnOffGetAllButton();
		}
	}

	private void CheckIsGridNull()
	{
		List<Transform> children = new List<Transform>(itemsGrid.GetChildList());
		if(children.Count == 0) 
		{
			exceptionLabel.enabled = true;
			exceptionLabel.text = LocaleManager.instance.GetItem("no-gifts");
		}
	}

	public void ApplyDrop(ViralityLibItem libItem, string friendId)
	{
		UserData.instance.ApplyDrops(libItem.drops);
		UserData.instance.Save();
	}
}

/*
 * Drives a reward window with three tasks (signing in, rating the app and sharing with a friend)
 * and a reward button that unlocks only when all three are done. Start wires the same handlers to
 * both the portrait and landscape views. CheckShareFriendsDone, CheckTick and AvailableReward then
 * read the sync state and UserData flags to mark each task done or available, hide the loading
 * indicator and open the window. Each task handler hands off to WindowsManager or the platform and
 * closes the window. OnRewardClick applies the goal's drops, saves and requests a sync. OnClosed
 * refreshes the map counter and runs the callback stored by Load.
 */
using PFExtensions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using TALTETRA;

public class BulbulyatorWindowController : PanelWindowController
{
	[System.Serializable]
	struct rateSettings
	{
		public string iOSAppLink;
		public string AndroidAppLink;
	}

	private const string bt02downState = "btn_02_down";
	private const string bt03downState = "btn_03_down";
	/// <summary>
	/// Selects the candidate pool for ShareWithFriends: true means friends outside the app, false
	/// means friendsList. Each share click resets it to true, and it flips to false once the first
	/// pool is used up.
	/// </summary>
	private bool _seekFriendForInvite = true;

	[SerializeField]
	private GameObject closeBtn;
	[SerializeField]
	private GameObject notificationBtn;

	[SerializeField]
	private GameObject catPlace;
	[SerializeField]
	private GameObject tutorialCat;
	[SerializeField]
	private GameObject cloud;
	[SerializeField]
	private UIWidget progressBarForeground;
	private BulbulyatorWindowView portraitView;
	private BulbulyatorWindowView landscapeView;

	[SerializeField]
	private rateSettings rateSetting;
	/// <summary>
	/// Goal item 1 from GoalLibrary, fetched in Start. Its drops set the button label and are what
	/// OnRewardClick grants.
	/// </summary>
	private GoalLibItem libItem;

	private GameObject uiRootGameObject;

	/// <summary>
	/// Set by Load and invoked from OnClosed, so Load must run before the window closes for the
	/// callback to fire.
	/// </summary>
	private System.Action _callback;

	protected override void Start ()
	{
		DebugLogger.StartTracking("Bulbulator");

		base.Start ();

		// Loading stays visible until CheckTick, at the end of Start, hides it.
		WindowsManager.instance.ShowLoading();
		uiRootGameObject = GameObject.Find ("UI Root");
		libItem = GoalLibrary.instance.GetItem(1);

		portraitView = uiPortrait.GetComponent<BulbulyatorWindowView>();
		landscapeView = uiLandscape.GetComponent<BulbulyatorWindowView>();
		// The label shows the goal's currency2 amount, so a count of 50 becomes "+50". Both views
		// get the same text because either orientation may be shown.
		string rateBtnLabel = "+" + libItem.drops.GetCurrency2Count();
		portraitView.SetGoalLabel(rateBtnLabel);
		landscapeView.SetGoalLabel(rateBtnLabel);

		UIEventListener.Get(closeBtn).onClick += OnCloseClick;

		UIEventListener.Get(portraitView.AuthBtn).onClick += OnAuthClick;
		UIEventListener.Get(landscapeView.AuthBtn).onClick += OnAuthClick;

		UIEventListener.Get(portraitView.RateBtn).onClick += OnRateClick;
		UIEventListener.Get(landscapeView.RateBtn).onClick += OnRateClick;

		UIEventListener.Get (portraitView.ShareBtn).onClick += OnShareClick;
		UIEventListener.Get(landscapeView.ShareBtn).onClick += OnShareClick;
		UIEventListener.Get(portraitView.RewardBtn).onClick += OnRewardClick;
		UIEventListener.Get(landscapeView.RewardBtn).onClick += OnRewardClick;

		// CheckShareFriendsDone runs first so that CheckTick's SetShareDone can replace its result
		// with the disabled, ticked state when sharing is already done.
		CheckShareFriendsDone ();
		CheckTick ();
	}

	protected override void OnOrientationChanged()
	{
		DebugLogger.StepTracking("Bulbulator", "OnOrientationChanged");

		// Orientation changes before the window has opened are ignored, since AvailableReward
		// calls Open only at the end of Start.
		if (isOpened)
		{
			base.OnOrientationChanged();
		} 

	}

	public void Load(System.Action callback)
	{
		_callback = callback;
	}

	/// <summary>
	/// Sharing is offered only to a synchronized user who has not shared yet; otherwise the share
	/// button is disabled.
	/// </summary>
	private void CheckShareFriendsDone()
	{
		if (SettingsManager.IsSynchronized () && !UserData.instance.shareFriendsDone) {
			portraitView.SetShareAvailable (true);
			landscapeView.SetShareAvailable (true);
		} else {
			portraitView.SetShareAvailable (false);
			landscapeView.SetShareAvailable (false);
		}
	}

	/// <summary>
	/// Marks each finished task with a tick and then settles the reward button, which also opens
	/// the window. Restarting the tweens and setting the panel alpha to 1 makes the contents
	/// visible with their entry animation.
	/// </summary>
	private void CheckTick()
	{

		if (SettingsManager.IsSynchronized()) {
			portraitView.SetAuthDone();
			landscapeView.SetAuthDone();
		}
		if (UserData.instance.shareFriendsDone)
		{
			portraitView.SetShareDone();
			landscapeView.SetShareDone();
		}
		if (UserData.instance.appRateDone)
		{
			portraitView.SetRateDone();
			landscapeView.SetRateDone();
		}

		AvailableReward();
		WindowsManager.instance.HideLoading();
		System.Array.ForEach(animatorsList, f => f.Restart());
		changebaleObjectsPanel.alpha = 1f;
	}

	private void AvailableReward()
	{
		// The reward unlocks only when all three conditions hold: synchronized (auth), app rated
		// and friends shared.
		if (SettingsManager.IsSynchronized() && UserData.instance.appRateDone && UserData.instance.shareFriendsDone)
		{
			portraitView.SetRewardAvailable(true);
			landscapeView.SetRewardAvailable(true);
		}
		else
		{
			portraitView.SetRewardAvailable(false);
			landscapeView.SetRewardAvailable(false);
		}

		// Open is called only while the window is not yet open, so repeated checks do not reopen
		// it.
		if (!isOpened) Open(true);
	}

	private void OnCloseClick(GameObject btn)
	{
		AnimateForExit();
	}

	private void OnAuthClick(GameObject btn)
	{
		DebugLogger.StepTracking("Bulbulator", $"OnAuthClick {btn}");

        // Runs only when authorization reports back. It switches to map 0 and logs the AUTHORISED
        // step before sending pending events.
        System.Action<bool, string> authSyncSuccess = (isNewUser, syncType) => {
            GlobalSceneManager.instance.ShowMap (0);
            LogTable.AddTransactionBulbulatorStepClick((int)LogTable.BulbulatorStepType.AUTHORISED);
            Main.instance.pfevents.LogSend();
        };

        WindowsManager.instance.ShowAuthorize(authSyncSuccess);
	}

	private void OnRateClick(GameObject btn)
	{
		DebugLogger.StepTracking("Bulbulator", $"OnRateClick {btn}");

        System.Action successCallback = () => {
            Close(false, true);
            WindowsManager.instance.ShowRateApp();
        };

        // The window closes and the rate dialog appears only after the connection check calls back
        // with success.
        NetworkChecker.CheckConnection(successCallback);
	}

	private void OnLikeClick(bool isOK)
	{
		DebugLogger.StepTracking("Bulbulator", $"OnLikeClick {isOK}");

		if (isOK) {
			Close (false, true);

			Debug.Log ("Like VK group");

			Application.OpenURL ("https://group.example/community");

			Debug.Log ("Group like successful");
			UserData.instance.likeGroupDone = true;
			UserData.instance.Save(false);
		} else {
			Close (false, true);
		}
	}

	private void OnShareClick(GameObject btn)
	{
		DebugLogger.StepTracking("Bulbulator", $"OnShareClick {btn}");

		// Each click starts again from the pool of friends outside the app.
		_seekFriendForInvite = true;
		WindowsManager.instance.ShowLoading ();
		ShareWithFriends ();
	}

	private void ShareWithFriends()
	{
		// Builds a fresh candidate list from the pool chosen by _seekFriendForInvite. It leaves
		// out any friend whose SocialId is already a key in FriendsRequestLife.
		ShareWithFriends(_seekFriendForInvite ? 
			new List<BaseFriendData>(
				FriendsManager.nonAppFriendsList.Where(friend => 
					UserData.instance.FriendsRequestLife.Keys.All(id => id != friend.SocialId))
				) : 
			new List<BaseFriendData>(
				    FriendsManager.friendsList.Where(friend => 
					UserData.instance.FriendsRequestLife.Keys.All(id => id != friend.SocialId))
			));
	}

	/// <summary>
	/// Picks one random candidate, removes it from the list and sends it a notification. On Fail
	/// the callback calls this method again with the same shrunken list, so each friend is tried at
	/// most once. Example: with three candidates, if index 1 fails the retry draws from the other
	/// two. Once all three fail the list is empty and the else branch switches to the in-app pool.
	/// If that pool is empty too, an info alert is shown.
	/// </summary>
	private void ShareWithFriends(List<BaseFriendData> friends)
	{
		DebugLogger.StepTracking("Bulbulator", $"ShareWithFriends {friends.Count}");

		if (friends.Count > 0)
		{
			// The invite pool uses the INVITE virality entry and the in-app pool uses
			// FRIEND_NON_APP.
			int viralityType = _seekFriendForInvite ? 
					(int)ViralityLibrary.cacheType.INVITE : 
					(int)ViralityLibrary.cacheType.FRIEND_NON_APP;
			ViralityLibItem viralityItem = ViralityLibrary.instance.GetByType(viralityType);

			int index = UnityEngine.Random.Range(0, friends.Count);
			string friendId = friends[index].SocialId;
	
			System.Action<List<SocialResponse>> inviteCallBack = response => {
				
				// Success records the share, saves shareFriendsDone and closes the window. Cancel
				// only hides loading, which leaves the window open for another try.
				foreach (SocialResponse r in response) {
					switch (r.state) {
					case SocialResponseState.Success: 
						LogTable.AddTransactionBulbulatorStepClick((int)LogTable.BulbulatorStepType.SHARE_SUCCESS);
						Main.instance.pfevents.LogSend();
						WindowsManager.instance.HideLoading ();
						UserData.instance.shareFriendsDone = true;
						UserData.instance.Save(true);
						Close (false, true);
						break;

					case SocialResponseState.Fail:
						ShareWithFriends(friends);
						break;

					case SocialResponseState.Cancel:
						WindowsManager.instance.HideLoading();
						break;
					}
				}

			};

			// Only a FRIEND_NON_APP entry gets localized text, with the friend's first name, full
			// name and sex put in place of the placeholders. Other entries use their fixed wall
			// message.
			string messageText = viralityItem.type == ((int)ViralityLibrary.cacheType.FRIEND_NON_APP).ToString() ? 
				LocaleManager.instance.GetItem(viralityItem.ViralityTextId, new string[] 
				{ 
					"{friend.name}", 
					friends[index].FirstName, 
					"{friend.fullname}", 
					friends[index].FullName, 
					"{friend.sex:sex}", 
					friends[index].PlatformSex 
				}) : viralityItem.wallMessage;

			string message = messageText;

			// The friend is removed before sending so a Fail retry cannot pick them again.
			// friendId and the message were read from the list before the removal.
			friends.RemoveAt(index);
			PlatformCurrent.Notification(message, new string[] { friendId }, "send_invite", inviteCallBack);
		} else {
			// When the invite pool is empty, the flag flips and the list is rebuilt from in-app
			// friends. The return stops the alert from showing on this first pass.
			if (_seekFriendForInvite) {
				_seekFriendForInvite = false;
				ShareWithFriends ();
				return;
			}
			WindowsManager.instance.HideLoading ();
			WindowsManager.instance.ShowInfo (LocaleManager.instance.GetItem ("no-friends-alert-title"), LocaleManager.instance.GetItem ("no-friends-alert-description"));
		}
	}

	private void OnRewardClick(GameObject btn)
	{
		DebugLogger.StepTracking("Bulbulator", $"OnRewardClick {btn}");

		// Clearing this flag marks the goal as claimed before the drops are applied and saved.
		UserData.instance.bulbulyatorActive = false;

		LogTable.AddTransactionBulbulatorStepClick ((int)LogTable.BulbulatorStepType.GET);
        Main.instance.pfevents.LogSend();
		UserData.instance.ApplyDrops (libItem.drops);
		UserData.instance.Save(true);

		// The map UI is refreshed only in the map scene and only if a MapUI instance exists.
		if (GlobalSceneManager.instance.IsMapScene())
		{
			MapUI mapUI = MapUI.instance;
			if (mapUI != null)
			{
				mapUI.CheckBulbylator();
			}
		}

		string platform = SettingsManager.GetPlatform();
		string authKey = SettingsManager.GetId ();

		// Requests a sync for the current platform and id right after the save.
		RequestSync.Default(platform, authKey, null, true);

		Close(false, true);
		WindowsManager.instance.ShowRewardInformer(libItem.drops.items);
	}

	private int GetRewardCount(Drops drops)
	{
		int count = 0;

		if (drops.items != null && drops.items.Count > 0)
		{
			BaseDropItem item = drops.items[0];

			if(item is MoneyDropItem)
			{
				MoneyDropItem mItem = item as MoneyDropItem;
				count = mItem.count;
			}
		}

		return count;
	}

	/// <summary>
	/// The map counter refresh and the Load callback both run before the base close logic.
	/// </summary>
	protected override void OnClosed()
	{
		if (GlobalSceneManager.instance.IsMapScene())
		{
			MapUI mapUI = MapUI.instance;
			if (mapUI != null)
			{
				mapUI.UpdateBulbulyatorCounter();
			}
		}

		if (_callback != null) {
			_callback();
		}

		base.OnClosed();
	}

	protected override void OnDestroy()
	{
		DebugLogger.FinishTracking("Bulbulator");
	}
}

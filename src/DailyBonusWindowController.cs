/*
 * Runs the daily bonus window. It shows five days of rewards, lets the user claim today's bonus
 * after a server date check, and can pair the claim with a notification to a random friend for
 * extra gold. Start looks up candidate friends, fills both orientation views and opens the window.
 * Continue goes through a connection check and a server timestamp request. It then either grants
 * the bonus at once or sends the friend notification, whose success response grants it.
 * activeDailyBonus is passed to the Load callback on close and stays true unless the bonus was
 * granted or the claim ended in an error.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PFExtensions;
using Newtonsoft.Json.Linq;

public class DailyBonusWindowController : PanelWindowController
{
	/// <summary>
	/// Records whether the shown friend came from the invite list (true) or the regular friends
	/// list (false).
	/// </summary>
	private bool isFriendForInvite = true;
    /// <summary>
    /// Empty until OnFriendsGot picks a friend. While it is empty, Continue grants the bonus
    /// without any notification.
    /// </summary>
    private string friendId = string.Empty;
    private bool activeDailyBonus = true;
    private DailyBonusWindowView portraitView;
	private DailyBonusWindowView landscapeView;

    [SerializeField]
	private UIToggle shareToggle;
    [SerializeField]
	private GameObject friendPanel;
    [SerializeField]
	private DownloadTexTop friendAvatar;

    [SerializeField]
	private GameObject closeBtn;
    [SerializeField]
	private GameObject continueBtn;

    /// <summary>
    /// Result of CalcDailyBonus, used only in log output when the timestamp arrives.
    /// </summary>
    private DateTime startTime;
    private BaseFriendData viralityFriendData;

    private System.Action<bool> callback;

    /// <summary>
    /// Set only by GiveDailyBonus, so it stays null until a bonus is granted in this window.
    /// </summary>
    private Drops bonusDrops;

    public void Load(System.Action<bool> callback)
    {
        this.callback = callback;
    }

	protected override void Start()
	{
		DebugLogger.StartTracking("Daily Bonus");

		base.Start();

		isFriendForInvite = true;

		UIEventListener.Get(closeBtn).onClick += OnCloseClick;
		UIEventListener.Get(continueBtn).onClick += OnContinueClick;

		TurnOffFriendPanel();

		startTime = UserData.instance.CalcDailyBonus();

		// The friend lookup runs only when Controls enables invites, and then through
		// IsOnVirality.
		if (Controls.instance.daily_bonus_invite_enabled) {
			UserData.IsOnVirality(new System.Action(InviteFriends));
		}
		portraitView = uiPortrait.GetComponent<DailyBonusWindowView>();
		landscapeView = uiLandscape.GetComponent<DailyBonusWindowView>();

		portraitView.SetBonusItems();
		landscapeView.SetBonusItems();

		Open(true);
	}

	private void InviteFriends()
	{
		DebugLogger.StepTracking("Daily Bonus", "InviteFriends");

		// No lookup happens for unsynchronized users, without network, or on the local platform.
		if (!SettingsManager.IsSynchronized ()
			|| !Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable ()
			|| SettingsManager.IsPlatform (PlatformLocal.name)) {
			
			return;
		}
		try {
			
			PlatformCurrent.GetFriendsInvite(new System.Action<List<JToken>>(OnFriendsGot));
		} catch (Exception err) {
			Debug.Log (err.Message + " " + err.StackTrace);
		}
	}

	private void OnFriendsGot(List<JToken> friends)
	{
		DebugLogger.StepTracking("Daily Bonus", $"OnFriendsGot {friends.Count}");

		// One random friend becomes the notification target. The avatar and panel are switched off
		// and on so they refresh with the new data. The avatar and id are read from different JSON
		// keys depending on the current platform.
		if (friends.Count > 0)
		{
			int index = UnityEngine.Random.Range (0, friends.Count);
			TurnOffFriendAvatar ();
			TurnOffFriendPanel ();
			TurnOnFriendPanel ();
			TurnOnFriendAvatar (friends [index] [SettingsManager.IsPlatform ("vk") ? "photo_50" : "pic_1"].ToString ());		
			friendId = friends [index] [SettingsManager.IsPlatform ("vk") ? "id" : "uid"].ToString ();
		}
		else if(isFriendForInvite)
		{
            isFriendForInvite = false;

            PlatformCurrent.GetFriends(new System.Action<List<Newtonsoft.Json.Linq.JToken>>(OnFriendsGot));
        }
    }

	protected override void OnOrientationChanged()
	{
		DebugLogger.StepTracking("Daily Bonus", "FriendRequest");

		// Before the first open, an orientation change shows the contents at once and marks the
		// window opened, instead of running the base transition.
		if (isOpened)
		{
			base.OnOrientationChanged();
		} 
		else
		{
			System.Array.ForEach(animatorsList, f => f.Restart() );
			changebaleObjectsPanel.alpha = 1f;
			isOpened = true;
		}
	}

	private void OnContinueClick(GameObject obj)
	{
		WindowsManager.instance.ShowLoading();
		// Loading is hidden either by the failure callback here or by OnServerTimestampReceive on
		// any status.
		NetworkChecker.CheckConnection(() => {
			ServerTimestampHandler.Get (new System.Action<TALTETRA.Request.ResponseStatus> (OnServerTimestampReceive));
		}, WindowsManager.instance.HideLoading);
	}

	private void OnServerTimestampReceive(TALTETRA.Request.ResponseStatus status)
	{
		DebugLogger.StepTracking("Daily Bonus", $"OnServerTimestampReceive {status}");

		if(status == TALTETRA.Request.ResponseStatus.SUCCESS)
		{
			Debug.Log ("-== serverTimestamp: " + ServerTimestampHandler.Timestamp);
			Debug.Log ("-== startTime.Date: " + startTime.Date);
			Debug.Log ("-== UserData.instance.ServerTime.Date: " + ServerTimestampHandler.ServerTime.Date);

			// A claim is allowed only when the last taken date differs from the server's date, so
			// a second claim on the same server day is refused.
			if (UserData.instance.dailyBonusLastTaken.TimestampToDate().Date != ServerTimestampHandler.ServerTime.Date)
			{						
				// Continue is disabled while the claim proceeds; OnCallBack turns it back on if
				// the notification fails or is cancelled.
				TurnOffContinueBtn ();

                // A friend is notified only when one was found and the share toggle is on. In that
                // case the bonus is granted in OnCallBack on success.
                if (!string.IsNullOrEmpty(friendId) && shareToggle.value) {
                    UserData.IsOnVirality(new System.Action(FriendRequest));
                }
				else
				{
					GiveDailyBonus ();
					WindowsManager.instance.ShowRewardInformer(bonusDrops.items);
					AnimateForExit();
				}
			}
			else
			{
				AnimateForExit();
                activeDailyBonus = false;
                WindowsManager.instance.ShowInfo("ERROR", LocaleManager.instance.GetItem("take-daily-bonus"));
			}
		}
		else
		{
			AnimateForExit();
            activeDailyBonus = false;
			WindowsManager.instance.ShowInfo("ERROR", LocaleManager.instance.GetItem("sync-error"));
		}

		WindowsManager.instance.HideLoading();
	}

	private void GiveDailyBonus()
	{
		Debug.Log("-== db day set to " + UserData.instance.dailyBonusGrade);

		// dailyBonusLastInc advances by 86400 on each claim.
		UserData.instance.dailyBonusLastInc += 86400;
        int dailyBonusCurrentGrade = UserData.instance.dailyBonusGrade;
        // Drops are read for the grade before it is incremented, so grade 3 yields day 3's drops
        // and leaves the grade at 4.
        bonusDrops = DailyBonusLibrary.instance.GetItemByDay(dailyBonusCurrentGrade).drops;

        UserData.instance.dailyBonusGrade++;

        UserData.instance.ApplyDrops(bonusDrops);

        UserData.instance.dailyBonusLastTaken = UserData.instance.GetServerTime().GetTimestamp();
        // Stores the server clock minus the local clock, in ticks.
        UserData.instance.dailyBonusDelta = ServerTimestampHandler.ServerTime.Ticks - System.DateTime.Now.Ticks;

        // Granting clears activeDailyBonus, so the Load callback receives false.
        activeDailyBonus = false;

        // Each boost is logged with its library id, and gold is logged with id 0.
        foreach (var o in bonusDrops.GetBoostItems()) {
            LogTable.AddTransactionGifts(LogTable.TransactionType.DAILY_BONUS, o.libItem, o.count);
        }

        if (bonusDrops.GetCurrency2Count() > 0) {
            LogTable.AddTransactionGifts(LogTable.TransactionType.DAILY_BONUS, 0, bonusDrops.GetCurrency2Count());
        }
	}

	private void FriendRequest()
	{
		DebugLogger.StepTracking("Daily Bonus", "FriendRequest");

		if(SettingsManager.IsSynchronized())
		{
            var friendNotificationMessage = LocaleManager.instance.GetItem("window-return-friend-title");

            // The message text depends on whether the friend came from the invite list.
            if (isFriendForInvite) {
                friendNotificationMessage = LocaleManager.instance.GetItem("come-play");
            }

            PlatformCurrent.Notification(friendNotificationMessage, new string[] { friendId }, string.Empty, new System.Action<List<SocialResponse>>(OnCallBack));
		}

		// Loading is shown even when the user is not synchronized and no notification was sent.
		WindowsManager.instance.ShowLoading();
	}

	private void OnCallBack(List<SocialResponse> response)
	{
		DebugLogger.StepTracking("Daily Bonus", $"OnCallBack {response?.Count}");

		// An empty or null response hides loading, enables continue and returns at once.
		if (response == null || response.Count == 0)
		{
			WindowsManager.instance.HideLoading();
			TurnOnContinueBtn();
			return;
		}

        // Only the first response is examined.
        SocialResponse current = response[0];

		switch (current.state)
		{
			// Success grants the bonus and logs the action with the virality type for the friend's
			// list. It also records the friend in FriendsRequestLife and adds Controls' invite
			// reward in gold on top of the drops.
			case SocialResponseState.Success: 
				GiveDailyBonus();

				if (isFriendForInvite) {
					LogTable.AddTransactionPlatformAction(ViralityLibrary.instance.GetByType(4).id, false, UserData.instance.socialID, current.friendId, "send");
                } else {
					LogTable.AddTransactionPlatformAction(ViralityLibrary.instance.GetByType(19).id, true, UserData.instance.socialID, current.friendId, "send");
                }				

                UserData.instance.AddFriendsRequestLife(current.friendId);
                UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem((int)CurrencyID.gold).name, Controls.instance.daily_bonus_invite_reward);
                LogTable.AddTransactionGifts(LogTable.TransactionType.VIRALITY, 0, Controls.instance.daily_bonus_invite_reward);

                WindowsManager.instance.HideLoading();
                // GiveDailyBonus just set bonusDrops, so the informer shows both the drops and the
                // extra gold.
                if (bonusDrops != null) { WindowsManager.instance.ShowRewardInformerWithMoney (bonusDrops.items, Controls.instance.daily_bonus_invite_reward); } 
				AnimateForExit();
				break;

			case SocialResponseState.Fail:
                // Fail resets the flag to the invite list, turns Continue back on and shows an
                // error naming the friend. The alert's callback fetches a new invite candidate.
                isFriendForInvite = true;
                WindowsManager.instance.HideLoading();

                TurnOnContinueBtn();
		        System.Action callback = () => {
					PlatformCurrent.GetFriendsInvite(new System.Action<List<JToken>>(OnFriendsGot));
				};
		        var friendName = FriendsManager.GetBySocialId(friendId).FirstName + " " +
		                         FriendsManager.GetBySocialId(friendId).LastName;          

                var notificationMessage = LocaleManager.instance.GetItem("friend-disabled-notifications-description")
                    .Replace("{friend_name}", friendName);

		        WindowsManager.instance.ShowInfo(
                    LocaleManager.instance.GetItem("error"),
                    notificationMessage,
			        callback
		        );
                break;

            // Cancel turns Continue back on. With invites enabled, it also restarts the friend
            // lookup and resets the panel.
            case SocialResponseState.Cancel:
                WindowsManager.instance.HideLoading();
                TurnOnContinueBtn();
				
                if(Controls.instance.daily_bonus_invite_enabled)
                {
                    UserData.IsOnVirality(new System.Action(InviteFriends));
					TurnOffFriendPanel();
                    TurnOnFriendPanel();
                }
    
                break;
		}

	}

	private void OnCloseClick(GameObject obj)
	{
		// Both views are hidden before the exit animation starts.
		landscapeView.gameObject.SetActive(false);
		portraitView.gameObject.SetActive(false);

		AnimateForExit();
	}

	protected override void OnClosed()
	{
		// Progress is saved before the callback reports whether the bonus is still active.
		base.OnClosed();

		UserData.instance.Save(true);

		if (callback != null) { callback(activeDailyBonus); }
	}

	private void TurnOnFriendPanel()
	{
		friendPanel.SetActive(true);
	}

	private void TurnOffFriendPanel()
	{
		friendPanel.SetActive(false);
	}

	private void TurnOffFriendAvatar()
	{
		friendAvatar.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets the url, then deactivates and reactivates the avatar object so its disable and enable
	/// run again with the new url.
	/// </summary>
	private void TurnOnFriendAvatar(string url)
	{
		friendAvatar.url = url;
		friendAvatar.gameObject.SetActive(false);
		friendAvatar.gameObject.SetActive(true);
	}

	/// <summary>
	/// Turning off the collider stops clicks without changing the button's look.
	/// </summary>
	private void TurnOffContinueBtn()
	{
		continueBtn.GetComponent<Collider>().enabled = false;
	}

	private void TurnOnContinueBtn()
	{
		continueBtn.GetComponent<Collider>().enabled = true;
	}

	protected override void OnDestroy()
	{
		DebugLogger.FinishTracking("Daily Bonus");
	}
}

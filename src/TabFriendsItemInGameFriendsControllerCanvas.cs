/*
 * Fills one in-game friend row with avatar, name, level and star total, and wires up an
 * ask-for-life button. OnAskLifeClick shows a loading indicator, stops with an alert when there is
 * no network, logs the request, sends it, and builds a localized wall message with the friend's
 * first name. It then posts a platform notification from the callback given to
 * UserData.IsOnVirality. OnNotificationDone hides the loading indicator and, on both success and
 * failure, disables the button and records the friend.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabFriendsItemInGameFriendsControllerCanvas : TabFriendsItemBaseControllerCanvas {

	///
	/// Tab friend item logic.
	/// 

	[SerializeField]
	protected Text levelLabel;

	[SerializeField]
	protected Text starLabel;

	[SerializeField]
	private Text btnLabel;

	[SerializeField]
	private GameObject askLifeBtn;

    protected override void Load(object data)
    {
     	string lstr = string.Empty;
        lstr = LocaleManager.instance.GetItem ("friends_tab_ask_btn");
        // The button text is replaced only when the localized string is non-empty and not
        // "Undefined"; otherwise the prefab text stays.
        if (lstr != "Undefined" && lstr.Length > 0) {
            btnLabel.text = lstr;
        }

        SetAllData(data);
        // Runs after SetAllData so the button check sees this row's social id.
        LoadButton(askLifeBtn);
    }

    private void SetAllData(object data) {
        // Expects FriendData as the row data.
        FriendData friend = data as FriendData;
        SetAvatar(friend.AvatarUrl);
        SetName(friend.FirstName + " " + friend.LastName);
        SetSocialId(friend.SocialId);
        SetLevel(friend.Level);
        SetTotalStars(friend.SumStars);
    }

	private void SetLevel(int level){
		levelLabel.text = level.ToString();
	}

	private void SetTotalStars(int totalStars){
		starLabel.text = totalStars.ToString();
	}

	public void OnAskLifeClick(){
        WindowsManager.instance.ShowLoading();
        if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable()) {
            WindowsManager.instance.HideLoading();
            WindowsManager.instance.ShowInfo(
                LocaleManager.instance.GetItem("window-alert-title"), 
                LocaleManager.instance.GetItem("internet-alert"));
			return;
		}
        // Looks up the virality entry of type 3, whose id is logged and whose wall message is used
        // below.
        ViralityLibItem lvl = ViralityLibrary.instance.GetByType(3);

        LogTable.AddTransactionPlatformAction(
            lvl.id, 
            true, 
            UserData.instance.socialID,
            this.socialId, 
            "ask");
        
        TALTETRA.RequestVirality.AskLife(this.socialId, null);

        var friend = FriendsManager.GetBySocialId(socialId);
        // When the friend is not found, the name macro is replaced with an empty string.
        var name = friend == null ? string.Empty :  friend.FirstName;

        string message = 
            LocaleManager.instance.ReplaceMacrosItem(
                lvl.wallMessage, 
                new []{
                    "{friend.name}", 
                    name});
        
        UserData.IsOnVirality(() => {
            PlatformCurrent.Notification(
                message, 
                new []{ this.socialId },
                "ask_life",
                this.OnNotificationDone);
        });
    }

    void OnNotificationDone(List<SocialResponse> response){
        WindowsManager.instance.HideLoading();
        foreach (var item in response)
        {
            // On success, the responding friendId is recorded. On failure, an error naming this
            // row's friend is shown and this row's socialId is recorded. Either way the button is
            // disabled.
            if (item.state == SocialResponseState.Success)
            {
                SetButtonEnable(askLifeBtn, false);
                sendedSocialId.Add(item.friendId);
                UserData.instance.AddFriendsRequestLife(item.friendId);
            }
            else if (item.state == SocialResponseState.Fail)
            {

                string messge = LocaleManager.instance.GetItem("friend-disabled-notifications-description").Replace("{friend_name}", FriendsManager.GetBySocialId(socialId).FirstName);
                WindowsManager.instance.ShowInfo(
                    LocaleManager.instance.GetItem("error"), messge);
				UserData.instance.AddFriendsRequestLife(this.socialId);
				SetButtonEnable(askLifeBtn, false);
				sendedSocialId.Add(socialId);
            }
        }
    }
}

/*
 * Asks the player to send a notification to a friend returned by the server's retention filter,
 * and rewards the player when it is delivered. Start shows the loading indicator and requests one
 * friend id. If an id comes back, the friend's name and avatar are taken from FriendsManager and
 * the window opens; otherwise it closes. The send button posts a platform notification built from
 * virality type 19, and each successful response grants currency, updates the request counters and
 * saves user data before closing.
 */
using System.Collections.Generic;
using UnityEngine;
using PFExtensions;

public class ReturnFriendWindowController : WindowController
{
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private GameObject sendBtn;
    [SerializeField]
    private UILabel text;
    [SerializeField]
    private DownloadTexture friendAvatar;
    [SerializeField]
    private DownloadTexture myAvatar;
    [SerializeField]
    private UISprite friendReward;
    [SerializeField]
    private UILabel myRewardCount;

    /// <summary>
    /// Set by LoadFriend from the server response and read by the send button; it stays null until
    /// a friend is found.
    /// </summary>
    private string friendId;

    protected override void Start()
    {
        WindowsManager.instance.ShowLoading();
        base.Start();
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
        UIEventListener.Get(sendBtn).onPress += OnSendClick;

        LoadFriend();
    }

    private void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Close(false, true);
        }
    }

    private void OnSendClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            ViralityLibItem virality = ViralityLibrary.instance.GetByType(19);
            string msgSend = virality.wallMessage;
            // The {friend.sex:sex} macro is replaced using the friend's PlatformSex from
            // FriendsManager.
            msgSend = LocaleManager.instance.ReplaceMacrosItem(msgSend, new string[] { "{friend.sex:sex}", FriendsManager.GetBySocialId(friendId).PlatformSex });

            // Only this one friend id is targeted; NotificationDone receives the per-recipient
            // results.
            PlatformCurrent.Notification(msgSend, new string[] { friendId }, string.Empty, NotificationDone);
        }
    }

    private void NotificationDone(List<SocialResponse> response)
    {
        foreach (var item in response)
        {
            if (item.state == SocialResponseState.Success)
            {
                // The reward is currency item 2 in the amount
                // Controls.window_return_friend_reward_count, the same number OnGetFriendInfo
                // shows as "Nx".
                UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, Controls.instance.window_return_friend_reward_count);

                UserData.instance.secondaryPanel_lastRequest = ServerTimestampHandler.Timestamp.TimestampToDateTime();
                UserData.instance.secondaryPanel_requestCount++;

                UserData.instance.Save();
                
                // The delivered friend's id is posted back to the retention filter before the
                // window closes.
                TALTETRA.RequestVirality.SetFilter(TALTETRA.FilterType.RETANTION, item.friendId, null);
                Close(false, true);
            }
        }
    }

    private void LoadFriend()
    {
        TALTETRA.RequestVirality.GetFilter(TALTETRA.FilterType.RETANTION, 1, (status, friendsId) =>
        {
            // The body is parsed only when the status is OK.
            Newtonsoft.Json.Linq.JArray arr = status == TALTETRA.Request.ResponseStatus.OK ? Newtonsoft.Json.Linq.JToken.Parse(friendsId)["response"]["data"] as Newtonsoft.Json.Linq.JArray : null;
            if (arr != null && arr.Count > 0)
            {
                friendId = arr[0].ToString();
                // The friend's name and avatar come from the loaded friends, in the platform's fields.
                BaseFriendData friend = FriendsManager.GetBySocialId(friendId);
                // The JObject is shaped like platform profile JSON. The avatar key chosen here
                // (photo_50 on vk, pic_1 otherwise) is the same key OnGetFriendInfo reads back.
                OnGetFriendInfo(new Newtonsoft.Json.Linq.JObject { ["last_name"] = friend.LastName, [SettingsManager.IsPlatform("vk") ? "photo_50" : "pic_1"] = friend.AvatarUrl });
            }
            else
            {
                // An error status or an empty list ends the flow: the loading indicator shown in
                // Start is hidden and the window closes without opening.
                WindowsManager.instance.HideLoading();
                Close(false, true);
            }
        });
    }

    private void OnGetFriendInfo(Newtonsoft.Json.Linq.JToken friend)
    {
        string msg = LocaleManager.instance.GetItem("window-return-friend-text");
        msg = msg.Replace("{name}", friend["last_name"].ToString());
        text.text = msg;

        if (SettingsManager.IsPlatform("vk"))
        {
            friendAvatar.url = friend["photo_50"].ToString();
        }
        else
        {
            friendAvatar.url = friend["pic_1"].ToString();
        }
        friendAvatar.enabled = true;

        myAvatar.url = UserData.instance.avatar;
        myAvatar.enabled = true;

        ViralityLibItem virality = ViralityLibrary.instance.GetByType(19);
        friendReward.spriteName = virality.drops.GetIcon(string.Empty);
        myRewardCount.text = (Controls.instance.window_return_friend_reward_count).ToString() + "x";

        // Loading is hidden and the window opened only after every field has been filled.
        WindowsManager.instance.HideLoading();
        Open(true);
    }
}

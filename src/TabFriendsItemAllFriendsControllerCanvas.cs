/*
 * Fills one row of the all-friends list on a Canvas and sends a single invite from it. Load shows
 * the avatar, name and social id from a BaseFriendData, and enables the invite button only when
 * that id is not in sendedSocialId. OnInvite shows the loading indicator and stops with an alert
 * when the device reports no network. Otherwise it waits a frame, builds the invite text from the
 * Invite virality entry and sends it through PlatformCurrent.Notification. OnNotificationDone then
 * records the invited id and disables the button.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabFriendsItemAllFriendsControllerCanvas : TabFriendsItemBaseControllerCanvas
{
    #region SerializeFields Fields

    [SerializeField]
    private GameObject inviteBtn;
    
    #endregion

    void Start()
    {
    }

    #region Load data

    protected override void Load(object data)
    {
        SetAllData(data);
    }

    private void SetAllData(object data)
    {
        // data must be a BaseFriendData: with any other type, "as" gives null and the next line
        // throws NullReferenceException.
        BaseFriendData friendData = data as BaseFriendData;
        SetAvatar(friendData.AvatarUrl);
        SetName($"{friendData.FirstName} {friendData.LastName}");
        SetSocialId(friendData.SocialId);
        // The button stays disabled for a friend whose id was already recorded as invited.
        SetButtonEnable(inviteBtn, !sendedSocialId.Contains(friendData.SocialId));
    }

    #endregion

    #region Events
    public void OnInvite()
    {
        WindowsManager.instance.ShowLoading();

        if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            WindowsManager.instance.HideLoading();
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-alert-title"),
                        LocaleManager.instance.GetItem("internet-alert"), null);
            return;
        }

        // On this path the loading indicator is hidden later, by OnNotificationDone.
        StartCoroutine(OnShowLoadingDone());
    }

    private IEnumerator OnShowLoadingDone()
    {
        // WaitForEndOfFrame resumes after the current frame has rendered, so the work below starts
        // one frame after OnInvite.
        yield return new WaitForEndOfFrame();
        ViralityLibItem virLibItem = ViralityLibrary.instance.GetByType(ViralityType.Invite);

        // The message is built and sent inside the callback passed to UserData.IsOnVirality.
        UserData.IsOnVirality(() =>
        {
            //formed messages
            string message = LocaleManager.instance.ReplaceMacrosItem(virLibItem.wallMessage,
                new string[] {
                    "{friend.fullname}", FriendsManager.GetBySocialId(socialId).FullName,
                    "{friend.name}", FriendsManager.GetBySocialId(socialId).FirstName,
                    "{friend.sex:sex}", FriendsManager.GetBySocialId(socialId).PlatformSex
                });

            PlatformCurrent.Notification(message, new string[] { socialId }, "send_invite", OnNotificationDone);
        });
    }

    /// <summary>
    /// A success uses the friend id from the response; a failure shows an error naming this row's
    /// friend and records this row's socialId. Either way a friend request life is added and the
    /// button is disabled. HideLoading runs once per response, so an empty response list leaves the
    /// indicator shown.
    /// </summary>
    private void OnNotificationDone(List<SocialResponse> response)
    {
        foreach (var resp in response)
        {
            switch (resp.state)
            {
                case SocialResponseState.Success:
                    {
                        UserData.instance.AddFriendsRequestLife(resp.friendId);
                        SetButtonEnable(inviteBtn, false);
                        sendedSocialId.Add(resp.friendId);
                        break;
                    }

                case SocialResponseState.Fail:
                    {
                        // The localized text must contain "{friend_name}" for the friend's first
                        // name to appear.
                        string message = LocaleManager.instance.GetItem("friend-disabled-notifications-description").Replace("{friend_name}", FriendsManager.GetBySocialId(socialId).FirstName);

                        WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("error"),
                        message, null);

                        UserData.instance.AddFriendsRequestLife(socialId);
                        SetButtonEnable(inviteBtn, false);
                        sendedSocialId.Add(socialId);
                        break;
                    }

                default:
                    break;
            }

            WindowsManager.instance.HideLoading();
        }
    }

    #endregion
}

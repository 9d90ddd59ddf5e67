/*
 * Sends a notification to the level's chosen invite friend and handles the platform's reply.
 * AskFriend remembers the friend and the success action, shows the loader and sends one
 * notification. Friends who are not app friends get a different message, and when there is no
 * friend an info alert is shown instead. OnNotificationDone reads only the first response. On
 * success it runs the action, removes the friend from both invite lists, records a life request
 * and logs the send. On failure it shows an error naming the friend and moves on to another
 * friend. Cancel and other states do nothing beyond hiding the loader. A second AskFriend before
 * the reply replaces the stored friend and action.
 */
using System.Collections.Generic;
using UnityEngine;

public class SocialController
{
    private System.Action _onSuccess;
    private BaseFriendData _friend;
    /// <summary>
    /// Views passed to the constructor; each one is reloaded after a failed request picks a new
    /// friend.
    /// </summary>
    private List<WindowSocialPanelView> _views = new List<WindowSocialPanelView>();

    public SocialController(params WindowSocialPanelView[] views)
    {
        foreach (WindowSocialPanelView view in views)
        {
            _views.Add(view);
        }
    }

	/// <summary>
	/// Opens the authorize window and hands it the given callback.
	/// </summary>
	public void Auth(GameObject btn, System.Action<bool, string> callback)
	{
        WindowsManager.instance.ShowAuthorize(callback);
	}

    public void AskFriend(System.Action success)
    {
        // Requires both a friend and a non-empty social ID.
        if(LevelScene.levelData.friendForInvite != null && !string.IsNullOrEmpty(LevelScene.levelData.friendForInvite.SocialId))
        {
            _friend = LevelScene.levelData.friendForInvite;
            _onSuccess = success;
            WindowsManager.instance.ShowLoading();
            string text = LocaleManager.instance.GetItem("window-return-friend-title");
			if (!FriendsManager.CheckIsAppFriend(_friend.SocialId))
				text = LocaleManager.instance.GetItem ("come-play");

            // Sends to exactly one recipient; the reply arrives later in OnNotificationDone.
            PlatformCurrent.Notification(text, new string[] { _friend.SocialId }, string.Empty, OnNotificationDone);
        }
        else
        {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("no-friends-alert-title"),
                                             LocaleManager.instance.GetItem("no-friends-alert-description"));
        }
    }

    /// <summary>
    /// The loading indicator is hidden first, so an empty response does not leave it on screen.
    /// </summary>
    private void OnNotificationDone(List<SocialResponse> response)
    {
        WindowsManager.instance.HideLoading();

        if(response.Count == 0) return;

        // Only the first response is read, which matches the single recipient sent.
        SocialResponse defaultResponse = response[0];

        switch (defaultResponse.state)
        {
            case SocialResponseState.Success:
                if (_onSuccess != null) _onSuccess();

                    // The friend is looked up again in the full friends list by the response's
                    // friend ID, rather than taken from _friend.
                    BaseFriendData fr = FriendsManager.friendsList.Find((BaseFriendData f) => { 
                        return f.SocialId == defaultResponse.friendId; });
                    
                    LevelScene.levelData.notAppFriendsForInvite.Remove(fr);
                    LevelScene.levelData.friendsForInvite.Remove(fr);

                    UserData.instance.AddFriendsRequestLife(fr.SocialId);

                    // Virality type 4 is logged for non-app friends and type 19 for app friends,
                    // with the bool argument set to match.
                    if (!FriendsManager.CheckIsAppFriend(fr.SocialId))
                        LogTable.AddTransactionPlatformAction (ViralityLibrary.instance.GetByType (4).id, false, UserData.instance.socialID, fr.SocialId, "send");
                    else
                        LogTable.AddTransactionPlatformAction (ViralityLibrary.instance.GetByType (19).id, true, UserData.instance.socialID, fr.SocialId, "send");

                break;
            case SocialResponseState.Fail:
                // The friend's first and last name replace {friend_name} in the localized message.
                string name = _friend.FirstName + " " + _friend.LastName;
                string description = LocaleManager.instance.GetItem("friend-disabled-notifications-description").Replace("{friend_name}", name);
                WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("error"), description);
                ReloadAskFriend();
                break;
            case SocialResponseState.Cancel: break;
            default: break;

        }
    }

    private void ReloadAskFriend()
    {
        // The failed friend is removed from both invite lists and given a life request before
        // another friend is chosen at random and the views reload.
        LevelScene.levelData.notAppFriendsForInvite.Remove(_friend);
        LevelScene.levelData.friendsForInvite.Remove(_friend);

        UserData.instance.AddFriendsRequestLife (_friend.SocialId);

        LevelScene.levelData.TryLoadRandomFriendForInvite();

        foreach(WindowSocialPanelView view in _views)
        {
            view.Load();
        }
    }
}

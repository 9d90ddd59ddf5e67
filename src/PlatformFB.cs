/*
 * Facebook platform that PlatformCurrent never selects, since its switch has no "fb" case. Most
 * members return without doing anything, and three of them throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class PlatformFB : PlatformBase
{
    public static bool isInit = false;
    public const string PERMISSIONS = "publish_actions, email, public_profile, user_friends";
    public static string name = "fb";


    static PlatformFB _instance;

    public static PlatformFB Instance
    {
        get
        {
            // Created on first access and reused afterwards.
            return _instance ?? (_instance = new PlatformFB());
        }
    }



    /// <summary>
    /// Returns without invoking the callback, so a caller waiting on Init is not notified.
    /// </summary>
    public override void Init(Action callback)
    {
    }

    /// <summary>
    /// Neither callback runs, so SignIn on this platform reports neither success nor failure.
    /// </summary>
    protected override void LogIn(Action successCallback = null, Action failCallback = null)
    {
    }

    public override string GetName()
    {
        return name;
    }

    public void GetUserId()
    {
    }

    public override void ChangeProfile()
    {
    }

    public override void GetMe()
    {
    }

    public override void GetFriends()
    {
    }

    public override void GetFriends(Action<List<JToken>> callback)
    {
        throw new NotSupportedException();
    }

    public override void Invite(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
    {
        throw new NotSupportedException();
    }

    public override FriendData GetFriendData(JToken data)
    {
        throw new NotSupportedException();
    }

    public override void Notification(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
    {
    }

    public override void GetFriendsInvite(Action<List<JToken>> callback)
    {
    }

    public override void IsMemberGroup(string groupId, string userId, Action<bool> callback)
    {
    }

    public override void JoinGroup(string groupId, Action<bool> callback)
    {
    }

    public override void WallPost(string[] param, Action callback)
    {
    }
}

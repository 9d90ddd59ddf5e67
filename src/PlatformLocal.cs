/*
 * Default platform that PlatformCurrent falls back to when the stored name is neither "vk" nor
 * "ok". Init completes at once, while nearly every social operation throws NotSupportedException.
 * PlatformBase.TryGetMe and TryGetFriends catch these exceptions and go on to the server sync, but
 * SignIn itself throws from LogIn.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Этот класс имитирует минимумом функций соцсеть.
/// В эдиторе, на консоли, в спарке и всех остальных платформах кроме соцсетей мы используем этот класс 
/// </summary>
public class PlatformLocal : PlatformBase
{
    private static PlatformLocal _instance;

    public static PlatformLocal instance
    {
        get
        {
            // Lazily created singleton that PlatformCurrent uses as its default on every call.
            return _instance ?? (_instance = new PlatformLocal());
        }
    }

    /// <summary>
    /// PlatformBase compares the old platform with this name, so leaving local never sets
    /// profileChange.
    /// </summary>
    public static string name = "local";


    public override void Init(Action callback)
    {
        // Completes synchronously, and a null callback is allowed.
        if (callback != null)
            callback();
    }

    protected override void LogIn(Action successCallback = null, Action failCallback = null)
    {
        // SignIn calls this directly, so signing in while local throws to the caller before any
        // sync callback runs.
        throw new NotSupportedException();
    }

    public override void GetFriends(Action<List<Newtonsoft.Json.Linq.JToken>> callback)
    {
        throw new NotSupportedException();
    }

    public override void Invite(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
    {
        throw new NotSupportedException();
    }

    public override FriendData GetFriendData(Newtonsoft.Json.Linq.JToken data)
    {
        throw new NotSupportedException();
    }

    public override string GetName()
    {
        return name;
    }

    public void GetUserId()
    {
        return;
    }

    public override void ChangeProfile()
    {
        throw new NotSupportedException();
    }

    public override void GetMe()
    {
        throw new NotSupportedException();
    }

    public override void GetFriends()
    {
        throw new NotSupportedException();
    }

    public override void Notification(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
    {
        throw new NotSupportedException();
    }

    public override void GetFriendsInvite(Action<List<Newtonsoft.Json.Linq.JToken>> callback)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns without invoking the callback, unlike most members here, which throw.
    /// </summary>
    public override void IsMemberGroup(string groupId, string userId, Action<bool> callback)
    {
    }

    public override void JoinGroup(string groupId, Action<bool> callback)
    {
    }

    public override void WallPost(string[] param, Action callback)
    {
        throw new NotSupportedException();
    }
}

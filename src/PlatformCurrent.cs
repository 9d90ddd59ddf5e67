/*
 * Static entry point that forwards each social call to the platform named in SettingsManager. The
 * platform is looked up again on every call, so a settings change made by a login takes effect on
 * the very next call. "vk" selects PlatformVK, "ok" selects PlatformOK, and any other value
 * selects PlatformLocal, including "local", "fb" or an unset one.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.SocialNetworking.OK;
using Assets.Game.Scripts.SocialNetworking.VK;
using Newtonsoft.Json.Linq;

public class PlatformCurrent
{

    public static string GetName()
    {
        return GetCurrentPlatform().GetName();
    }

    public static void Init(Action callback)
    {
        GetCurrentPlatform().Init(callback);
    }

    public static void SignIn(Action<bool, string> successCallback = null, Action<bool> failCallback = null)
    {
        // The defaults let sign-in start without callbacks; PlatformBase checks the stored
        // callbacks for null before invoking them.
        GetCurrentPlatform().SignIn(successCallback, failCallback);
    }

    public static void GetMe()
    {
        GetCurrentPlatform().GetMe();
    }

    public static void GetFriends()
    {
        GetCurrentPlatform().GetFriends();
    }

    public static void GetFriends(Action<List<JToken>> callback)
    {
        GetCurrentPlatform().GetFriends(callback);
    }

    public static void GetFriendsInvite(Action<List<JToken>> callback)
    {
        GetCurrentPlatform().GetFriendsInvite(callback);
    }

    public static FriendData GetFriendData(JToken data)
    {
        return GetCurrentPlatform().GetFriendData(data);
    }

    public static void Sync(Action<bool, string> successCallback, Action<bool> failCallback)
    {
        GetCurrentPlatform().Sync(successCallback, failCallback);
    }

    public static void LogOut()
    {
        GetCurrentPlatform().LogOut();
    }

    private static IPlatform GetCurrentPlatform()
    {
        // Local is the fallback whenever the stored name matches neither case below.
        IPlatform current = PlatformLocal.instance;

        switch (SettingsManager.GetPlatform())
        {
            case "vk":
                current = Assets.Game.Scripts.SocialNetworking.VK.PlatformVK.Instance;
                break;
            case "ok":
                current = PlatformOK.Instance;
                break;
        }

        return current;
    }

    public static void Invite(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
    {
        GetCurrentPlatform().Invite(message, friendsId, notificationLabel, callback);
    }

    public static void WallPost(string[] param, Action callback = null)
    {
        GetCurrentPlatform().WallPost(param, callback);
    }

    public static void Notification(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
    {
        GetCurrentPlatform().Notification(message, friendsId, notificationLabel, callback);
    }

    public static void IsMemberGroup(string groupId, string userId, Action<bool> callback)
    {
        GetCurrentPlatform().IsMemberGroup(groupId, userId, callback);
    }

    public static void JoinGroup(string groupId, Action<bool> callback)
    {
        GetCurrentPlatform().JoinGroup(groupId, callback);
    }
}

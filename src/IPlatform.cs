/*
 * Declares what a social platform must offer: startup, sign-in and sync, profile and friend
 * lookups, invites, wall posts, notifications and group checks. Most operations report back
 * through callbacks; GetMe and the parameterless GetFriends take none and return nothing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// A social platform as PlatformCurrent routes to it; PlatformBase implements it.
/// </summary>
public interface IPlatform
{
    string GetName();

    void Init(Action callback);

    /// <summary>
    /// Success and failure arrive through separate callbacks, as in Sync.
    /// </summary>
    void SignIn(Action<bool, string> successCallback, Action<bool> failCallback);

    void GetMe();

    void GetFriends();

    void GetFriends(Action<List<JToken>> callback);

    void GetFriendsInvite(Action<List<JToken>> callback);

    FriendData GetFriendData(JToken data);

    void Sync(Action<bool, string> successCallback, Action<bool> failCallback);

    void LogOut();

    void Invite(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback);

    void WallPost(string[] param, Action callback);

    void Notification(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback);

    void IsMemberGroup(string groupId, string userId, Action<bool> callback);

    void JoinGroup(string groupId, Action<bool> callback);
}

/*
 * Shared base for the social platforms. It holds the sign-in and server-sync sequence, which runs
 * through static state common to all platforms. SignIn saves the caller's callbacks and the
 * previously stored platform and id, then asks the subclass to log in. On success the chain calls
 * GetMe (which in PlatformOK continues into TryGetFriends), then OnGetAppFriendsDone, then Sync,
 * each reached through PlatformCurrent; if GetMe or GetFriends throws, the chain moves on toward
 * the sync. Sync requests the user's data from the server, and OnSyncGet either applies it and
 * reports success or falls back to local data through SyncError.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.SocialNetworking.OK;
using Assets.Game.Scripts.SocialNetworking.VK;
using Newtonsoft.Json.Linq;
using TALTETRA;
using UnityEngine;

public abstract class PlatformBase : IPlatform
{

    /// <summary>
    /// These are static, so the callbacks from the latest SignIn or Sync are shared by every
    /// platform instance and replace earlier ones.
    /// </summary>
    public static Action<bool, string> onSyncSuccess;
    public static Action<bool> onSyncFail;
    /// <summary>
    /// Computed when login succeeds. When true, the sync resets user data before applying the
    /// server copy, and the value is passed to the success callback.
    /// </summary>
    public static bool profileChange;
    public static bool meChange;

    public static string OldPlatform { set; get; }

    public static string OldID { set; get; }

    public abstract void Init(Action callback);

    public void SignIn(Action<bool, string> successCallback, Action<bool> failCallback)
    {
        // Pending level statistics are discarded before a new sign-in starts.
        UserData.instance.levelStatistics.levelsForSynchronize.Clear();
        onSyncSuccess = successCallback;
        onSyncFail = failCallback;
        // Snapshot taken before LogIn, because its success path may overwrite these settings with
        // the new account.
        OldPlatform = SettingsManager.GetPlatform();
        OldID = SettingsManager.GetId();
        LogIn(OnLoginSuccess, OnLoginFail);
    }

    protected abstract void LogIn(Action successCallback = null, Action failCallback = null);

    private void OnLoginSuccess()
    {
        string newPlatform = SettingsManager.GetPlatform();
        string newID = SettingsManager.GetId();

        Debug.Log(string.Format("oldPlatform: {0} platform: {1} oldID: {2} id: {3}", OldPlatform, newPlatform, OldID, newID));
        // For example, an old "vk"/"5" and a new "ok"/"9" give true. Moving from "local" to any
        // account gives false, so leaving the local platform never counts as a profile change.
        profileChange = ((OldPlatform != newPlatform || OldID != newID) && OldPlatform != PlatformLocal.name);
        TryGetMe();
    }

    private void OnLoginFail()
    {
        if (onSyncFail != null)
            onSyncFail(false);
    }

    public void ChangeMe()
    {
        meChange = true;
        TryGetMe();
    }

    /// <summary>
    /// Вызывается для смены платформы
    /// </summary>
    public virtual void LogOut()
    {
        SettingsManager.SetSynchronized(false);
    }

    private void TryGetMe()
    {
        try
        {
            // Goes through PlatformCurrent, so the platform chosen by the stored settings handles
            // the call, which need not be this instance.
            PlatformCurrent.GetMe();
        }
        catch (Exception e)
        {
            Debug.Log(e);
            // When GetMe throws, for example with NotSupportedException from PlatformLocal, the
            // friends step is skipped and the sync runs with the stored callbacks.
            Sync(onSyncSuccess, onSyncFail);
        }

    }

    public abstract void GetMe();

    public abstract string GetName();

    protected void TryGetFriends()
    {
        try
        {
            PlatformCurrent.GetFriends();
        }
        catch (Exception e)
        {
            Debug.Log(e);
            // A friends request that throws counts as an empty friends list, so the sync still
            // runs.
            OnGetAppFriendsDone(new List<JToken>());
        }
    }

    public abstract void GetFriends();

    public abstract void GetFriends(Action<List<JToken>> callback);

    public abstract void GetFriendsInvite(Action<List<JToken>> callback);

    public abstract FriendData GetFriendData(JToken data);

    public virtual void OnGetAppFriendsDone(List<JToken> friends)
    {
        FriendsManager.appFriendsForSync = friends;
        SettingsManager.SetSynchronized(true);
        Sync(onSyncSuccess, onSyncFail);
    }

    public abstract void ChangeProfile();

    public void Sync(Action<bool, string> successCallback, Action<bool> failCallback)
    {
        // Stored again because Sync can also be called on its own through PlatformCurrent, not
        // only at the end of sign-in.
        onSyncSuccess = successCallback;
        onSyncFail = failCallback;
        Debug.Log("LOGIN sync");
        string platform = SettingsManager.GetPlatform();
        string id = SettingsManager.GetId();
        try
        {
            RequestSync.Default(platform, id, OnSyncGet, false, false);
        }
        catch (Exception e)
        {
            Debug.LogError("Ошибка sync" + e.Message + " " + e.StackTrace);
            SyncError();
            return;
        }
    }

    private void OnSyncGet(Request.ResponseStatus status, string response)
    {
        Debug.Log("OnSyncGet");
        if (status == Request.ResponseStatus.ERROR)
        {
            Debug.Log(response);
            SyncError();
            return;
        }

        JToken syncToken;
        try
        {
            // Malformed JSON and a missing "response" field both end in SyncError.
            syncToken = JToken.Parse(response)["response"];
        }
        catch
        {
            Debug.Log("OnSyncGet: Parse error: " + response);
            SyncError();
            return;
        }

        if (syncToken == null)
        {
            Debug.Log("OnSyncGet: response == null");
            SyncError();
            return;
        }

        // Passed to the library update as its continuation, and run directly if starting the
        // update throws. The order matters: a profile change resets user data first, a local save
        // is loaded next, and the server data is applied over it before saving.
        Action action = delegate
            {
                ServerTimestampHandler.ProcessResponse(status, response);

                if (profileChange)
                    UserData.instance.Init();
                if (UserDataManager.HasLocalCopy)
                    UserData.instance.LoadFromSave();

                JToken data = syncToken["data"];
                UserData.instance.DataForLoad(data);
                UserData.instance.Load(data);
                NewsManager.instance.Load(syncToken["data"]["news"]);
                UserData.instance.Save(true);
                LogTable.AddUser();
                if (onSyncSuccess != null)
                    onSyncSuccess(profileChange, GetName());
            };

        if (syncToken["error"] == null)
        {
            try
            {
                string url = (string)syncToken["data"]["lib_url"];
                // Debug builds read the alternative library URL from the same response.
                if (Debug.isDebugBuild)
                    url = (string)syncToken["data"]["try_lib_url"];
                LibraryManager.instance.UpdateLibrary(url, action);
            }
            catch (Exception e)
            {
                Debug.Log("OnSyncGet: library update error: " + e.Message);
                action();
            }
        }
        else
        {
            Debug.Log("OnSyncGet: Error != null: " + syncToken["error"]);
            SyncError();
        }
    }

    private void SyncError()
    {
        // After any sync failure the local save is kept if one exists, and otherwise user data
        // starts fresh. Either way it is saved with false, where the success path passes true.
        if (UserDataManager.HasLocalCopy)
            UserData.instance.LoadFromSave();
        else
            UserData.instance.Init();

        UserData.instance.Save(false);

        if (onSyncFail != null)
            onSyncFail(false);
    }

    public abstract void Invite(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback);

    /// <summary>
    /// Лайк на стене
    /// </summary>
    /// <param name="param">Параметры: [0] - фотография, которая будет в посте с лайком 
    /// [1] - отметить ли в посте друга, для которого выполняется лайк</param>
    public abstract void WallPost(string[] param, Action callback);

    public abstract void Notification(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback);

    public abstract void IsMemberGroup(string groupId, string userId, Action<bool> callback);

    public abstract void JoinGroup(string groupId, Action<bool> callback);
}

/*
 * Holds one static C# event for each SDK outcome (init, login, orders, settings, invite box, wall
 * post, permissions, notifications, invites, requests, friend lists and token invalidation), plus
 * one instance method per event that raises it. Game code subscribes directly to the static
 * events. The raising side goes through the lazily created singleton returned by Instance().
 * Payloads are nothing, a string (user id, response or error text) or an int. Each raise method
 * first checks for subscribers, so an outcome nobody listens to is dropped without error.
 */
using System;

namespace OkSdk {
public class Events {
    /// <summary>
    /// Static, so handlers stay attached no matter which code path raises them; subscribe with
    /// Events.OnSuccess_Init += handler and detach with -= to avoid keeping stale handlers alive.
    /// </summary>
    public static event Action OnSuccess_Init;

    public static event Action OnError_Init;

    /// <summary>
    /// Receives the user id string passed to CallOnSuccessLogin.
    /// </summary>
    public static event Action<string> OnSuccess_Login;

    public static event Action OnError_Login;

    public static event Action OnSuccess_Order;

    public static event Action OnError_Order;

    public static event Action OnCancel_Order;

    /// <summary>
    /// The int is the settings value handed to CallOnChangedSettings; nothing here interprets it.
    /// </summary>
    public static event Action<int> OnChanged_Settings;

    public static event Action OnCancel_Settings;

    public static event Action OnClosed_InviteBox;

    public static event Action OnSuccess_WallPost;

    public static event Action<string> OnError_WallPost;

    public static event Action<int> OnSuccess_GetAppPermissions;

    public static event Action OnError_GetAppPermissions;

    public static event Action<string> OnSuccess_SendNotification;

    public static event Action<string> OnError_SendNotification;

    public static event Action<string> OnSuccess_SendInvite;

    public static event Action<string> OnError_SendInvite;

    public static event Action<string> OnSuccess_SendRequest;

    public static event Action<string> OnError_SendRequest;

    public static event Action<string> OnSuccess_GetFriendsList;

    public static event Action OnError_GetFriendsList;

    public static event Action<string> OnSuccess_GetAppFriendsList;

    public static event Action OnError_GetAppFriendsList;

    public static event Action OnInvalid_AccessToken;


    /// <summary>
    /// Created on the first Instance() call and kept afterwards; it holds no state of its own,
    /// since every event is static.
    /// </summary>
    private static Events _instance;

    /// <summary>
    /// Private, so Instance() is the only way to obtain an object.
    /// </summary>
    private Events() {
    }

    /// <summary>
    /// Returns the cached object, creating it only while _instance is still null; every later call
    /// returns the same reference.
    /// </summary>
    public static Events Instance() {
        return _instance ?? (_instance = new Events());
    }

    public void CallOnSuccessInit() {
        // An event with no subscribers is null, and invoking it would throw
        // NullReferenceException, so the raise becomes a no-op instead; every raise method below
        // follows this pattern.
        if (OnSuccess_Init != null) {
            OnSuccess_Init();
        }
    }

    public void CallOnErrorInit() {
        if (OnError_Init != null) {
            OnError_Init();
        }
    }

    public void CallOnSuccessLogin(string userId) {
        if (OnSuccess_Login != null) {
            OnSuccess_Login(userId);
        }
    }

    /// <summary>
    /// Takes no payload, so any error text the caller had stops here.
    /// </summary>
    public void CallOnErrorLogin() {
        if (OnError_Login != null) {
            OnError_Login();
        }
    }

    public void CallOnSuccessOrder() {
        if (OnSuccess_Order != null) {
            OnSuccess_Order();
        }
    }

    public void CallOnErrorOrder() {
        if (OnError_Order != null) {
            OnError_Order();
        }
    }

    public void CallOnCancelOrder() {
        if (OnCancel_Order != null) {
            OnCancel_Order();
        }
    }

    public void CallOnChangedSettings(int settings) {
        if (OnChanged_Settings != null) {
            OnChanged_Settings(settings);
        }
    }

    public void CallOnCancelSettings() {
        if (OnCancel_Settings != null) {
            OnCancel_Settings();
        }
    }

    public void CallOnClosedInviteBox() {
        if (OnClosed_InviteBox != null) {
            OnClosed_InviteBox();
        }
    }

    public void CallOnSuccessWallPost() {
        if (OnSuccess_WallPost != null) {
            OnSuccess_WallPost();
        }
    }

    /// <summary>
    /// Unlike login, the wall-post error string is passed on to subscribers.
    /// </summary>
    public void CallOnErrorWallPost(string error) {
        if (OnError_WallPost != null) {
            OnError_WallPost(error);
        }
    }

    public void CallOnSuccessGetAppPermissions(int settings) {
        if (OnSuccess_GetAppPermissions != null) {
            OnSuccess_GetAppPermissions(settings);
        }
    }

    public void CallOnErrorGetAppPermissions() {
        if (OnError_GetAppPermissions != null) {
            OnError_GetAppPermissions();
        }
    }

    public void CallOnSuccessSendNotification(string response) {
        if (OnSuccess_SendNotification != null) {
            OnSuccess_SendNotification(response);
        }
    }

    public void CallOnErrorSendNotification(string error) {
        if (OnError_SendNotification != null) {
            OnError_SendNotification(error);
        }
    }

    public void CallOnSuccessSendInvite(string response) {
        if (OnSuccess_SendInvite != null) {
            OnSuccess_SendInvite(response);
        }
    }

    public void CallOnErrorSendInvite(string error) {
        if (OnError_SendInvite != null) {
            OnError_SendInvite(error);
        }
    }

    public void CallOnSuccessSendRequest(string response) {
        if (OnSuccess_SendRequest != null) {
            OnSuccess_SendRequest(response);
        }
    }

    /// <summary>
    /// The parameter is named response, but it feeds the error event.
    /// </summary>
    public void CallOnErrorSendRequest(string response) {
        if (OnError_SendRequest != null) {
            OnError_SendRequest(response);
        }
    }

    public void CallOnSuccessGetFriendsList(string response) {
        if (OnSuccess_GetFriendsList != null) {
            OnSuccess_GetFriendsList(response);
        }
    }

    public void CallOnErrorGetFriendsList() {
        if (OnError_GetFriendsList != null) {
            OnError_GetFriendsList();
        }
    }

    public void CallOnSuccessGetAppFriendsList(string response) {
        if (OnSuccess_GetAppFriendsList != null) {
            OnSuccess_GetAppFriendsList(response);
        }
    }

    public void CallOnErrorGetAppFriendsList() {
        if (OnError_GetAppFriendsList != null) {
            OnError_GetAppFriendsList();
        }
    }

    public void CallOnInvalidAccessToken() {
        if (OnInvalid_AccessToken != null) {
            OnInvalid_AccessToken();
        }
    }
}
}

/*
 * Receives SDK results as component methods named after each outcome, logs each one, and forwards
 * it to the matching raise method on the Events singleton. Every public method takes no argument
 * or a single string, the shape Unity can invoke by name through a message sent to the object
 * ListenerFactory creates. Some strings reach only the log: login, friends-list and
 * app-friends-list errors forward no text, and the wall-post id is dropped. No method here raises
 * the order, settings, invite-box or permission events.
 */
using UnityEngine;

namespace OkSdk.Listeners {
public class AndroidListener : MonoBehaviour {
    public void OnSuccess_Init() {
        Debug.Log("OnSuccess_Init");
        Events.Instance().CallOnSuccessInit();
    }

    public void OnError_Init() {
        // Only init failure logs through LogError; the other errors log at normal level.
        Debug.LogError("OnError_Init");
        Events.Instance().CallOnErrorInit();
    }

    public void OnSuccess_Login(string userId) {
        Debug.LogFormat("OnSuccess_Login userId:{0}", userId);
        Events.Instance().CallOnSuccessLogin(userId);
    }

    /// <summary>
    /// The error is logged, but CallOnErrorLogin takes no argument, so subscribers learn only that
    /// login failed.
    /// </summary>
    public void OnError_Login(string error) {
        Debug.LogFormat("OnError_Login error:{0}", error);
        Events.Instance().CallOnErrorLogin();
    }

    /// <summary>
    /// The post id is logged and then discarded, because OnSuccess_WallPost subscribers get no
    /// payload.
    /// </summary>
    public void OnSuccess_WallPost(string sPostId) {
        Debug.LogFormat("OnSuccess_WallPost postId:{0}", sPostId);
        Events.Instance().CallOnSuccessWallPost();
    }

    public void OnError_WallPost(string error) {
        Debug.LogFormat("OnError_WallPost error:{0}", error);
        Events.Instance().CallOnErrorWallPost(error);
    }

    public void OnSuccess_SendNotification(string response) {
        Debug.LogFormat("OnSuccess_SendNotification response:{0}", response);
        Events.Instance().CallOnSuccessSendNotification(response);
    }

    public void OnError_SendNotification(string error) {
        Debug.LogFormat("OnError_SendNotification error:{0}", error);
        Events.Instance().CallOnErrorSendNotification(error);
    }

    public void OnSuccess_SendInvite(string response) {
        Debug.LogFormat("OnSuccess_SendNotification response:{0}", response);
        Events.Instance().CallOnSuccessSendInvite(response);
    }

    public void OnError_SendInvite(string error) {
        Debug.LogFormat("OnError_SendNotification error:{0}", error);
        Events.Instance().CallOnErrorSendInvite(error);
    }

    public void OnSuccess_GetFriendsList(string response) {
        Debug.LogFormat("OnSuccess_GetFriendsList:{0}", response);
        Events.Instance().CallOnSuccessGetFriendsList(response);
    }

    public void OnError_GetFriendsList(string error) {
        Debug.LogFormat("OnError_GetFriendsList:{0}", error);
        Events.Instance().CallOnErrorGetFriendsList();
    }

    public void OnSuccess_GetAppFriendsList(string response) {
        Debug.LogFormat("OnSuccess_GetAppFriendsList:{0}", response);
        Events.Instance().CallOnSuccessGetAppFriendsList(response);
    }

    public void OnError_GetAppFriendsList(string error) {
        Debug.LogFormat("OnError_GetAppFriendsList:{0}", error);
        Events.Instance().CallOnErrorGetAppFriendsList();
    }

    public void OnInvalid_AccessToken() {
        Debug.Log("OnInvalid_AccessToken");
        Events.Instance().CallOnInvalidAccessToken();
    }

    public void OnSuccess_SendRequest(string response) {
        Debug.LogFormat("OnSuccess_SendRequest response:{0}", response);
        Events.Instance().CallOnSuccessSendRequest(response);
    }

    /// <summary>
    /// Both request callbacks forward their string unchanged, so the error text reaches
    /// OnError_SendRequest subscribers.
    /// </summary>
    public void OnError_SendRequest(string error) {
        Debug.LogFormat("OnError_SendRequest error:{0}", error);
        Events.Instance().CallOnErrorSendRequest(error);
    }
}
}

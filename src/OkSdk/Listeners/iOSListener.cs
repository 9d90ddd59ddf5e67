/*
 * Receives iOS native callbacks for the OK SDK, each as a public method taking one string, and
 * turns them into calls on the shared Events instance. Every handler logs its input first, then
 * forwards it. Some handlers pass the string on: the login user id, most error texts, and success
 * responses for notifications, invites, requests and friend lists. Others drop it and raise an
 * event with no argument, so subscribers to those events never see the value.
 */
using UnityEngine;

namespace OkSdk.Listeners
{
    public class iOSListener : MonoBehaviour {

        /// <summary>
        /// The user id goes only to the log, because CallOnSuccessInit takes no argument.
        /// </summary>
        public void OnSuccess_Init(string userId) {
            Debug.LogFormat("OnSuccess_Init userId:{0}", userId);
            
            Events.Instance().CallOnSuccessInit();
        }

        public void OnError_Init(string error) {
            Debug.LogFormat("OnError_Init error:{0}", error);
            
            Events.Instance().CallOnErrorInit();
        }

        public void OnSuccess_Login(string userId)
        {
            Debug.LogFormat("OnSuccess_Login userId:{0}", userId);
            
            Events.Instance().CallOnSuccessLogin(userId);
        }

        /// <summary>
        /// The error text is logged but not forwarded, so login-failure subscribers cannot tell one
        /// cause from another.
        /// </summary>
        public void OnError_Login(string error)
        {
            Debug.LogFormat("OnError_Login error:{0}", error);
            
            Events.Instance().CallOnErrorLogin();
        }

        /// <summary>
        /// The post id stays a string and is never parsed; it reaches the log but not the wall-post
        /// event.
        /// </summary>
        public void OnSuccess_WallPost(string sPostId)
        {
            Debug.LogFormat("OnSuccess_WallPost postId:{0}", sPostId);

            Events.Instance().CallOnSuccessWallPost();
        }

        public void OnError_WallPost(string error)
        {
            Debug.LogFormat("OnError_WallPost error:{0}", error);

            Events.Instance().CallOnErrorWallPost(error);
        }

        public void OnSuccess_SendNotification(string response)
        {
            Debug.LogFormat("OnSuccess_SendNotification response:{0}", response);
            
            Events.Instance().CallOnSuccessSendNotification(response);
        }

        public void OnError_SendNotification(string error)
        {
            Debug.LogFormat("OnError_SendNotification error:{0}", error);

            Events.Instance().CallOnErrorSendNotification(error);
        }

        /// <summary>
        /// Invite results pass the response or error string unchanged to the invite events.
        /// </summary>
        public void OnSuccess_SendInvite(string response)
        {
            Debug.LogFormat("OnSuccess_SendNotification response:{0}", response);
			
            Events.Instance().CallOnSuccessSendInvite(response);
        }

        public void OnError_SendInvite(string error)
        {
            Debug.LogFormat("OnError_SendNotification error:{0}", error);

            Events.Instance().CallOnErrorSendInvite(error);
        }

        public void OnSuccess_GetFriendsList(string response)
        {
            Debug.LogFormat("OnSuccess_GetFriendsList:{0}", response);

            Events.Instance().CallOnSuccessGetFriendsList(response);
        }

        /// <summary>
        /// The error text stays in the log, and the friends-list failure event carries no payload.
        /// </summary>
        public void OnError_GetFriendsList(string error)
        {
            Debug.LogFormat("OnError_GetFriendsList:{0}", error);
            
            Events.Instance().CallOnErrorGetFriendsList();
        }
		
        /// <summary>
        /// The app-friends list has its own pair of events, separate from the full friends list.
        /// </summary>
        public void OnSuccess_GetAppFriendsList(string response)
        {
            Debug.LogFormat("OnSuccess_GetAppFriendsList:{0}", response);

            Events.Instance().CallOnSuccessGetAppFriendsList(response);
        }

        public void OnError_GetAppFriendsList(string error)
        {
            Debug.LogFormat("OnError_GetAppFriendsList:{0}", error);
            
            Events.Instance().CallOnErrorGetAppFriendsList();
        }
		
        public void OnSuccess_SendRequest(string response)
        {
            Debug.LogFormat("OnSuccess_SendRequest response:{0}", response);
			
            Events.Instance().CallOnSuccessSendRequest(response);
        }

        public void OnError_SendRequest(string error)
        {
            Debug.LogFormat("OnError_SendReques error:{0}", error);

            Events.Instance().CallOnErrorSendRequest(error);
        }
    }
}

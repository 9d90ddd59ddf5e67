/*
 * Receives VK Android plugin callbacks by method name, each taking one string, then logs them and
 * forwards them to the Events singleton. The success handlers for wall posts and notifications
 * parse the id only for the log and then raise events with no payload. Login and friends-list
 * errors are logged but not forwarded.
 */
using UnityEngine;

namespace VkSdk.Listeners
{
    public class AndroidListener : MonoBehaviour {
        
        public void OnSuccess_Login(string userId)
        {
            Debug.LogFormat("OnSuccess_Login userId:{0}", userId);
            
            Events.Instance().CallOnSuccessLogin(userId);
        }

        public void OnError_Login(string error)
        {
            Debug.LogFormat("OnError_Login error:{0}", error);
            
            Events.Instance().CallOnErrorLogin();
        }

        public void OnSuccess_WallPost(string sPostId)
        {
            // int.Parse throws on non-numeric text or on values outside the int range. For
            // example, "123" parses, but "abc" or "3000000000" throws, and then
            // CallOnSuccessWallPost is never reached.
            int postId = int.Parse(sPostId);
            
            Debug.LogFormat("OnSuccess_WallPost postId:{0}", postId);

            Events.Instance().CallOnSuccessWallPost();
        }

        public void OnError_WallPost(string error)
        {
            Debug.LogFormat("OnError_WallPost error:{0}", error);

            Events.Instance().CallOnErrorWallPost(error);
        }

        public void OnSuccess_SendNotification(string sNotificationId)
        {
            // Same parsing rule as the wall post: a bad id stops the handler before the success
            // event is raised.
            int notificationId = int.Parse(sNotificationId);
            
            Debug.LogFormat("OnSuccess_SendNotification notificationId:{0}", notificationId);
            
            Events.Instance().CallOnSuccessSendNotification();
        }

        public void OnError_SendNotification(string error)
        {
            Debug.LogFormat("OnError_SendNotification error:{0}", error);

            Events.Instance().CallOnErrorSendNotification(error);
        }
		
        /// <summary>
        /// The request response and error strings pass to subscribers unchanged.
        /// </summary>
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
        
        public void OnSuccess_GetFriendsList(string response)
        {
            Debug.LogFormat("OnSuccess_GetFriendsList:{0}", response);

            Events.Instance().CallOnSuccessGetFriendsList(response);
        }

        public void OnError_GetFriendsList(string error)
        {
            Debug.LogFormat("OnError_GetFriendsList:{0}", error);
            
            Events.Instance().CallOnErrorGetFriendsList();
        }

        /// <summary>
        /// Takes no argument; handling the token is left to subscribers of OnInvalid_AccessToken.
        /// </summary>
        public void OnInvalid_AccessToken()
        {
            Debug.Log("OnInvalid_AccessToken");
            
            Events.Instance().CallOnInvalidAccessToken();
        }
    }
}

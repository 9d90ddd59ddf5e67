/*
 * Receives VK iOS plugin callbacks by method name, each taking one string, then logs it and relays
 * it to the Events singleton. It covers the same callbacks as AndroidListener. Here, though, the
 * success strings for wall posts and notifications are logged as they are and never parsed, so a
 * non-numeric response cannot throw.
 */
using UnityEngine;

namespace VkSdk.Listeners
{
    public class iOSListener : MonoBehaviour {
        
        public void OnSuccess_Login(string userId)
        {
            Debug.LogFormat("OnSuccess_Login userId:{0}", userId);
            
            Events.Instance().CallOnSuccessLogin(userId);
        }

        /// <summary>
        /// The error text is logged but not forwarded.
        /// </summary>
        public void OnError_Login(string error)
        {
            Debug.LogFormat("OnError_Login error:{0}", error);
            
            Events.Instance().CallOnErrorLogin();
        }

        /// <summary>
        /// The response is only logged, so OnSuccess_WallPost subscribers get no post data.
        /// </summary>
        public void OnSuccess_WallPost(string response)
        {
            Debug.LogFormat("OnSuccess_WallPost response:{0}", response);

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
            
            Events.Instance().CallOnSuccessSendNotification();
        }

        public void OnError_SendNotification(string error)
        {
            Debug.LogFormat("OnError_SendNotification error:{0}", error);

            Events.Instance().CallOnErrorSendNotification(error);
        }
		
        /// <summary>
        /// Request response and error strings pass to subscribers unchanged.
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

        /// <summary>
        /// As with login, the error text goes no further than the log.
        /// </summary>
        public void OnError_GetFriendsList(string error)
        {
            Debug.LogFormat("OnError_GetFriendsList:{0}", error);
            
            Events.Instance().CallOnErrorGetFriendsList();
        }
        
        /// <summary>
        /// Raised with no argument; subscribers decide how to react to an invalid token.
        /// </summary>
        public void OnInvalid_AccessToken()
        {
            Debug.Log("OnInvalid_AccessToken");
            
            Events.Instance().CallOnInvalidAccessToken();
        }
    }
}

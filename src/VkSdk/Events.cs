/*
 * Serves as the hub between the platform listeners and game code. Listeners get the lazily created
 * singleton through Instance() and call its CallOn methods, while game code subscribes to the
 * static events on the class itself. Because the events are static, the instance holds no state,
 * and subscriptions do not depend on when the instance was created. Each Call method checks its
 * event for null and invokes it with the payload it received. A call with no subscribers does
 * nothing, and an exception thrown by a subscriber goes back to the listener that raised it.
 */
using System;

namespace VkSdk
{
    public class Events
    {
        /// <summary>
        /// Created on the first Instance() call and never reset.
        /// </summary>
        private static Events _instance;

        /// <summary>
        /// Private, so Instance() is the only way to get an object.
        /// </summary>
        private Events() { }

        public static Events Instance()
        {
            // The null-coalescing assignment creates the object once; every later call returns the
            // same reference.
            return _instance ?? (_instance = new Events());
        }

        #region Actions

        /// <summary>
        /// Subscribe with Events.OnSuccess_Init += handler. The event is static, so a handler stays
        /// attached across scene loads until its subscriber removes it.
        /// </summary>
        public static event Action OnSuccess_Init;

        public static event Action OnError_Init;
        
        /// <summary>
        /// Carries the user id string passed to CallOnSuccessLogin.
        /// </summary>
        public static event Action<string> OnSuccess_Login;

        public static event Action OnError_Login;
        
        public static event Action OnSuccess_Order;

        public static event Action OnError_Order;

        public static event Action OnCancel_Order;

        /// <summary>
        /// The int is the settings value that the WebGL listener passes on unchanged.
        /// </summary>
        public static event Action<int> OnChanged_Settings;

        public static event Action OnCancel_Settings;
        
        public static event Action OnClosed_InviteBox;

        public static event Action OnSuccess_WallPost;
        
        /// <summary>
        /// Error text; when the WebGL listener has none, it supplies the fixed string "unknown
        /// error".
        /// </summary>
        public static event Action<string> OnError_WallPost;
        
        /// <summary>
        /// Carries the permissions value received by the WebGL listener.
        /// </summary>
        public static event Action<int> OnSuccess_GetAppPermissions;
        
        public static event Action OnError_GetAppPermissions;
        
        /// <summary>
        /// No payload: the listeners log the notification id or response and drop it before raising
        /// this event.
        /// </summary>
        public static event Action OnSuccess_SendNotification;

        public static event Action<string> OnError_SendNotification;
        
        public static event Action<string> OnSuccess_SendRequest;

        public static event Action<string> OnError_SendRequest;
        
        public static event Action<string> OnSuccess_GetFriendsList;

        public static event Action OnError_GetFriendsList;
        
        /// <summary>
        /// Raised by the Android and iOS listeners, with no argument.
        /// </summary>
        public static event Action OnInvalid_AccessToken;
        #endregion
        #region Calls

        /// <summary>
        /// The null check stops a NullReferenceException when nothing has subscribed; every Call
        /// method below follows the same pattern.
        /// </summary>
        public void CallOnSuccessInit()
        {
            if (OnSuccess_Init != null)
            {
                OnSuccess_Init();
            }
        }

        public void CallOnErrorInit()
        {
            if (OnError_Init != null)
            {
                OnError_Init();
            }
        }
        
        public void CallOnSuccessLogin(string userId)
        {
            if (OnSuccess_Login != null)
            {
                OnSuccess_Login(userId);
            }
        }

        /// <summary>
        /// Login failure carries no error text, even though the listeners receive one.
        /// </summary>
        public void CallOnErrorLogin()
        {
            if (OnError_Login != null)
            {
                OnError_Login();
            }
        }
        
        public void CallOnSuccessOrder()
        {
            if (OnSuccess_Order != null)
            {
                OnSuccess_Order();
            }
        }
        
        public void CallOnErrorOrder()
        {
            if (OnError_Order != null)
            {
                OnError_Order();
            }
        }

        public void CallOnCancelOrder()
        {
            if (OnCancel_Order != null)
            {
                OnCancel_Order();
            }
        }
        
        public void CallOnChangedSettings(int settings)
        {
            if (OnChanged_Settings != null)
            {
                OnChanged_Settings(settings);
            }
        }

        public void CallOnCancelSettings()
        {
            if (OnCancel_Settings != null)
            {
                OnCancel_Settings();
            }
        }
        
        public void CallOnClosedInviteBox()
        {
            if (OnClosed_InviteBox != null)
            {
                OnClosed_InviteBox();
            }
        }
        
        public void CallOnSuccessWallPost()
        {
            if (OnSuccess_WallPost != null)
            {
                OnSuccess_WallPost();
            }
        }
        
        /// <summary>
        /// Passes the error string through unchanged, including the fixed text from the WebGL
        /// listener.
        /// </summary>
        public void CallOnErrorWallPost(string error)
        {
            if (OnError_WallPost != null)
            {
                OnError_WallPost(error);
            }
        }
        
        public void CallOnSuccessGetAppPermissions(int settings)
        {
            if (OnSuccess_GetAppPermissions != null)
            {
                OnSuccess_GetAppPermissions(settings);
            }
        }

        public void CallOnErrorGetAppPermissions()
        {
            if (OnError_GetAppPermissions != null)
            {
                OnError_GetAppPermissions();
            }
        }
        
        public void CallOnSuccessSendNotification()
        {
            if (OnSuccess_SendNotification != null)
            {
                OnSuccess_SendNotification();
            }
        }

        public void CallOnErrorSendNotification(string error)
        {
            if (OnError_SendNotification != null)
            {
                OnError_SendNotification(error);
            }
        }
        
        public void CallOnSuccessSendRequest(string response)
        {
            if (OnSuccess_SendRequest != null)
            {
                OnSuccess_SendRequest(response);
            }
        }

        public void CallOnErrorSendRequest(string error)
        {
            if (OnError_SendRequest != null)
            {
                OnError_SendRequest(error);
            }
        }
        
        public void CallOnSuccessGetFriendsList(string response)
        {
            if (OnSuccess_GetFriendsList != null)
            {
                OnSuccess_GetFriendsList(response);
            }
        }

        public void CallOnErrorGetFriendsList()
        {
            if (OnError_GetFriendsList != null)
            {
                OnError_GetFriendsList();
            }
        }

        /// <summary>
        /// Subscribers decide what to do with an invalid token; nothing here changes any state.
        /// </summary>
        public void CallOnInvalidAccessToken()
        {
            if (OnInvalid_AccessToken != null)
            {
                OnInvalid_AccessToken();
            }
        }
        #endregion
    }
}

using System.Collections.Generic;
using OkSdk.Authorization;
using UnityEngine;

namespace OkSdk
{
    /// <summary>
    /// Calls into the Android OK plugin. The plugin answers by messages to the "OkSdkListiner"
    /// object (ListenerFactory), which raise the matching Events.
    /// </summary>
    public static class Api
    {
        private static AndroidJavaClass _javaClass;

        /// <summary>
        /// Creates the Java bridge once, but asks the plugin to initialise on every call, so a
        /// failed init can be retried. Every other method needs this first.
        /// </summary>
        public static void Initialize(string appId, string appKey, string redirectUri, OkAuthType authType)
        {
            if (_javaClass == null)
            {
                _javaClass = new AndroidJavaClass("com.ok.unity.OKSDK");
            }
            _javaClass.CallStatic("Initialize", appId, appKey, redirectUri, authType.ToString());
        }

        public static void Login(List<string> scopes)
        {
            _javaClass.CallStatic("Login", (object)scopes.ToArray());
        }

        public static bool IsLoggedIn()
        {
            return _javaClass.CallStatic<bool>("IsLoggedIn");
        }

        public static void Logout()
        {
            _javaClass.CallStatic("Logout");
        }

        /// <summary>
        /// All friends' ids; answered by OnSuccess_GetFriendsList.
        /// </summary>
        public static void GetFriendsList()
        {
            _javaClass.CallStatic("GetFriendsList");
        }

        /// <summary>
        /// Ids of the friends who play the game; answered by OnSuccess_GetAppFriendsList.
        /// </summary>
        public static void GetAppFriendsList()
        {
            _javaClass.CallStatic("GetAppFriendsList");
        }

        /// <summary>
        /// friendIds is a comma-separated list.
        /// </summary>
        public static void SendAppInvite(string message, string friendIds)
        {
            _javaClass.CallStatic("SendAppInvite", message, friendIds);
        }

        public static void SendAppNotification(string message, string friendIds)
        {
            _javaClass.CallStatic("SendAppNotification", message, friendIds);
        }

        /// <summary>
        /// Calls an OK REST method; param holds key/value pairs in turn.
        /// </summary>
        public static void SendRequest(string methodName, params string[] param)
        {
            _javaClass.CallStatic("SendRequest", methodName, param);
        }

        /// <summary>
        /// Posts to the player's feed; attachment is the JSON of the post.
        /// </summary>
        public static void WallPost(string attachment)
        {
            _javaClass.CallStatic("WallPost", attachment);
        }
    }
}

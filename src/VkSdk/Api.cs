/*
 * Wraps a Java class of the VK Android plugin through Unity's JNI bridge, using one cached
 * AndroidJavaClass handle for every call. Initialize must run first, because it creates the handle
 * and calls the Java Initialize. Later calls to Initialize see the handle already set and do
 * nothing, even with a different app id. Only IsLoggedIn returns a value; every other call returns
 * void, so no result is read back here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VkSdk
{
    public static class Api
    {
        /// <summary>
        /// Stays null until Initialize runs, so any other method called before that throws
        /// NullReferenceException.
        /// </summary>
        private static AndroidJavaClass _javaClass;

        public static void Initialize(int appId, string apiVersion)
        {
            if (_javaClass == null)
            {
                _javaClass = new AndroidJavaClass("com.vksdk.garmerel.vkandroid.VkApi");
                _javaClass.CallStatic("Initialize", appId, apiVersion);
            }
        }

        public static void Login(List<string> scopes)
        {
            // A null list throws here; an empty list gives a zero-length Java array.
            var scopeArray = scopes.ToArray();
            
            _javaClass.CallStatic("Login", ConvertToJavaObject(scopeArray));
        }

        public static bool IsLoggedIn()
        {
            return _javaClass.CallStatic<bool>("IsLoggedIn");
        }
        
        public static void Logout()
        {
            _javaClass.CallStatic("Logout");
        }
        
        public static void WallPost(string userId, string message, string urlLink, string photoLink)
        {
            _javaClass.CallStatic("WallPost", userId, message, urlLink, photoLink);
        }
        
        public static void SendAppNotification(string userId, string message, string requestType, string requestName)
        {
            _javaClass.CallStatic("SendAppNotification", userId, message, requestType, requestName);
        }
        
        public static void SendRequest(string requestName, params string[] param)
        {
            _javaClass.CallStatic("SendRequest", requestName, param);
        }

        public static void GetFriendsList(string requestType = "invite",  int count = 1000, int offset = 0, int extended = 1, string fields = "name, photo_50, sex, has_mobile")
        {
            // Java receives the arguments in a different order from this signature: extended,
            // count, offset, requestType, fields.
            _javaClass.CallStatic("GetFriendsList", extended, count, offset, requestType, fields);
        }
        
        /// <summary>
        /// Builds a Java String[] by reflection: Array.newInstance makes an array of the right
        /// length, then Array.set fills each slot with a new Java String. For example,
        /// {"friends","wall"} gives a length-2 array.
        /// </summary>
        private static AndroidJavaObject ConvertToJavaObject(string[] values)
        {
            var arrayClass = new AndroidJavaClass("java.lang.reflect.Array");
            var arrayObject = arrayClass.CallStatic<AndroidJavaObject>("newInstance", new AndroidJavaClass("java.lang.String"), values.Length);
            for (int i = 0; i < values.Length; ++i)
            {
                arrayClass.CallStatic("set", arrayObject, i, new AndroidJavaObject("java.lang.String", values[i]));
            }
            return arrayObject;
        }
    }
}

/*
 * Fetches a VK friends list through VkSdk for PlatformVK in two forms: friends already in the app,
 * and friends who can be invited. A request marks the helper busy, attaches its own success and
 * error handlers to the SDK's friends-list events, and issues the SDK call. Whichever handler
 * fires parses the result, detaches all handlers and clears the busy flag. Results go to the
 * stored callback, or, for app friends when no callback was stored, to the platform's
 * OnGetAppFriendsDone so that the sign-in sync can continue.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.VK.Helpers
{
    public class VKFriendsHelper
    {

        private Action<List<JToken>> _callback;
        /// <summary>
        /// Set true by SetCallback or by either Get method, and cleared only in removeListeners.
        /// </summary>
        private bool _isBusy;
        private PlatformVK _platform;

        public VKFriendsHelper(PlatformVK platform)
        {
            _platform = platform;
            _isBusy = false;
        }

        public void SetCallback(Action<List<JToken>> callback)
        {
            _callback = callback;
            _isBusy = true;
        }

        /// <summary>
        /// Used when login fails. The callback (or, at sign-in, the platform) gets an empty list
        /// instead of waiting forever.
        /// </summary>
        public void CancelGetFriends()
        {
            var resultListEmpty = new List<JToken>();
            // Handlers are detached first, so a later SDK event cannot deliver a second result
            // through this helper.
            removeListeners();
            if (_callback != null)
                _callback(resultListEmpty);
            else
                _platform.OnGetAppFriendsDone(resultListEmpty);
        }

        public void GetAppFriends()
        {
            _isBusy = true;
            DebugLogger.StepTracking("Authorization", "GetFriends VK App");

            VkSdk.Events.OnSuccess_GetFriendsList += OnGetAppFriendsDone;
            VkSdk.Events.OnError_GetFriendsList += OnGetFriendsError;

            VkSdk.Api.GetFriendsList("request", 1000, 0, 1, "name, photo_50, sex, has_mobile");
        }

        public void GetInviteFriends()
        {
            _isBusy = true;
            DebugLogger.StepTracking("Authorization", "GetFriends VK Invite");

            VkSdk.Events.OnSuccess_GetFriendsList += OnGetInviteFriendsDone;
            VkSdk.Events.OnError_GetFriendsList += OnGetFriendsError;

            VkSdk.Api.GetFriendsList("invite", 1000, 0, 1, "name, photo_50, sex, has_mobile");
        }

        private void OnGetAppFriendsDone(string response)
        {
            DebugLogger.StepTracking("Authorization", "GetFriends VK Done");

            var friendsList = ParseFriends(response);
            // Only the app-friends path updates the list kept for sync; invite results are only
            // returned.
            FriendsManager.appFriendsForSync = friendsList;
            removeListeners();
            if (_callback != null)
                _callback(friendsList);
            else
                _platform.OnGetAppFriendsDone(friendsList);
        }

        private void OnGetInviteFriendsDone(string response)
        {
            DebugLogger.StepTracking("Authorization", "GetFriendsInvite VK Done");

            var friendsList = ParseFriends(response);
            removeListeners();
            // With no stored callback, invite results are dropped and the platform is not
            // notified.
            if (_callback != null)
                _callback(friendsList);
        }

        private List<JToken> ParseFriends(string response)
        {
            var friendsList = new List<JToken>();
            JToken jsonFriendsData = JToken.Parse(response);
            var count = (int)(jsonFriendsData["response"]["count"]);
            // A count of zero returns an empty list without reading items.
            if (count == 0)
                return friendsList;
            var friendsArray = (JArray)jsonFriendsData["response"]["items"];

            foreach (JToken friend in friendsArray)
            {
                // Entries that carry a "deactivated" field are skipped. For example, three items
                // with one deactivated yield a list of two.
                if (friend["deactivated"] != null)
                    continue;
                friendsList.Add(friend);
            }
            return friendsList;
        }

        /// <summary>
        /// On error an empty list goes to the caller; with no callback (sign-in) it goes to the
        /// platform, so sync still runs.
        /// </summary>
        private void OnGetFriendsError()
        {
            UnityEngine.Debug.LogError("Failed to get VK friends");
            removeListeners();

            if (_callback != null)
                _callback(new List<JToken>());
            else
                _platform.OnGetAppFriendsDone(new List<JToken>());
        }

        /// <summary>
        /// Removes every handler this helper can attach, so one cleanup serves both request kinds
        /// and both outcomes.
        /// </summary>
        private void removeListeners(){
            _isBusy = false;

            VkSdk.Events.OnSuccess_GetFriendsList -= OnGetAppFriendsDone;
            VkSdk.Events.OnSuccess_GetFriendsList -= OnGetInviteFriendsDone;
            VkSdk.Events.OnError_GetFriendsList -= OnGetFriendsError;
        }

        public bool IsBusy(){
            return _isBusy;
        }
    }
}

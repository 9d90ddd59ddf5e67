/*
 * Fetches the current user's OK friends and then their profile details, and hands a list of JSON
 * profile tokens to one callback. GetAppFriends asks the SDK for friends who use the app.
 * GetInviteFriends first gets all friends, then gets the app-friend list and keeps only the
 * friends who are not app friends. Both paths continue in StartLoadingFriendsInfo, which sends
 * users.getInfo through the shared OKRequestHelper in batches of up to 100 ids, each batch sent
 * only after the previous reply. Success, error and cancel all end in OnDone, which resets the id
 * list and the busy flag before invoking the callback.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.OK.Helpers
{
    public class OKFriendsHelper
    {
        /// <summary>
        /// Upper bound on ids per users.getInfo call; 250 ids are sent as batches of 100, 100 and
        /// 50.
        /// </summary>
        private const int MAX_FRIENDS_PER_INFO_REQUEST = 100;

        private Action<List<JToken>> _callback;
        private bool _isBusy;
        private PlatformOK _platform;
        private OKRequestHelper _requestHelper;
        /// <summary>
        /// True on the app-friends path and false on the invite path; it decides how
        /// OnGetAppFriendsDone uses its ids, and whether OnDone stores the result in FriendsManager
        /// and falls back to the platform handler.
        /// </summary>
        private bool _isAppFriendsMode;

        /// <summary>
        /// Counts the batches already sent; batch n starts at n * MAX_FRIENDS_PER_INFO_REQUEST.
        /// </summary>
        private int _friendBatchIndex;
        private List<string> _friendIds;
        /// <summary>
        /// Profiles gathered so far across batches; StartLoadingFriendsInfo creates a new list for
        /// each run.
        /// </summary>
        private List<JToken> _friendInfos;

        public OKFriendsHelper(PlatformOK platform, OKRequestHelper requestHelper)
        {
            _platform = platform;
            _requestHelper = requestHelper;
            _isBusy = false;
            _isAppFriendsMode = false;
        }

        /// <summary>
        /// Only stores the callback and marks the helper busy; no request starts until
        /// GetAppFriends or GetInviteFriends is called.
        /// </summary>
        public void SetCallback(Action<List<JToken>> callback)
        {
            _callback = callback;
            _isBusy = true;
        }

        public void CancelGetFriends()
        {
            // Detaches the handlers for both SDK lists, so a reply that arrives after the cancel
            // does not resume the flow; the caller then receives an empty list.
            UnsubscribeFriendsEvents();
            OnDone(new List<JToken>());
        }

        private void UnsubscribeFriendsEvents()
        {
            OkSdk.Events.OnSuccess_GetAppFriendsList -= OnGetAppFriendsDone;
            OkSdk.Events.OnError_GetAppFriendsList -= OnGetFriendsError;
            OkSdk.Events.OnSuccess_GetFriendsList -= OnGetFriendsDone;
            OkSdk.Events.OnError_GetFriendsList -= OnGetFriendsError;
        }

        public void GetAppFriends()
        {
            _isBusy = true;
            _isAppFriendsMode = true;
            DebugLogger.StepTracking("Authorization", "GetFriends OK App");
            // Handlers are attached before the call so the reply cannot be missed; each handler
            // detaches itself when it runs.
            OkSdk.Events.OnSuccess_GetAppFriendsList += OnGetAppFriendsDone;
            OkSdk.Events.OnError_GetAppFriendsList += OnGetFriendsError;
            OkSdk.Api.GetAppFriendsList();
        }

        public void GetInviteFriends()
        {
            _isBusy = true;
            _isAppFriendsMode = false;

            DebugLogger.StepTracking("Authorization", "GetFriends OK Invite");
            OkSdk.Events.OnSuccess_GetFriendsList += OnGetFriendsDone;
            OkSdk.Events.OnError_GetFriendsList += OnGetFriendsError;
            OkSdk.Api.GetFriendsList();
        }

        private void OnGetAppFriendsDone(string response)
        {
            DebugLogger.StepTracking("Authorization", "GetFriends OK Done");
            OkSdk.Events.OnSuccess_GetAppFriendsList -= OnGetAppFriendsDone;
            OkSdk.Events.OnError_GetAppFriendsList -= OnGetFriendsError;
            var friendIds = ParseAppFriendIds(response);

            // On the invite path _friendIds already holds all friends from OnGetFriendsDone, and
            // every id that is also an app friend is removed. Example: friends a, b, c with app
            // friend b leave a, c.
            if (_isAppFriendsMode)
                _friendIds = friendIds;
            else
                _friendIds.RemoveAll(x => Array.IndexOf(friendIds.ToArray(), x) > -1);

            StartLoadingFriendsInfo();
        }

        private void OnGetFriendsDone(string response)
        {
            DebugLogger.StepTracking("Authorization", "GetFriendsInvite OK Done");
            OkSdk.Events.OnSuccess_GetFriendsList -= OnGetFriendsDone;
            OkSdk.Events.OnError_GetFriendsList -= OnGetFriendsError;

            _friendIds = ParseFriendIds(response);
            // An empty friend list ends the run through the error path with an empty result, and
            // the app-friend list is not requested.
            if (_friendIds.Count == 0)
            {
                OnGetFriendsError();
                return;
            }
            // Second step of the invite path; the reply reaches OnGetAppFriendsDone with
            // _isAppFriendsMode false.
            OkSdk.Events.OnSuccess_GetAppFriendsList += OnGetAppFriendsDone;
            OkSdk.Events.OnError_GetAppFriendsList += OnGetFriendsError;
            OkSdk.Api.GetAppFriendsList();
        }

        private void StartLoadingFriendsInfo()
        {
            _friendInfos = new List<JToken>();
            _friendBatchIndex = 0;

            // With zero ids the run ends through OnFriendsBatchError, which delivers the still
            // empty _friendInfos.
            if (_friendIds.Count > 0)
            {
                LoadNextFriendsBatch();
            }
            else
            {
                OnFriendsBatchError("No friends found");
            }
        }

        private void LoadNextFriendsBatch()
        {
            // The request helper is shared, so if another call is pending the run stops early with
            // the profiles collected so far.
            if (_requestHelper.IsBusy())
            {
                OnFriendsBatchError("Another request in progress! ");
                return;
            }

            var batchStart = _friendBatchIndex * MAX_FRIENDS_PER_INFO_REQUEST;
            // Takes the remaining count capped at 100: with 250 ids, batch index 2 starts at 200
            // and takes min(50, 100) = 50 ids.
            var idBatch = _friendIds
                .GetRange(batchStart,
                    Math.Min(_friendIds.Count - batchStart, MAX_FRIENDS_PER_INFO_REQUEST))
                .ToArray();
            // Incremented before sending, so OnFriendsBatchDone sees how many batches have already
            // gone out.
            _friendBatchIndex++;
            var idBatchString = String.Join(",", idBatch);
            _requestHelper.SetParams("users.getInfo",
                OnFriendsBatchDone, OnFriendsBatchError,
                new[] { "uids", idBatchString, "fields", "uid,first_name,last_name,gender,birthday,pic_1,location" });
            _requestHelper.SendRequest();
        }

        private void OnFriendsBatchDone(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                OnFriendsBatchError("Empty response");
                return;
            }

            var responseToken = JToken.Parse(response);
            if (responseToken == null || !responseToken.HasValues)
            {
                OnFriendsBatchError("Failed to parse response");
                return;
            }

            JToken parsedFriendsInfoBatch;
            // The reply is either a bare array or an object whose "result" field holds the array,
            // which is serialized and parsed again.
            if (responseToken as JArray != null)
            {
                parsedFriendsInfoBatch = responseToken;
            }
            else
            {
                var resultToken = responseToken["result"];
                if (resultToken == null)
                {
                    OnFriendsBatchError("Failed to parse response");
                    return;
                }

                var resultString = resultToken.ToString();
                parsedFriendsInfoBatch = JToken.Parse(resultString);
            }

            if (parsedFriendsInfoBatch == null)
            {
                OnFriendsBatchError("Failed to parse response");
                return;
            }

            _friendInfos.AddRange(parsedFriendsInfoBatch);

            // The run stops when enough profiles have arrived or when the next batch would start
            // past the end. With 250 ids, 3 * 100 >= 250 ends the run after the third reply even
            // if fewer profiles came back.
            if (_friendInfos.Count >= _friendIds.Count
                || _friendBatchIndex * MAX_FRIENDS_PER_INFO_REQUEST >= _friendIds.Count)
            {
                OnDone(_friendInfos);
                return;
            }

            LoadNextFriendsBatch();
        }

        /// <summary>
        /// A batch failure does not end in an empty result: OnDone receives whatever profiles were
        /// already collected.
        /// </summary>
        private void OnFriendsBatchError(string error)
        {
            Debug.LogWarning("Finishing early - Failed to get friend infos: " + error);
            OnDone(_friendInfos);
        }

        /// <summary>
        /// Failure of the friend-list step itself, so the caller gets an empty list.
        /// </summary>
        private void OnGetFriendsError()
        {
            Debug.LogError("Failed to get OK friends");
            UnsubscribeFriendsEvents();
            OnDone(new List<JToken>());
        }

        private List<string> ParseAppFriendIds(string response)
        {
            var friendIds = new List<string>();
            var token = JToken.Parse(response);
            // The app-friend reply is an object with a "uids" array; if that key is missing the
            // result is an empty list.
            var friendsToken = token["uids"];
            if (friendsToken != null)
                foreach (var friendToken in friendsToken)
                    friendIds.Add(friendToken.ToString());
            return friendIds;
        }

        private List<string> ParseFriendIds(string response)
        {
            Debug.Log($"Trying to parse friend ids from: {response}");
            var friendIds = new List<string>();
            var token = JToken.Parse(response);

            JToken parsedFriends;
            // Like the profile replies, the friend list is either a bare array or nested under
            // "result".
            if (token as JArray != null)
            {
                parsedFriends = token;
            }
            else
            {
                var searchInResult = token["result"];
                var prettier = searchInResult?.ToString();
                parsedFriends = prettier != null ? JToken.Parse(prettier) : null;
            }

            if (parsedFriends != null)
                foreach (var friendToken in parsedFriends)
                    friendIds.Add(friendToken.ToString());
            return friendIds;
        }

        private void OnDone(List<JToken> friends)
        {
            var result = friends;
            // Only app-friend results are copied to FriendsManager.appFriendsForSync.
            if (_isAppFriendsMode)
                FriendsManager.appFriendsForSync = result;

            // _callback is not cleared here, so a callback set once is used again by later runs
            // until SetCallback replaces it; with no callback in app mode, the platform's handler
            // receives the result.
            var onDone = _callback;
            if (onDone == null && _isAppFriendsMode)
                onDone = _platform.OnGetAppFriendsDone;
            // The busy flag is reset before the callback runs, so the callback can start a new
            // request at once.
            ClearFriendIds();

            if (onDone != null)
                onDone(result);
        }

        private void ClearFriendIds()
        {
            if (_friendIds != null)
                _friendIds.Clear();
            _friendIds = null;
            _isBusy = false;
        }

        public bool IsBusy()
        {
            return _isBusy;
        }
    }
}

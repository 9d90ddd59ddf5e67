/*
 * Sends an OK app notification or app invite to a set of friends and reports one SocialResponse
 * per friend id. SetParams stores the message, the ids and the callback, then SendNotifications or
 * SendInvitations subscribes to the matching SDK events and calls the SDK. The SDK reply is not
 * per friend: whatever the outcome, success, error or cancel, ForceStateForAllFriends gives that
 * same state to every stored id. Clear detaches all four SDK handlers, whichever path ran, and
 * runs before the callback.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.OK.Helpers
{
    public class OKNotificationHelper
    {
        private Action<List<SocialResponse>> _callback;

        private string _message;
        private string[] _friendsIds;

        private bool _isBusy;

        public OKNotificationHelper()
        {
        }

        /// <summary>
        /// Must be called before either send method, because both join _friendsIds and
        /// ForceStateForAllFriends iterates over it.
        /// </summary>
        public void SetParams(string message, string[] friendsId, Action<List<SocialResponse>> callback)
        {
            Debug.Log("OK Notification message: " + message);
            _friendsIds = friendsId;
            _message = message;
            _callback = callback;
            _isBusy = true;
        }

        public void SendNotifications()
        {
            OkSdk.Events.OnError_SendNotification += OnNotificationError;
            OkSdk.Events.OnSuccess_SendNotification += OnNotificationSuccess;
            // Ids are sent as one comma-separated string: ["1","2"] becomes "1,2".
            var joinedIds = String.Join(",", _friendsIds);
            OkSdk.Api.SendAppNotification(_message, joinedIds);
        }

        public void SendInvitations()
        {
            OkSdk.Events.OnError_SendInvite += OnInviteError;
            OkSdk.Events.OnSuccess_SendInvite += OnInviteSuccess;
            var joinedIds = String.Join(",", _friendsIds);
            OkSdk.Api.SendAppInvite(_message, joinedIds);
        }

        public void CancelSending()
        {
            // The cancel result is built before OnDone, because Clear sets _friendsIds to null.
            var force = ForceStateForAllFriends(SocialResponseState.Cancel);
            OnDone(force);
        }

        private void OnNotificationSuccess(string response)
        {
            var result = ParseSuccessResponse(response);
            OnDone(result);
        }

        private void OnNotificationError(string error)
        {
            Debug.LogWarning("OK: Failed notification " + error);
            // Error text that contains "cancel" in any letter case is reported as Cancel, and any
            // other error as Fail.
            SocialResponseState state = error.ToLower().Contains("cancel") ? SocialResponseState.Cancel : SocialResponseState.Fail;
            var force = ForceStateForAllFriends(state);
            OnDone(force);
        }

        private void OnInviteSuccess(string response)
        {
            // Invites share the notification reply handling, so they report the same states.
            OnNotificationSuccess(response);
        }

        private void OnInviteError(string error)
        {
            OnNotificationError(error);
        }

        private void OnDone(List<SocialResponse> result)
        {
            // The callback is captured before Clear sets it to null.
            Action<List<SocialResponse>> done = _callback;
            Clear();

            if (done != null)
                done(result);
        }

        // On cancel code=CANCELLED
        // On fail response is empty
        // On success code is not CANCELLED
        private List<SocialResponse> ParseSuccessResponse(string response)
        {
            if (String.IsNullOrEmpty(response))
                return ForceStateForAllFriends(SocialResponseState.Fail);
            var currentToken = JToken.Parse(response);
            if (currentToken == null || !currentToken.HasValues)
                return ForceStateForAllFriends(SocialResponseState.Fail);
            if (currentToken["code"] == null)
                return ForceStateForAllFriends(SocialResponseState.Fail);
            var code = currentToken["code"].ToString();
            if (code == "CANCELLED")
                return ForceStateForAllFriends(SocialResponseState.Cancel);
            // A non-empty "selected" array is needed for Success; which ids it lists does not
            // matter, because every stored id is marked Success.
            var selectedToken = JToken.Parse(currentToken["selected"].ToString());
            if (selectedToken == null)
                return ForceStateForAllFriends(SocialResponseState.Fail);
            var selectedFriends = selectedToken.ToObject<string[]>();
            if (selectedFriends == null || selectedFriends.Length == 0)
                return ForceStateForAllFriends(SocialResponseState.Fail);
            return ForceStateForAllFriends(SocialResponseState.Success);
        }

        /// <summary>
        /// Builds the results in the order of _friendsIds, so this has to run before Clear sets
        /// that array to null.
        /// </summary>
        private List<SocialResponse> ForceStateForAllFriends(SocialResponseState state)
        {
            var eventResult = new List<SocialResponse>();
            foreach (var friend in _friendsIds)
            {
                var result = new SocialResponse
                {
                    friendId = friend,
                    state = state
                };
                eventResult.Add(result);
            }

            return eventResult;
        }

        private void Clear()
        {
            OkSdk.Events.OnError_SendNotification -= OnNotificationError;
            OkSdk.Events.OnSuccess_SendNotification -= OnNotificationSuccess;
            OkSdk.Events.OnError_SendInvite -= OnInviteError;
            OkSdk.Events.OnSuccess_SendInvite -= OnInviteSuccess;
            _friendsIds = null;
            _message = null;
            _callback = null;
            _isBusy = false;
        }

        public bool IsBusy()
        {
            return _isBusy;
        }
    }
}

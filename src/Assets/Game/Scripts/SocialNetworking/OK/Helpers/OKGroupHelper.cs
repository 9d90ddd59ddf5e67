/*
 * Checks whether a user belongs to an OK group with group.getUserGroupsByIds and reports true or
 * false to a callback. SetParams stores the group, the user and the callback, and CheckIsMember
 * sends the call through the shared OKRequestHelper. Cancel reports false, and every path clears
 * the state before invoking the callback.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.OK.Helpers
{
    public class OKGroupHelper
    {
        private OKRequestHelper _requestHelper;

        private string _groupId;
        private string _userId;

        private Action<bool> _callback;

        private bool _isBusy;

        public OKGroupHelper(OKRequestHelper requestHelper)
        {
            _requestHelper = requestHelper;
        }

        public void SetParams(string groupId, string userId, Action<bool> callback)
        {
            _groupId = groupId;
            _userId = userId;
            _callback = callback;
            _isBusy = true;
        }

        public void CancelGroupRequest()
        {
            OnRequestDone(false);
        }

        public void CheckIsMember()
        {
            // The same handler is passed as both the success and the error callback, so error text
            // is given to the same parser as a reply.
            _requestHelper.SetParams("group.getUserGroupsByIds",
                OnGroupMemberCheckDone, OnGroupMemberCheckDone,
                new[] { "group_id", _groupId, "uids", _userId });
            _requestHelper.SendRequest();
        }

        private void OnGroupMemberCheckDone(string response)
        {
            Debug.Log("OnGroupMemberCheckDone: " + response);
            var isMember = ParseIsMember(response);
            OnRequestDone(isMember);
        }

        private bool ParseIsMember(string response)
        {
            if (string.IsNullOrEmpty(response))
                return false;

            var responseToken = JToken.Parse(response);
            if (responseToken == null || !responseToken.HasValues)
                return false;

            JToken parsedResponse;
            // The reply is either a bare array or an object whose "result" field holds it.
            if (responseToken as JArray != null)
            {
                parsedResponse = responseToken;
            }
            else
            {
                var resultToken = responseToken["result"];
                // An empty result array means there is no membership record, so the answer is
                // false.
                if (resultToken == null || resultToken.ToString() == "[]")
                    return false;
                parsedResponse = JToken.Parse(resultToken.ToString());
            }

            // Only the first record's status is checked; ACTIVE, MODERATOR and ADMIN count as
            // membership, and any other status gives false.
            var isMember = parsedResponse[0]["status"].ToString();
            return isMember == "ACTIVE" || isMember == "MODERATOR" || isMember == "ADMIN";
        }

        private void OnRequestDone(bool result)
        {
            // The callback is captured before Clear sets it to null; the callback can then start
            // another check immediately.
            var onDone = _callback;
            Clear();

            if (onDone != null)
                onDone(result);
        }

        private void Clear()
        {
            _groupId = null;
            _userId = null;
            _callback = null;
            _isBusy = false;
        }

        public bool IsBusy()
        {
            return _isBusy;
        }
    }
}

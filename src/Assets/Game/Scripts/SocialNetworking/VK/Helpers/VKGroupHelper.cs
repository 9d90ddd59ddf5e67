/*
 * Checks or changes the user's membership in a VK group through the shared VKRequestHelper and
 * reports a bool to a caller-supplied callback. SetParams must run first to store the group id,
 * user id and callback. CheckIsMember or JoinGroup then sends one API call. OnRequestDone clears
 * the state before reporting, so IsBusy is false inside the callback.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.VK.Helpers
{
	public class VKGroupHelper
	{
		private VKRequestHelper _requestHelper;
		private string _groupId;
		private string _userId;
		private Action<bool> _callback;

		private bool _isBusy;


		public VKGroupHelper(VKRequestHelper requestHelper)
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
			// The same handler is passed as both the success and the error callback, so an error
			// string also goes through the JSON checks below.
			_requestHelper.SetParams("groups.isMember",
				OnGroupMemberCheckDone, OnGroupMemberCheckDone,
				"group_id", _groupId, "user_id", _userId,
				"extended", "1");

			_requestHelper.SendRequest();
		}

		private void OnGroupMemberCheckDone(string response)
		{
			Debug.Log("OnGroupMemberCheckDone: " + response);

			if (string.IsNullOrEmpty(response))
			{
				OnRequestDone(false);
				return;
			}

			JToken json = JToken.Parse(response);
			if (json == null || !json.HasValues)
			{
				OnRequestDone(false);
				return;
			}

			JToken responseJson = json["response"];
			if (responseJson == null || !json.HasValues)
			{
				OnRequestDone(false);
				return;
			}

			// The result is true only when response.member reads "1"; any other value reports
			// false.
			string result = responseJson["member"].ToString();
			OnRequestDone(result == "1");
		}

		public void JoinGroup()
		{
			_requestHelper.SetParams("groups.join", OnGroupJoinDone, OnGroupJoinDone,
				"group_id", _groupId);

			_requestHelper.SendRequest();
		}

		private void OnGroupJoinDone(string response)
		{
			Debug.Log("OnGroupJoinDone: " + response);

			if (string.IsNullOrEmpty(response))
			{
				OnRequestDone(false);
				return;
			}

			JToken json = JToken.Parse(response);
			if (json == null || !json.HasValues)
			{
				OnRequestDone(false);
				return;
			}

			// groups.join answers with a bare value: "1" reports true, and a missing "response"
			// gives null and so false.
			string result = json["response"]?.ToString();
			OnRequestDone(result == "1");
		}

		private void OnRequestDone(bool result)
		{
			var temp = _callback;
			Clear();

			temp?.Invoke(result);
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

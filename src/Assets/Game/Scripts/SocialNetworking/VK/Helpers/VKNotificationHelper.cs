/*
 * Sends a VK app notification to each friend id in turn and collects one SocialResponse per
 * friend. SetParams resets the index to 0 and creates a fresh result list. StartSending subscribes
 * to the SDK's global notification events and sends to the first id. Each success or error event
 * records a result for the current index and then advances, so only one send is outstanding at a
 * time. After the last id, or on cancel, the results are copied and passed to the callback, and
 * Clear unsubscribes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.VK.Helpers
{
	public class VKNotificationHelper
	{
		private Action<List<SocialResponse>> _callback;

		private string _message;
		private string[] _friendsIds;
		/// <summary>
		/// -1 means idle; IsBusy reads this index, so the helper counts as busy from SetParams on,
		/// before any send has happened.
		/// </summary>
		private int _friendIdIndex = -1;
		private List<SocialResponse> _result;


		public VKNotificationHelper()
		{

		}

		public void SetParams(string message, string[] friendsId, Action<List<SocialResponse>> callback)
		{
			Debug.Log("VK Notification message: " + message);

			_friendIdIndex = 0;

			_friendsIds = friendsId;
			_message = message;
			_callback = callback;

			_result = new List<SocialResponse>();
		}

		public void StartSending()
		{
			VkSdk.Events.OnError_SendNotification += OnNotificationError;
			VkSdk.Events.OnSuccess_SendNotification += OnNotificationSuccess;

			SendNotification();
		}

		private void SendNotification()
		{
			var currentFriendId = _friendsIds[_friendIdIndex];
			var type = "invite";

			// Friends found in FriendsManager.appFriendsList get type "request"; everyone else
			// gets "invite".
			if (FriendsManager.appFriendsList.Contains(FriendsManager.appFriendsList.Find(f => f.SocialId == currentFriendId)))
			{
				type = "request";
			}

			VkSdk.Api.SendAppNotification(currentFriendId, _message, type, string.Empty);
		}

		public void CancelSending()
		{
            // A cancel discards any per-friend results and reports a single Cancel entry with an
            // empty friend id.
            _result.Clear();
            _result.Add(new SocialResponse
            {
                friendId = string.Empty,
                state = SocialResponseState.Cancel
            });

            OnAllNotificationsDone();
		}

		private void TrySendNextNotification()
		{
			// Returns early when an event arrives after Clear has nulled the id array.
			if (_friendsIds == null)
			{
				return;
			}

			_friendIdIndex++;
			if (_friendIdIndex < _friendsIds.Length)
			{
				SendNotification();
			}
			else
			{
				OnAllNotificationsDone();
			}
		}

		private void OnNotificationSuccess()
		{
			SocialResponse newResponse = new SocialResponse
			{
				friendId = _friendsIds[_friendIdIndex],
				state = SocialResponseState.Success
			};

			_result.Add(newResponse);

			TrySendNextNotification();
		}

		private void OnNotificationError(string error)
		{
			SocialResponseState state = ParseErrorState(error);
			SocialResponse newResponse = new SocialResponse
			{
				friendId = _friendsIds[_friendIdIndex],
				state = state
			};

			_result.Add(newResponse);

			TrySendNextNotification();
		}

		private void OnAllNotificationsDone()
		{
			var callback = _callback;
			// The copy is needed because Clear empties and nulls _result before the callback runs.
			List<SocialResponse> resultCopy = new List<SocialResponse>(_result);
			Clear();

			callback?.Invoke(resultCopy);
		}

		/// <summary>
		/// Checks run in this order: empty text gives Fail, text containing "cancel" gives Cancel,
		/// and text containing "code: 15" gives Fail. Otherwise the text is parsed as JSON, and an
		/// ERROR.ErrorCode of -102 or -105 gives Cancel; any other code, or text that fails to
		/// parse, gives Fail. Example: {"ERROR":{"ErrorCode":-105}} gives Cancel.
		/// </summary>
		private SocialResponseState ParseErrorState(string error)
		{
			if (string.IsNullOrEmpty(error))
			{
				return SocialResponseState.Fail;
			}

			if (error.ToLower().Contains("cancel"))
			{
				return SocialResponseState.Cancel;
			}

			if (error.ToLower().Contains("code: 15"))
			{
				return SocialResponseState.Fail;
			}

			JObject json = new JObject();

			try
			{
				json = JObject.Parse(error);
			}
			catch (Exception e)
			{
				Debug.LogError("vk ParseErrorState: " + e.Message);
				return SocialResponseState.Fail;
			}

			if (json["ERROR"] == null)
			{
				Debug.LogWarning("VK: received notification error but error data is null");
				return SocialResponseState.Fail;
			}

			var code = json["ERROR"]["ErrorCode"].ToString();

			return (code == "-102" || code == "-105") ? SocialResponseState.Cancel : SocialResponseState.Fail;
		}

		private void Clear()
		{
			VkSdk.Events.OnError_SendNotification -= OnNotificationError;
			VkSdk.Events.OnSuccess_SendNotification -= OnNotificationSuccess;

			_friendIdIndex = -1;
			_friendsIds = null;
			_message = null;
			_callback = null;

			_result.Clear();
			_result = null;

		}

		public bool IsBusy()
		{
			return _friendIdIndex != -1;
		}
	}
}

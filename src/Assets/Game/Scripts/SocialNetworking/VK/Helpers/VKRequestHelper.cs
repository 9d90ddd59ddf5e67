/*
 * Wraps one generic VK API call. SetParams stores the method name, parameters and callbacks and
 * marks the helper busy; SendRequest subscribes to the SDK's global request events and sends.
 * Whichever event fires first unsubscribes both handlers and clears the state before invoking the
 * matching callback. One instance therefore handles one request at a time, and its callback can
 * set up the next.
 */
using System;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.VK.Helpers
{
	public class VKRequestHelper
	{
		private bool _isBusy;

		private string _methodName;
		private string[] _params;
		private Action<string> _successCallback;
		private Action<string> _errorCallback;


		public VKRequestHelper()
		{

		}

		/// <summary>
		/// requestParams is a flat key/value list, for example "group_id", id, "user_id", uid.
		/// </summary>
		public void SetParams(string requestMethodName, Action<string> successCallback, Action<string> errorCallback, params string[] requestParams)
		{
			_methodName = requestMethodName;
			_params = requestParams;

			_successCallback = successCallback;
			_errorCallback = errorCallback;
			_isBusy = true;
		}

		public void CancelRequest()
		{
			OnRequestError("Canceled");
		}

		public void SendRequest()
		{
			VkSdk.Events.OnError_SendRequest += OnRequestError;
			VkSdk.Events.OnSuccess_SendRequest += OnRequestSuccess;

			VkSdk.Api.SendRequest(_methodName, _params);
		}

		private void OnRequestSuccess(string response)
		{
			var temp = _successCallback;
			Clear();

			temp?.Invoke(response);
		}

		private void OnRequestError(string error)
		{
			var temp = _errorCallback;
			Clear();

			temp?.Invoke(error);
		}

		private void Clear()
		{
			VkSdk.Events.OnError_SendRequest -= OnRequestError;
			VkSdk.Events.OnSuccess_SendRequest -= OnRequestSuccess;

			_methodName = null;
			_params = null;
			_successCallback = null;
			_errorCallback = null;

			_isBusy = false;
		}

		public bool IsBusy()
		{
			return _isBusy;
		}
	}
}

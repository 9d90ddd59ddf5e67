/*
 * Fetches the logged-in user's VK profile through the shared VKRequestHelper and copies its fields
 * into UserData.instance. SetParams stores the id and completion callback and marks the helper
 * busy. SendGetMeRequest then issues "users.get". Either result handler clears the state before
 * calling the callback, so the callback runs on success, error and cancel alike.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.VK.Helpers
{
	public class VKGetMeHelper
	{
		private VKRequestHelper _requestHelper;
		private string _userId;
		private Action _callback;

		private bool _isBusy;


		public VKGetMeHelper(VKRequestHelper requestHelper)
		{
			_requestHelper = requestHelper;
		}

		public void SetParams(string userId, Action callback = null)
		{
			_userId = userId;
			_callback = callback;
			_isBusy = true;

            // На всякий случай, если get me по какой-то причине не вызван, сетим значения пользователя
            UserData.instance.socialID = userId;
		}

		public void CancelGetMeRequest()
		{
			OnGetMeError("Operation canceled!");
		}

		public void SendGetMeRequest()
		{
			Debug.Log("VK - Get me send");

			// The requested fields match the UserData assignments in OnGetMeSuccess: bdate, sex,
			// photo_50 (stored as avatar) and country.
			_requestHelper.SetParams("users.get", OnGetMeSuccess, OnGetMeError,
				"fields", "bdate,sex,photo_50,country");

			_requestHelper.SendRequest();
		}

		private void OnGetMeSuccess(string response)
		{
			Debug.Log("VK - Get me success: " + response);
			JToken json = JToken.Parse(response);
			if (json == null)
			{
				Debug.LogError("VK: Failed to GetMe - failed to parse platform response");
				return;
			}

			JToken responseJson = json["response"];
			// The profile is the first element of the "response" array.
			JToken userJToken = responseJson[0];

			UserData.instance.firstName = (string)userJToken["first_name"];
			UserData.instance.lastName = (string)userJToken["last_name"];
			UserData.instance.bdate = (string)userJToken["bdate"];
			UserData.instance.sex = (string)userJToken["sex"];
			UserData.instance.avatar = (string)userJToken["photo_50"];
			// Country arrives as an object and only its title is kept; "0" is stored when the
			// field is absent.
			if (userJToken["country"] != null)
			{
				UserData.instance.country = (string)userJToken["country"]["title"];
			}
			else
			{
				UserData.instance.country = "0";
			}

			Debug.Log("VK - Get me parsed! " + UserData.instance.firstName + " " + UserData.instance.lastName);

			// The callback is captured before Clear nulls it, so IsBusy already reads false when
			// the callback runs and it may start another request.
			var temp = _callback;
			Clear();

			temp?.Invoke();
		}

        private void OnGetMeError(string error)
		{

			Debug.LogWarning("VK: Failed to GetMe - Error: " + error);
			var temp = _callback;
			Clear();

			temp?.Invoke();
		}

		private void Clear()
		{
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

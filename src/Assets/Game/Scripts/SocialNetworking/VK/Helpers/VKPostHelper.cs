/*
 * Posts to a VK wall through the SDK's WallPost call and signals completion with a plain callback.
 * SetParams fills the fields and marks the helper busy. SendWallPost subscribes to the SDK's
 * wall-post events. Success, error and cancel all end in OnWallPostDone, which unsubscribes,
 * clears the state and then calls the callback with no result flag.
 */
using System;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.VK.Helpers
{
	public class VKPostHelper
	{
		private string _userId;
		private string _message;
		private string _image;
		private string _url;
		private Action _callback;

		private bool _isBusy;

		public VKPostHelper()
		{

		}

		/// <summary>
		/// Expects at least four entries in this order: user id, message, image, url. Note that
		/// WallPost receives the url before the image.
		/// </summary>
		public void SetParams(string[] param, Action callback)
		{
			_callback = callback;
			_userId = param[0];
			_message = param[1];
			_image = param[2];
			_url = param[3];
			_isBusy = true;
		}

		public void CancelPost()
		{
			OnWallPostError("Canceled!");
		}

		public void SendWallPost()
		{
			VkSdk.Events.OnSuccess_WallPost += OnWallPostDone;
			VkSdk.Events.OnError_WallPost += OnWallPostError;

			VkSdk.Api.WallPost(_userId, _message, _url, _image);
		}

		private void OnWallPostError(string error)
		{
			Debug.LogWarning("VK: Failed to wallpost - " + error);
			OnWallPostDone();
		}

		private void OnWallPostDone()
		{
			var temp = _callback;
			Clear();

			temp?.Invoke();
		}

		private void Clear()
		{
			VkSdk.Events.OnSuccess_WallPost -= OnWallPostDone;
			VkSdk.Events.OnError_WallPost -= OnWallPostError;

            _userId = null;
            _message = null;
            _image = null;
            _url = null;
            _callback = null;
            _isBusy = false;
        }

		public bool IsBusy()
		{
			return _isBusy;
		}
	}
}

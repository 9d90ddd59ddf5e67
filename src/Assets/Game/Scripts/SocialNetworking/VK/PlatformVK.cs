/*
 * Implements PlatformBase for VK: it initialises the SDK, logs the user in, and routes friends,
 * notifications, group checks, wall posts and the profile fetch to dedicated helper objects. Each
 * public operation does nothing until Init has run, and does nothing while its helper is busy.
 * Otherwise it configures the helper and, if the SDK reports a session, starts it directly.
 * Without a session it passes the helper's start and cancel methods to LogIn as the success and
 * failure callbacks. VKGroupHelper and VKGetMeHelper share one VKRequestHelper, so their entry
 * points also check that helper. ChangeProfile persists the platform name and user id through
 * SettingsManager.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.SocialNetworking.VK.Helpers;
using Newtonsoft.Json.Linq;

namespace Assets.Game.Scripts.SocialNetworking.VK
{
    public class PlatformVK : PlatformBase
	{
		public const string name = "vk";

		private const int APP_ID = 0;
		private const string API_VERSION = "5.74";

		private static PlatformVK _instance;

        private Action _initCallback;
        private Action _loginSuccessCallback;
        private Action _loginFailCallback;

        private bool _isInitDone;

        private string _userId;

        /// <summary>
        /// Permission scopes requested on every SDK login.
        /// </summary>
        private readonly List<string> _vkScopes = new List<string>()
		{
			"friends",
			"photos",
			"offline",
			"nohttps",
			"wall",
			"notify",
			"notifications",
			"groups"
		};

        private VKRequestHelper _requests;
        private VKNotificationHelper _notification;
        private VKFriendsHelper _friends;
		private VKGroupHelper _group;
		private VKPostHelper _post;
		private VKGetMeHelper _getMe;

        /// <summary>
        /// The constructor assigns _instance, so the first access creates and registers the
        /// instance; each later constructor call replaces it.
        /// </summary>
        public static PlatformVK Instance
        {
            get { return _instance ?? new PlatformVK(); }
        }

        public PlatformVK()
        {
			_instance = this;
            _isInitDone = false;
            _requests = new VKRequestHelper();
            _notification = new VKNotificationHelper();
            _friends = new VKFriendsHelper(this);
            _group = new VKGroupHelper(_requests);
			_post = new VKPostHelper();
			_getMe = new VKGetMeHelper(_requests);
		}

        /// <summary>
        /// Init does not wait for SDK events: OnInitSuccess runs right after Initialize returns,
        /// marks the platform ready and calls the callback once.
        /// </summary>
        public override void Init(Action callback)
		{
            VkSdk.ListenerFactory.Create();
			_initCallback = callback;

			VkSdk.Api.Initialize(APP_ID, API_VERSION);

            OnInitSuccess();
		}

        private void OnInitSuccess()
        {
            // Removing a handler that was never added has no effect on a C# event, so these lines
            // are harmless here.
            VkSdk.Events.OnSuccess_Init -= OnInitSuccess;
            VkSdk.Events.OnError_Init -= OnInitError;


            _isInitDone = true;
            _initCallback?.Invoke();

            _initCallback = null;
        }

        private void OnInitError()
        {
            VkSdk.Events.OnSuccess_Init -= OnInitSuccess;
            VkSdk.Events.OnError_Init -= OnInitError;

            UnityEngine.Debug.LogError("Failed to init VK!");

            _initCallback?.Invoke();
            _initCallback = null;
        }

		protected override void LogIn(Action successCallback = null, Action failCallback = null)
		{
			// Without init the method returns at once and the given callbacks are not called.
			if (!_isInitDone)
			{
				UnityEngine.Debug.LogError("VK: Cannot operate, platform not initialized!");
				return;
			}

            // While a login is pending, later callers join it and are reported with its outcome.
            bool isLoginPending = _loginSuccessCallback != null || _loginFailCallback != null;
            _loginSuccessCallback += successCallback;
			_loginFailCallback += failCallback;
			if (isLoginPending)
			{
				return;
			}

			DebugLogger.StepTracking("Authorization", "LogIn VK");

			var isNotNull = (successCallback == null) ? "null" : "exists";
			UnityEngine.Debug.Log("LogIn VK , success callback " + isNotNull);

            VkSdk.Events.OnSuccess_Login += OnLoginDone;
			VkSdk.Events.OnError_Login += OnLoginError;

			// Any existing session is ended first, so every login started here is a fresh SDK login.
			if (VkSdk.Api.IsLoggedIn())
			{
				VkSdk.Api.Logout();
			}

			VkSdk.Api.Login(_vkScopes);
		}

		private void OnLoginDone(string userId)
        {
			DebugLogger.StepTracking("Authorization", "LogIn VK Success");
			UnityEngine.Debug.Log("LogIn VK Success, userId " + userId);

			VkSdk.Events.OnSuccess_Login -= OnLoginDone;
			VkSdk.Events.OnError_Login -= OnLoginError;

			_userId = userId; // Тут есть баг в вк сдк, не передаёт id при логине

			// ChangeProfile persists the platform name and the GetUserId() result; with an empty
			// userId it rewrites the already stored id.
			ChangeProfile();

            // Both callback fields are detached before invoking, so a callback can start a new
            // login without being joined to the finished one.
            var successCallback = _loginSuccessCallback;
			_loginSuccessCallback = null;
			_loginFailCallback = null;
			successCallback?.Invoke();
		}

		private void OnLoginError()
        {
			DebugLogger.StepTracking("Authorization", "LogIn VK Failed");
			UnityEngine.Debug.Log("LogIn VK Failed");

			VkSdk.Events.OnSuccess_Login -= OnLoginDone;
			VkSdk.Events.OnError_Login -= OnLoginError;

			var failCallback = _loginFailCallback;
			_loginSuccessCallback = null;
			_loginFailCallback = null;
			failCallback?.Invoke();
		}

        public override void LogOut()
        {
            if (!_isInitDone)
            {
                UnityEngine.Debug.LogError("VK: Cannot operate, platform not initialized!");
                return;
            }

            DebugLogger.StepTracking("Authorization", "LogOut VK");

            base.LogOut();

            VkSdk.Api.Logout();
        }

		/// <summary>
		/// When not logged in, login success starts the fetch and login failure calls
		/// CancelGetFriends.
		/// </summary>
		public override void GetFriends(Action<List<JToken>> callback)
		{
			if (!_isInitDone)
			{
				UnityEngine.Debug.LogError("VK: Cannot operate, platform not initialized!");
				return;
			}

			if (_friends.IsBusy())
			{
				UnityEngine.Debug.LogError("VK: Cannot get friends, get friends already in progress");
				return;
			}

			UnityEngine.Debug.Log("VK GetFriends with callback");
			_friends.SetCallback(callback);

			if (VkSdk.Api.IsLoggedIn())
			{
				_friends.GetAppFriends();
			}
			else
			{
				LogIn(_friends.GetAppFriends, _friends.CancelGetFriends);
			}
		}

        /// <summary>
        /// Same flow as the overload above, but with no result callback.
        /// </summary>
        public override void GetFriends()
        {
            if (!_isInitDone)
            {
                UnityEngine.Debug.LogError("VK: Cannot operate, platform not initialized!");
                return;
            }

			if (_friends.IsBusy())
			{
				UnityEngine.Debug.LogError("VK: Cannot get friends, get friends already in progress");
				return;
			}

            UnityEngine.Debug.Log("VK GetFriends no callback");
			_friends.SetCallback(null);

			if (VkSdk.Api.IsLoggedIn())
			{
				_friends.GetAppFriends();
			}
			else
			{
				LogIn(_friends.GetAppFriends, _friends.CancelGetFriends);
			}
		}

		public override void GetFriendsInvite(Action<List<JToken>> callback)
		{
			if (!_isInitDone)
			{
				UnityEngine.Debug.LogError("VK: Cannot operate, platform not initialized!");
				return;
			}

			if (_friends.IsBusy())
			{
				UnityEngine.Debug.LogError("VK: Cannot get friends, get friends already in progress");
				return;
			}

			UnityEngine.Debug.Log("VK GetFriends invite");
			_friends.SetCallback(callback);

			if (VkSdk.Api.IsLoggedIn())
			{
				_friends.GetInviteFriends();
			}
			else
			{
				LogIn(_friends.GetInviteFriends, _friends.CancelGetFriends);
			}
		}

		#region Concrete

		public override FriendData GetFriendData(JToken data)
		{
			FriendData newFriend = new FriendData(data);
			return newFriend;
		}

		public override void Notification(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
		{
			if (!_isInitDone)
			{
				UnityEngine.Debug.LogError("VK: Cannot operate, platform not initialized!");
				return;
			}

            if (_notification.IsBusy())
            {
                UnityEngine.Debug.LogError("VK: Cannot notify, notification sequence already in progress!");
                return;
            }

            _notification.SetParams(message, friendsId, callback);

            if (VkSdk.Api.IsLoggedIn())
            {
                _notification.StartSending();
            }
            else
            {
                LogIn(_notification.StartSending, _notification.CancelSending);
            }
		}

		/// <summary>
		/// Invites use the same notification path; the helper picks "invite" or "request" for each
		/// friend.
		/// </summary>
		public override void Invite(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
		{
			Notification(message, friendsId, notificationLabel, callback);
		}

		public override void IsMemberGroup(string groupId, string userId, Action<bool> callback)
		{
			if (!_isInitDone)
			{
				UnityEngine.Debug.LogError("VK: Cannot operate, platform not initialized!");
				return;
			}

			// Both checks matter because the group helper sends its call through the
			// VKRequestHelper that GetMe also uses.
			if (_requests.IsBusy() || _group.IsBusy())
			{
				UnityEngine.Debug.LogError("VK: Cannot send group request, some request already in progress!");
				return;
			}

            _group.SetParams(groupId, userId, callback);

            if (VkSdk.Api.IsLoggedIn())
            {
                _group.CheckIsMember();
            }
            else
            {
                LogIn(_group.CheckIsMember, _group.CancelGroupRequest);
            }
		}

		public override void JoinGroup(string groupId, Action<bool> callback)
		{
			if (!_isInitDone)
			{
				UnityEngine.Debug.LogError("VK: Cannot operate, platform not initialized!");
				return;
			}

			if (_requests.IsBusy() || _group.IsBusy())
			{
				UnityEngine.Debug.LogError("VK: Cannot send group request, some request already in progress!");
				return;
			}

			// Joining needs no user id, so null is stored.
			_group.SetParams(groupId, null, callback);

			if (VkSdk.Api.IsLoggedIn())
			{
				_group.JoinGroup();
			}
			else
			{
				LogIn(_group.JoinGroup, _group.CancelGroupRequest);
			}
		}

		public override void WallPost(string[] param, Action callback)
        {
            if (!_isInitDone)
            {
                UnityEngine.Debug.LogError("VK: Cannot operate, platform not initialized!");
                return;
            }

            if (_post.IsBusy())
            {
                UnityEngine.Debug.LogError("VK: Cannot wall post, post sequence already in progress!");
                return;
            }

			_post.SetParams(param, callback);

			if (VkSdk.Api.IsLoggedIn())
			{
				_post.SendWallPost();
			}
			else
			{
				LogIn(_post.SendWallPost, _post.CancelPost);
			}
		}

		public override void GetMe()
		{
			if (!_isInitDone)
			{
				UnityEngine.Debug.LogError("VK: Cannot operate, platform not initialized!");
				return;
			}

			if (_requests.IsBusy() || _getMe.IsBusy())
			{
				UnityEngine.Debug.LogError("VK: Cannot send GetMe request, some request already in progress!");
				return;
			}

			UnityEngine.Debug.Log("VK: Trying to GetMe, isLoggedIn: " + VkSdk.Api.IsLoggedIn());

			// TryGetFriends is the completion callback, so it runs after the profile fetch whether
			// it succeeded, failed or was cancelled.
			_getMe.SetParams(GetUserId(), TryGetFriends);

            // Если меняется соц-профиль или ID (в разных случаях
		    if (SettingsManager.GetId() != UserData.instance.socialID)
		    {
		        // SetParams has just written GetUserId() into UserData.socialID, and GetUserId
		        // falls back to the stored id. A mismatch therefore arises when _userId holds a
		        // login id that is not yet stored. Example: _userId "123" with stored "456" makes
		        // socialID "123", and ChangeProfile then stores "123".
		        ChangeProfile();
		    }

			if (VkSdk.Api.IsLoggedIn())
            {
                _getMe.SendGetMeRequest();
            }
            else
            {
                LogIn(_getMe.SendGetMeRequest, _getMe.CancelGetMeRequest);
            }
        }

		/// <summary>
		/// Records "vk" and the current user id as the active social profile.
		/// </summary>
		public override void ChangeProfile()
		{
			SettingsManager.SetPlatform(GetName());
			SettingsManager.SetId(GetUserId());
		}

        #endregion

        public override string GetName()
        {
            return name;
        }

		/// <summary>
		/// The id from the last login takes priority; before any login, or if the SDK passed an
		/// empty id, the persisted id is used.
		/// </summary>
		public string GetUserId()
		{
			return !string.IsNullOrEmpty(_userId) ? _userId : SettingsManager.GetId();
        }
    }
}

/*
 * Connects the game to the OK social network through OkSdk. It initializes the SDK, logs the user
 * in and hands each social request to a helper object that performs it. Init subscribes to the
 * SDK's init events and calls Api.Initialize, and most other operations refuse to run until the
 * init success handler has set _isInitDone. Each request method checks that its helper is idle,
 * stores the parameters in the helper, and then either runs the helper at once when the SDK
 * reports a logged-in user or starts LogIn with the helper's run and cancel methods as the success
 * and fail callbacks. A successful login records the user id and writes it, with the platform
 * name, into SettingsManager before any waiting callback runs.
 */
using Assets.Game.Scripts.SocialNetworking.OK.Helpers;
using Newtonsoft.Json.Linq;
using OkSdk;
using OkSdk.Authorization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.OK
{
    /// <summary>
    /// Реализация функций платформы OK
    /// </summary>
    public class PlatformOK : PlatformBase
    {
        #region fields

        #region consts

        /// <summary>
        /// Platform key that ChangeProfile writes into SettingsManager; PlatformCurrent maps the
        /// stored value "ok" back to this class.
        /// </summary>
        public const string name = "ok";
        private const string APP_ID = "OK_APP_ID";
        private const string PUBLIC_KEY = "OK_PUBLIC_KEY";
        #endregion

        /// <summary>
        /// The constructor sets this, so the Instance getter constructs a new object only while
        /// none exists yet.
        /// </summary>
        private static PlatformOK _instance;

        /// <summary>
        /// Holds the caller of the latest Init. The success or error handler invokes it once and
        /// then clears it.
        /// </summary>
        private Action _initCallback;

        /// <summary>
        /// Multicast delegates that gather every caller who asks to log in while a login is
        /// pending. Both are cleared when that login ends either way.
        /// </summary>
        private Action _loginSuccessCallback;
        private Action _loginFailCallback;
        /// <summary>
        /// Permissions requested from OK on every Api.Login call.
        /// </summary>
        private readonly List<string> _okScopes = new List<string> { "VALUABLE_ACCESS", "APP_INVITE", "LONG_ACCESS_TOKEN" };

        /// <summary>
        /// Guards the one-time listener creation and error-handler subscription in Init.
        /// </summary>
        private bool _isFirstInit = true;

        /// <summary>
        /// Set only by the init success handler. While it is false, most operations log an error
        /// and return without invoking their callbacks.
        /// </summary>
        private bool _isInitDone;
        /// <summary>
        /// Id reported by the last successful login. It stays empty until then, and GetUserId falls
        /// back to the id saved in SettingsManager.
        /// </summary>
        private string _userId;

        //Модули для запросов
        private OKRequestHelper _requests;
        /// <summary>
        /// Each helper owns one kind of request and its own busy state. The friends, group and
        /// GetMe helpers also share _requests, whose busy state blocks those calls too.
        /// </summary>
        private OKFriendsHelper _friends;
        private OKNotificationHelper _notification;
        private OKGroupHelper _group;
        private OKPostHelper _post;
        private OKGetMeHelper _getMe;

        #endregion

        #region construction

        public PlatformOK()
        {
            // Registers this object as the singleton before the helpers are built, so the friends
            // helper receives the same instance that Instance returns.
            _instance = this;

            _isInitDone = false;

            _requests = new OKRequestHelper();
            _friends = new OKFriendsHelper(this, _requests);
            _notification = new OKNotificationHelper();
            _group = new OKGroupHelper(_requests);
            _post = new OKPostHelper();
            _getMe = new OKGetMeHelper(_requests);
        }

        #endregion

        #region Interfaces

        /// <summary>
        /// Возвращает экземпляр класса конкретной платформы
        /// </summary>
        public static PlatformOK Instance
        {
            get
            {
                // No assignment is needed here because the constructor stores itself in _instance.
                return _instance ?? (new PlatformOK());
            }
        }

        /// <summary>
        /// Инициализация платформы
        /// </summary>
        /// <param name="callback">Обратынй вызов для регистрации окончания операции или же для отлова ошибки</param>
        public override void Init(Action callback)
        {
            Debug.Log("init ok");
            // Overwrites any callback from an earlier Init that has not completed, so only the
            // latest caller is notified.
            _initCallback = callback;

            if (_isFirstInit)
            {
                // Listener creation and the error subscription happen once. The error handler then
                // stays attached and retries init after each failure.
                ListenerFactory.Create();
                Events.OnError_Init += OnInitErrorCallback;
                _isFirstInit = false;
            }

            // Subscribed on each call and removed by the handler itself after the first success
            // event.
            Events.OnSuccess_Init += OnInitSuccessCallback;

            // The outcome arrives only through the events above; this call does not wait for it.
            Api.Initialize(APP_ID, PUBLIC_KEY, "okauth://ok" + APP_ID, OkAuthType.ANY);
        }

        public void ForceLogOut()
        {
            // Does nothing before init. Unlike LogOut, it skips the base-class reset and calls
            // Logout only when the SDK reports a session.
            if (!_isInitDone) return;

            if (Api.IsLoggedIn())
            {
                Api.Logout();
            }
        }

        #region Init callbacks начало

        /// <summary>
        /// Колбэк  инит
        /// </summary>
        private void OnInitSuccessCallback()
        {
            Debug.Log("Success init OK!");

            // Unsubscribed before anything else, so a later Init can attach it again.
            Events.OnSuccess_Init -= OnInitSuccessCallback;

            Api.IsLoggedIn();

            _isInitDone = true;

            // The pending Init callback is invoked and then cleared, so a second success event
            // notifies nobody.
            if (_initCallback != null)
                _initCallback();

            _initCallback = null;
        }

        private void OnInitErrorCallback()
        {
            if (_isInitDone)
                Debug.LogError("Failed to init OK!, init was be success");
            else
                Debug.LogError("Failed to init OK!, without success init");

            // The Init callback is invoked on failure as well, after the flag has been reset to
            // false.
            _isInitDone = false;

            if (_initCallback != null)
                _initCallback();

            _initCallback = null;

            // Retries initialization with the same arguments Init uses. If the success handler is
            // still subscribed, it completes the retry.
            Api.Initialize(APP_ID, PUBLIC_KEY, "okauth://ok" + APP_ID, OkAuthType.ANY);
        }

        private void OnInitSuccess()
        {
            Events.OnSuccess_Init -= OnInitSuccess;
            Events.OnError_Init -= OnInitError;

            Api.IsLoggedIn();

            _isInitDone = true;

            if (_initCallback != null)
                _initCallback();

            _initCallback = null;
        }

        private void OnInitError()
        {
            Events.OnSuccess_Init -= OnInitSuccess;
            Events.OnError_Init -= OnInitError;

            Debug.LogError("Failed to init OK!");

            if (_initCallback != null)
                _initCallback();

            _initCallback = null;
        }
        #endregion

        /// <summary>
        /// Polls for up to three seconds for a session the SDK may restore on its own, before
        /// asking the user to log in. Each of the three passes waits one second only while no
        /// session exists. For example, if the SDK reports a login after the first wait, the
        /// remaining passes finish at once and successCallback runs without Api.Login.
        /// </summary>
        private IEnumerator PreLogin(Action successCallback = null, Action failCallback = null)
        {
            for (var i = 1; i < 4; i++)
            {
                if (!Api.IsLoggedIn())
                {
                    Debug.Log("ok login " + i + " = false");
                    yield return new WaitForSeconds(1);
                }
            }

            // Still logged out after the polling, so a real login starts and the callbacks are
            // handed on to it.
            if (!Api.IsLoggedIn())
            {
                StartLogin(successCallback, failCallback);
            }
            else
            {
                if (successCallback != null)
                    successCallback();
            }
        }

        /// <summary>
        /// Вход в соцсеть
        /// </summary>
        /// <param name="successCallback">Колбек, вызываемый при успешном вхоже в соцсеть</param>
        /// <param name="failCallback">Колбек, вызываемый при неудачном входе в соцсеть</param>
        protected override void LogIn(Action successCallback = null, Action failCallback = null)
        {
            // Before init, neither callback runs, so a caller waiting on them is never notified.
            if (!_isInitDone)
            {
                Debug.LogError("OK: Cannot operate, platform not initialized!");
                return;
            }

            // Main.instance hosts the coroutine because this class is not a MonoBehaviour and
            // cannot start one itself.
            Main.instance.StartCoroutine(PreLogin(successCallback, failCallback));
        }

        /// <summary>
        /// While a login is pending, a second StartLogin joins it and is reported with its outcome.
        /// </summary>
        private void StartLogin(Action successCallback = null, Action failCallback = null)
        {
            // Combining with += keeps every caller, and a null argument adds nothing. For example,
            // a first call stores A; a second call during that login sees A, adds B and returns,
            // and the login result then reaches both A and B.
            bool isLoginPending = _loginSuccessCallback != null || _loginFailCallback != null;
            _loginSuccessCallback += successCallback;
            _loginFailCallback += failCallback;
            if (isLoginPending)
                return;

            DebugLogger.StepTracking("Authorization", "LogIn VK");

            var status = (successCallback == null) ? "null" : "exists";
            Debug.Log("LogIn OK, success callback " + status);

            // Handlers are attached only for the first request of a login, and whichever handler
            // fires removes both.
            Events.OnSuccess_Login += OnLoginDone;
            Events.OnError_Login += OnLoginError;

            Api.Login(_okScopes);
        }

        private void OnLoginDone(string userId)
        {
            DebugLogger.StepTracking("Authorization", "LogIn OK Success");

            Debug.Log("LogIn OK Success, userId " + userId);

            Events.OnSuccess_Login -= OnLoginDone;
            Events.OnError_Login -= OnLoginError;

            // Stored before ChangeProfile so that GetUserId returns the new id, which
            // ChangeProfile writes into SettingsManager. PlatformBase.OnLoginSuccess later
            // compares it with the saved old id.
            _userId = userId;
            ChangeProfile();

            // Both fields are cleared before the callback runs, so a callback that starts another
            // login is treated as a new request rather than joining this finished one.
            var successCallback = _loginSuccessCallback;
            _loginSuccessCallback = null;
            _loginFailCallback = null;

            if (successCallback != null)
                successCallback();
        }

        private void OnLoginError()
        {
            DebugLogger.StepTracking("Authorization", "LogIn OK Failed");

            Debug.Log("LogIn OK Failed");

            Events.OnSuccess_Login -= OnLoginDone;
            Events.OnError_Login -= OnLoginError;

            // Follows the same snapshot-and-clear order as the success path, but only the fail
            // callbacks run.
            var failCallback = _loginFailCallback;
            _loginSuccessCallback = null;
            _loginFailCallback = null;

            if (failCallback != null)
                failCallback();
        }

        /// <summary>
        /// Выйти из соцсети(сбросить куки)
        /// </summary>
        public override void LogOut()
        {
            if (!_isInitDone)
            {
                Debug.LogError("OK: Cannot operate, platform not initialized!");
                return;
            }

            DebugLogger.StepTracking("Authorization", "LogOut OK");
            // The base LogOut marks the data as not synchronized before the SDK session is ended.
            base.LogOut();
            Api.Logout();
        }

        /// <summary>
        /// Получить список друзей
        /// </summary>
        /// <param name="callback">Колбек вызываемый при успешной загрузке списка друзей</param>
        public override void GetFriends(Action<List<JToken>> callback)
        {
            if (!_isInitDone)
            {
                Debug.LogError("OK: Cannot operate, platform not initialized!");
                return;
            }

            // Refuses while either the shared request helper or the friends helper is busy;
            // GetFriendsInvite checks only the friends helper.
            if (_requests.IsBusy() || _friends.IsBusy())
            {
                Debug.LogError("OK: Cannot get friends, get friends already in progress");
                return;
            }

            Debug.Log("OK GetFriends with callback");

            // The callback is stored before login may start, so the helper's GetAppFriends or
            // CancelGetFriends reaches it whichever way the login ends.
            _friends.SetCallback(callback);
            if (Api.IsLoggedIn())
                _friends.GetAppFriends();
            else
                LogIn(_friends.GetAppFriends, _friends.CancelGetFriends);

        }

        /// <summary>
        /// Получить список друзей
        /// </summary>
        public override void GetFriends()
        {
            if (!_isInitDone)
            {
                Debug.LogError("OK: Cannot operate, platform not initialized!");
                return;
            }

            if (_requests.IsBusy() || _friends.IsBusy())
            {
                Debug.LogError("OK: Cannot get friends, get friends already in progress");
                return;
            }

            Debug.Log("OK GetFriends no callback");
            // This overload has no callback; PlatformBase.TryGetFriends uses it during sign-in.
            _friends.SetCallback(null);
            if (Api.IsLoggedIn())
                _friends.GetAppFriends();
            else
                LogIn(_friends.GetAppFriends, _friends.CancelGetFriends);
        }

        public override void GetFriendsInvite(Action<List<JToken>> callback)
        {
            if (!_isInitDone)
            {
                Debug.LogError("OK: Cannot operate, platform not initialized!");
                return;
            }
            // Only the friends helper is checked here, so an invite-list request can start while
            // _requests is busy.
            if (_friends.IsBusy())
            {
                Debug.LogError("OK: Cannot get friends, get friends already in progress");
                return;
            }

            Debug.Log("OK GetFriends invite");
            _friends.SetCallback(callback);

            if (Api.IsLoggedIn())
                _friends.GetInviteFriends();
            else
                LogIn(_friends.GetInviteFriends, _friends.CancelGetFriends);
        }

        /// <summary>
        /// Вытащить данные по другу
        /// </summary>
        /// <param name="data">Данные по другу, полученные в методе GetFriends()</param>
        /// <returns>Данные по другу</returns>
        public override FriendData GetFriendData(JToken data)
        {
            FriendData d = new FriendData(data);
            return d;
        }

        /// <summary>
        /// Отправка уведомления выбранным друзьям
        /// </summary>
        /// <param name="message">Текст уведомления</param>
        /// <param name="friendsId">Список ID друзей</param>
        /// <param name="notificationLabel">Тег ответа не уведомление (не используется)</param>
        /// <param name="callback">Колбек вызываемый при ответе от сервера</param>
        public override void Notification(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
        {
            if (!_isInitDone)
            {
                Debug.LogError("OK: Cannot operate, platform not initialized!");
                return;
            }
            if (_notification.IsBusy())
            {
                Debug.LogError("OK: Cannot notify, notification sequence already in progress!");
                return;
            }

            // Notification and Invite share one helper and its busy check, so only one of them can
            // run at a time. notificationLabel is not passed on.
            _notification.SetParams(message, friendsId, callback);
            if (Api.IsLoggedIn())
                _notification.SendNotifications();
            else
                LogIn(_notification.SendNotifications, _notification.CancelSending);
        }

        /// <summary>
        /// Отправка приглашения выбранным друзьям
        /// </summary>
        /// <param name="message">Текст приглашения</param>
        /// <param name="friendsId">Список ID друзей</param>
        /// <param name="notificationLabel">Тег ответа не уведомление (не используется)</param>
        /// <param name="callback">Колбек вызываемый при ответе от сервера</param>
        public override void Invite(string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
        {
            if (!_isInitDone)
            {
                Debug.LogError("OK: Cannot operate, platform not initialized!");
                return;
            }
            if (_notification.IsBusy())
            {
                Debug.LogError("OK: Cannot notify, notification sequence already in progress!");
                return;
            }

            _notification.SetParams(message, friendsId, callback);
            if (Api.IsLoggedIn())
                _notification.SendInvitations();
            else
                LogIn(_notification.SendInvitations, _notification.CancelSending);
        }

        /// <summary>
        /// Проверяет, является ли друг участником группы
        /// </summary>
        /// <param name="groupId">ID группы</param>
        /// <param name="userId">ID друга</param>
        /// <param name="callback">Колбек вызываемый при ответе от сервера</param>
        public override void IsMemberGroup(string groupId, string userId, Action<bool> callback)
        {
            if (!_isInitDone)
            {
                Debug.LogError("OK: Cannot operate, platform not initialized!");
                return;
            }
            if (_requests.IsBusy() || _group.IsBusy())
            {
                Debug.LogError("OK: Cannot send group request, some request already in progress!");
                return;
            }

            _group.SetParams(groupId, userId, callback);
            if (Api.IsLoggedIn())
                _group.CheckIsMember();
            else
                LogIn(_group.CheckIsMember, _group.CancelGroupRequest);
        }

        /// <summary>
        /// Вступление в группу (через API не поддерживается, открывается страница группы)
        /// </summary>
        /// <param name="groupId">ID группы</param>
        /// <param name="callback">Колбек вызываемый при ответе от сервера</param>
        public override void JoinGroup(string groupId, Action<bool> callback)
        {
            // Needs neither init nor login. It opens the group page through Application.OpenURL
            // and passes false to the callback when one is given.
            string groupURL = "https://ok.ru/group/" + groupId;
            Debug.LogWarning("OK: Join group through API is not supported! Redirecting to URL: " + groupURL);
            Application.OpenURL(groupURL);
            if (callback != null)
                callback(false);
        }

        /// <summary>
        /// Дать лайк посту из ленты или публикация поста
        /// </summary>
        /// <param name="param">Параметры поста</param>
        /// <param name="callback">Колбек вызываемый при ответе от сервера</param>
        public override void WallPost(string[] param, Action callback)
        {
            if (!_isInitDone)
            {
                Debug.LogError("OK: Cannot operate, platform not initialized!");
                return;
            }
            if (_post.IsBusy())
            {
                Debug.LogError("OK: Cannot wall post, post sequence already in progress!");
                return;
            }

            // Follows the same check, store and run-or-login pattern as the other requests, but
            // the post helper takes no _requests.
            _post.SetParams(param, callback);
            if (Api.IsLoggedIn())
                _post.SendWallPost();
            else
                LogIn(_post.SendWallPost, _post.CancelPost);
        }

        /// <summary>
        /// Получить данные о игроке
        /// </summary>
        public override void GetMe()
        {
            if (!_isInitDone)
            {
                Debug.LogError("OK: Cannot operate, platform not initialized!");
                return;
            }
            if (_requests.IsBusy() || _getMe.IsBusy())
            {
                Debug.LogError("OK: Cannot send GetMe request, some request already in progress!");
                return;
            }
            Debug.Log("OK: Trying to GetMe, isLoggedIn: " + Api.IsLoggedIn());
            // TryGetFriends is handed to the GetMe helper together with the current id. This is
            // where GetMe links to the friends step of the sign-in chain in PlatformBase.
            _getMe.SetParams(GetUserId(), TryGetFriends);

            // Rewrites the stored platform and id when the saved id no longer matches the social
            // id held in UserData.
            if (SettingsManager.GetId() != UserData.instance.socialID)
                ChangeProfile();

            if (Api.IsLoggedIn())
                _getMe.SendGetMeRequest();
            else
                LogIn(_getMe.SendGetMeRequest, _getMe.CancelGetMeRequest);
        }

        public override void ChangeProfile()
        {
            SettingsManager.SetPlatform(GetName());
            SettingsManager.SetId(GetUserId());
        }

        /// <summary>
        /// Выводит имя платформы, к которой относится этот класс
        /// </summary>
        /// <returns>Имя платформы</returns>
        public override string GetName()
        {
            return name;
        }

        /// <summary>
        /// Вернет id текущего пользователя (если его нет - id из SettingsManager)
        /// </summary>
        /// <returns>ID игрока</returns>
        public string GetUserId()
        {
            // For example, before any login in this run _userId is null, so the id saved in
            // SettingsManager from earlier is returned.
            return (string.IsNullOrEmpty(_userId)) ? SettingsManager.GetId() : _userId;
        }
        #endregion
    }
}

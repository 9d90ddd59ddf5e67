/*
 * Connects the game's social layer to the VK SDK through one lazily created shared instance. Each
 * public operation initializes the SDK if needed and logs in first when no session exists. It then
 * subscribes a private handler to the matching VKSDK event and starts the request. Every handler
 * unsubscribes itself before acting, so it serves a single result. Most operations keep the
 * caller's callback and arguments in fields between the call and its event, so a second call of
 * the same kind replaces the first one's callback. Login and profile results update the stored
 * platform and id in SettingsManager and the fields of UserData.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class PlatformVK:PlatformBase
{
	private static PlatformVK _instance;

	/// <summary>
	/// Multicast delegates that gather every caller's callbacks while one login is pending;
	/// OnVKLogin empties them before invoking.
	/// </summary>
	private Action loginSuccessCallback;
	private Action loginFailCallback;
	private Action<List<JToken>> getFriendsCallback;
	private Action<List<JToken>> inviteFriends;

	/// <summary>
	/// Arguments of the notification being sent, kept so OnVkLoginNotification can send it after a
	/// login round trip.
	/// </summary>
	private string[] notificationParams;
	private Action<List<SocialResponse>> notificationCallback;

	/// <summary>
	/// Wall post arguments and callback, held across a login round trip; the callback is cleared
	/// once it has run.
	/// </summary>
	private string[] wallpostParams;
	private Action wallPostCallback;

	/// <summary>
	/// Group query callbacks, replaced by each new call and still set after their response arrives.
	/// </summary>
	private Action<bool> _groupIsMemberCallback;
	private Action<bool> _joinGroupCallback;


	public PlatformVK ()
	{
	}


	public static PlatformVK instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PlatformVK();
			}
			return _instance;
		}
	}

	public static string name = "vk";

	private string appId = "YOUR_VK_APP_ID";
	/// <summary>
	/// Notification batch state: _id indexes _friendsId, each response moves it on by one, and
	/// _socialResponse collects one result per send until the batch callback receives the list.
	/// </summary>
	private string _notificationMessage;
	private string _notificationLabel;
	private string[] _friendsId;
	private int _id;
	private List<SocialResponse> _socialResponse = new List<SocialResponse> ();

    #region implemented abstract members of PlatformBase

    /// <summary>
    /// The callback runs synchronously right after initialization, without waiting for any login.
    /// </summary>
    public override void Init (Action callback)
	{
		if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}
		Debug.Log ("START LOAD: finish Social VK init");
		if (callback != null) {
			callback ();
		}
	}


	protected override void LogIn (Action successCallback = null, Action failCallback = null)
	{
		Debug.Log ("VKSDK LogIn");
        DebugLogger.StepTracking("Authorization", "PlatformVK LogIn");
		// While a login is pending, later callers join it and are reported with its outcome.
		bool isLoginPending = loginSuccessCallback != null || loginFailCallback != null;
        loginSuccessCallback += successCallback;
		loginFailCallback += failCallback;
		if (isLoginPending) {
			return;
		}

		// The handler removes itself in OnVKLogin, so each login started here subscribes once for
		// one login result.
		VKSDK.onLoginDone += OnVKLogin;

		// An existing session is logged out so that Login starts a fresh authorization; an
		// uninitialized SDK is initialized instead.
		if (VKSDK.isInit) {
			if (VKSDK.IsLogged ()) {
				VKSDK.Logout ();
			}
		} else {
			VKSDK.Initialize (appId);
		}

		VKSDK.Login (true);
	}


	private void OnVKLogin (VKSDK.ResponseStatus status)
	{
		VKSDK.onLoginDone -= OnVKLogin;
		Debug.Log ("OnVKLogin: " + status);
		DebugLogger.StepTracking("Authorization", "OnVKLogin status " + string.Format("{0}", status));
		// Callbacks are taken and cleared before any of them runs, so a callback that calls LogIn
		// again starts a new login instead of joining the finished one.
		Action successCallback = loginSuccessCallback;
		Action failCallback = loginFailCallback;
		loginSuccessCallback = null;
		loginFailCallback = null;
		// Only READY counts as success, and ChangeProfile stores the platform name and user id
		// before any success callback runs.
		if (status == VKSDK.ResponseStatus.READY) {
			this.ChangeProfile ();

			if (successCallback != null) {
				successCallback ();
			}
		} else {
			if (failCallback != null) {
				failCallback ();
			}
		}
	}


	public override void LogOut ()
	{
        base.LogOut();

        if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}

		VKSDK.Logout ();
	}


	public override string GetName ()
	{
		return name;
	}


	public string GetUserId ()
	{
		// Prefers the id reported by the SDK and falls back to the stored id when the SDK id is
		// null or empty.
		return string.IsNullOrEmpty (VKSDK.id) ? SettingsManager.GetId () : VKSDK.id;
	}


	public override void ChangeProfile ()
	{
		SettingsManager.SetPlatform (this.GetName ());
		SettingsManager.SetId (this.GetUserId ());
	}


	public override void GetMe ()
	{
		if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}

		// With no session, the profile is requested only after OnVKLoginGetMe sees a successful
		// login.
		if (!VKSDK.IsLogged ()) {
			VKSDK.onLoginDone += OnVKLoginGetMe;
			VKSDK.Login (false);
		} else {
			VKSDK.onGetMeDone += OnGetMe;
			VKSDK.GetMe ();
		}
	}


	private void OnVKLoginGetMe (VKSDK.ResponseStatus status)
	{
		VKSDK.onLoginDone -= OnVKLoginGetMe;
		if (status == VKSDK.ResponseStatus.READY) {
			VKSDK.onGetMeDone += OnGetMe;
			VKSDK.GetMe ();
		} else {
			// A failed login goes to OnGetAppFriendsDone with an empty list, and no profile is
			// read.
			OnGetAppFriendsDone(new List<JToken>());
		}
	}


	private void OnGetMe (JToken token)
	{
		VKSDK.onGetMeDone -= OnGetMe;
		if (token != null) {
			// Takes the first user of the response array; its fields are copied into UserData
			// below.
			var user = token["response"][0];

			Debug.Log ("LOGIN getMeDone token: " + user);
			Debug.Log ("GET ME DONE SOCIAL ID = " + (string)user["id"]);
			UserData.instance.socialID = (string)user["id"];
			// The saved platform and id are rewritten only when the stored id differs from the
			// fetched one.
			if (SettingsManager.GetId () != UserData.instance.socialID) {
				ChangeProfile ();
			}
			UserData.instance.firstName = (string)user["first_name"];
			UserData.instance.lastName = (string)user["last_name"];
			UserData.instance.bdate = (string)user["bdate"];
			try
			{
				if (UserData.instance.bdate != null)
				{
					var dateSplit = UserData.instance.bdate.Split('.');
					// Only a full day.month.year date gives an age. For example, "15.3.1990"
					// splits into day 15, month 3 and year 1990. The elapsed seconds divided by
					// 31536000, the seconds in a 365-day year, give whole years, truncated by the
					// int cast. A date with two parts is skipped, and age keeps its previous
					// value.
					if (dateSplit.Length == 3)
					{
						var birthday = new DateTime(Convert.ToInt32(dateSplit[2]), Convert.ToInt32(dateSplit[1]), Convert.ToInt32(dateSplit[0]), 0, 0, 0, DateTimeKind.Utc);
						UserData.instance.age = (int)((DateTime.UtcNow - birthday).TotalSeconds/31536000);
					}
				}
			}
			catch
			{
				// A failed conversion, such as a non-numeric part or an impossible date, only logs
				// a warning, and the remaining fields are still read.
				Debug.LogWarning("no age in token");
			}
			UserData.instance.sex = (string)user["sex"];
			UserData.instance.avatar = (string)user["photo_50"];

			// A user without a country object gets "0" as the country.
			if (user["country"] != null) {
				UserData.instance.country = (string)user ["country"] ["title"];
			} else {
				UserData.instance.country = "0";
			}

			TryGetFriends ();  
		} else {
			Debug.Log ("LOGIN getMeDone token==null");
			// A null token leaves the profile to whatever LoadFromSave restores.
			UserData.instance.LoadFromSave ();
		}
	}


	public override void GetFriends ()
	{
		if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}

		// The result reaches OnGetAppFriendsDone through VKGetAppFriendsDone; a failed login hands
		// it an empty list instead.
		if (!VKSDK.IsLogged ()) {
			VKSDK.onLoginDone += OnVKLoginGetFriends;
			VKSDK.Login (false);
		} else {
			VKSDK.onGetFriendsListDone += VKGetAppFriendsDone;
			VKSDK.GetFriendsList ("request", true, 1000, 0, 1, "name, photo_50, sex, has_mobile");
		}
	}


	void OnVKLoginGetFriends (VKSDK.ResponseStatus status)
	{
		VKSDK.onLoginDone -= OnVKLoginGetFriends;
		if (status == VKSDK.ResponseStatus.READY) {
			VKSDK.onGetFriendsListDone += VKGetAppFriendsDone;
			VKSDK.GetFriendsList ("request", true, 1000, 0, 1, "name, photo_50, sex, has_mobile");
		} else {
			OnGetAppFriendsDone(new List<JToken>());
		}
	}


	void VKGetAppFriendsDone (List<JToken> friends)
	{
		Debug.Log ("VKSDK getAppFriendsDone: " + friends.Count);
		VKSDK.onGetFriendsListDone -= VKGetAppFriendsDone;
		OnGetAppFriendsDone (friends);
	}


	public override void GetFriends (Action<List<JToken>> callback)
	{
		// Only the latest callback is held, and it is cleared after one delivery.
		getFriendsCallback = callback;

		if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}

		if (!VKSDK.IsLogged ()) {
			VKSDK.onLoginDone += OnVKLoginGetFriendsWithCallback;
			VKSDK.Login (false);
		} else {
			VKSDK.onGetFriendsListDone += VKGetAppFriendsDoneWithCallback;
			VKSDK.GetFriendsList ("request", true, 1000, 0, 1, "name, photo_50, sex, has_mobile");
		}
	}


	private void OnVKLoginGetFriendsWithCallback (VKSDK.ResponseStatus status)
	{
		VKSDK.onLoginDone -= OnVKLoginGetFriendsWithCallback;
		if (status == VKSDK.ResponseStatus.READY) {
			VKSDK.onGetFriendsListDone += VKGetAppFriendsDoneWithCallback;
			VKSDK.GetFriendsList ("request", true, 1000, 0, 1, "name, photo_50, sex, has_mobile");
		} else {
			// A failed login delivers an empty list, so the caller is always answered.
			if (getFriendsCallback != null) {
				getFriendsCallback (new List<JToken> ());
			}
			getFriendsCallback = null;
		}
	}


	private void VKGetAppFriendsDoneWithCallback (List<JToken> friends)
	{
		VKSDK.onGetFriendsListDone -= VKGetAppFriendsDoneWithCallback;
		if (getFriendsCallback != null) {
			getFriendsCallback (friends);
		}
		getFriendsCallback = null;
	}


	public override void GetFriendsInvite (Action<List<JToken>> getFriends)
	{
		if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}

		// Requests the list with "invite" instead of "request" and without a login step;
		// inviteFriends stays set after the response.
		inviteFriends = getFriends;
		VKSDK.onGetFriendsListDone += OnGetInviteFriends;
		VKSDK.GetFriendsList ("invite", true, 1000, 0, 1, "name, photo_50, sex, has_mobile");
	}


	private void OnGetInviteFriends (List<JToken> friends)
	{
		VKSDK.onGetFriendsListDone -= OnGetInviteFriends;
		Debug.Log ("OnGetInviteFriends: " + friends.Count);

		if (inviteFriends != null) {
			inviteFriends (friends);
		}
	}


	public override FriendData GetFriendData (JToken data)
	{
		var friendData = new FriendData (data);
		return friendData;
	}


	public override void Notification (string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callBack)
	{
		if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}
		// Starts a new batch at index 0 and sends the first id at once, so friendsId must hold at
		// least one entry.
		_id = 0;
		notificationCallback = null;
		notificationCallback = callBack;
		_notificationMessage = message;
		_notificationLabel = notificationLabel;
		_friendsId = friendsId;
		SendNotification (_friendsId [_id]);
	}


	private void SendNotification (string friendId)
	{
		string type = "invite";
		// A friend found in FriendsManager.appFriendsList by SocialId gets type "request"; anyone
		// else gets "invite".
		if (FriendsManager.appFriendsList.Contains (FriendsManager.appFriendsList.Find (f => f.SocialId == friendId))) {
			type = "request";
		}

		notificationParams = new string[] { _notificationMessage, friendId, type, _notificationLabel };
		if (!VKSDK.IsLogged ()) {
			VKSDK.onLoginDone += OnVkLoginNotification;
			VKSDK.Login (false);
		} else {
			VKSDK.onNotificationDone += OnNotificationDone;
			VKSDK.SendAppNotification (_notificationMessage, friendId, type, _notificationLabel);
		}
	}


	private void OnVkLoginNotification (VKSDK.ResponseStatus status)
	{
		VKSDK.onLoginDone -= OnVkLoginNotification;
		// A failed login ends the batch. The callback gets a single Fail entry with an empty
		// friend id, and the remaining ids are not sent.
		if (status == VKSDK.ResponseStatus.READY) {
			VKSDK.onNotificationDone += OnNotificationDone;
			VKSDK.SendAppNotification (notificationParams [0], notificationParams [1], notificationParams [2], notificationParams [3]);
		} else {
			if (notificationCallback != null) {
				List<SocialResponse> _sr = new List<SocialResponse> ();
				SocialResponse _response = new SocialResponse () {
					friendId = string.Empty,
					state = SocialResponseState.Fail
				};
				_sr.Add (_response);
				notificationCallback (_sr);
			}
			notificationCallback = null;
		}
	}


	private void OnNotificationDone (string response)
	{
		Debug.Log ("OnNotificationDone response: " + response);
		VKSDK.onNotificationDone -= OnNotificationDone;
		if (notificationCallback != null) {
			// Without an ERROR key, the response records Success for its UserId. Otherwise the
			// ErrorCode and UserId inside ERROR give Cancel for -102, -105 or 10027, and Fail for
			// any other code.
			JObject json = JObject.Parse (response);
			if (json ["ERROR"] == null) {
				SocialResponse _response = new SocialResponse () {
					friendId = json ["UserId"].ToString (),
					state = SocialResponseState.Success
				};
				_socialResponse.Add (_response);
			} else {
				string errorCode = json ["ERROR"] ["ErrorCode"].ToString ();
				string userId = json ["ERROR"] ["UserId"].ToString ();
				if (errorCode == "-102" || errorCode == "-105" || errorCode == "10027") {
					SocialResponse _response = new SocialResponse () {
						friendId = userId,
						state = SocialResponseState.Cancel
					};
					_socialResponse.Add (_response);
				} else {
					SocialResponse _response = new SocialResponse () {
						friendId = userId,
						state = SocialResponseState.Fail
					};
					_socialResponse.Add (_response);
				}
			}
		}

		// Each response advances the batch whatever its outcome. For example, with three ids the
		// third response hands all three results to the callback, and a new list starts for the
		// next batch.
		_id++;
		if (_id < _friendsId.Length) {
			SendNotification (_friendsId [_id]);
		} else {
			if (notificationCallback != null) {
				notificationCallback (_socialResponse);
				_socialResponse = new List<SocialResponse> ();
			}
		}
	}


	public override void WallPost (string[] param, Action callback)
	{
		if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}

		wallpostParams = param;
		wallPostCallback = callback;

		if (!VKSDK.IsLogged ()) {
			VKSDK.onLoginDone += OnVKLoginWallpost;
			VKSDK.Login (false);
		} else {
			VKSDK.onWallPostDone += WallPostDone;
			// param must hold at least four entries, passed in order to VKSDK.WallPost.
			VKSDK.WallPost (param [0], param [1], param [2], param [3]);
		}
	}


	private void OnVKLoginWallpost (VKSDK.ResponseStatus status)
	{
		VKSDK.onLoginDone -= OnVKLoginWallpost;
		if (status == VKSDK.ResponseStatus.READY) {
			VKSDK.onWallPostDone += WallPostDone;
			VKSDK.WallPost (wallpostParams [0], wallpostParams [1], wallpostParams [2], wallpostParams [3]);
		} else {
			// The callback takes no arguments and also runs after a failed login, so it gets no
			// signal of whether a post was made.
			if (wallPostCallback != null) {
				wallPostCallback ();
			}
			wallPostCallback = null;
		}
	}


	private void WallPostDone (string response)
	{
		VKSDK.onWallPostDone -= WallPostDone;
		if (wallPostCallback != null) {
			wallPostCallback ();
		}
		wallPostCallback = null;
	}


	public override void Invite (string message, string[] friendsId, string notificationLabel, Action<List<SocialResponse>> callback)
	{
		if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}
		// Invite reuses the notification batch; the wrapper only adds a null check on the caller's
		// callback.
		Notification (message, friendsId, notificationLabel, delegate(List<SocialResponse> sResponse) {
			if (callback != null) {
				callback (sResponse);
			}
		});
	}


	public override void IsMemberGroup (string groupId, string userId, Action<bool> callback)
	{
		if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}
		_groupIsMemberCallback = callback;
		// Both group calls listen on onRequestDone, so each handler takes the next request
		// response that arrives.
		VKSDK.onRequestDone += OnIsMemeberGroupDone;
		VKSDK.CallVKRequest ("groups.isMember", new string[] { "group_id", groupId, "user_id", userId, "extended", "1" });
	}


	private void OnIsMemeberGroupDone (string response)
	{
		VKSDK.onRequestDone -= OnIsMemeberGroupDone;
		Debug.Log ("OnIsMemeberGroupDone response: " + response);
		// Membership is true only when response.member is the string "1"; the request sends
		// extended set to 1 to get that object form.
		bool isMember = (string)JToken.Parse (response) ["response"] ["member"] == "1";
		if (_groupIsMemberCallback != null) {
			_groupIsMemberCallback (isMember);
		}
	}


	public override void JoinGroup (string groupId, Action<bool> callback)
	{
		if (!VKSDK.isInit) {
			VKSDK.Initialize (appId);
		}
		_joinGroupCallback = callback;
		VKSDK.onRequestDone += OnJoinGroupDone;
		VKSDK.CallVKRequest ("groups.join", new string[]{ "group_id", groupId });
	}


	private void OnJoinGroupDone (string response)
	{
		VKSDK.onRequestDone -= OnJoinGroupDone;
		Debug.Log ("OnJoinGroupDone response: " + response);
		JToken joinResult = JToken.Parse (response);
		if (_joinGroupCallback != null) {
			// A missing response key gives null and so false; only the text "1" counts as joined.
			_joinGroupCallback (joinResult ["response"]?.ToString () == "1");
		}
	}

    #endregion
}

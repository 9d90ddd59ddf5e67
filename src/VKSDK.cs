using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Garmerel.Native.Crossplatform;

#if !UNITY_EDITOR && UNITY_IOS
#endif

public struct RequestType
{
	public const string INVITE  = "invite";
	public const string REQUEST = "request";
}

public class  VKSDK: MonoBehaviour
{
	public delegate void AuthorizeDoneDelegate(ResponseStatus status);
	public delegate void GetMeDoneDelegate(JToken response);
	public delegate void GetFriendInfoDoneDelegate(JToken friend);
	public delegate void GetFriendsListDoneDelegate(List<JToken> list);

	public delegate void OnNotificationDoneDelegate(string response);
	public delegate void OnWallPostDoneDelegate(string response);

	public delegate void OnRequestDoneDelegate(string response);

	public delegate void OnGroupJoinDoneDelegate(string response);

	public static AuthorizeDoneDelegate onLoginDone;
	public static GetMeDoneDelegate onGetMeDone;
	public static GetFriendInfoDoneDelegate onGetFriendInfoDone;
	public static GetFriendsListDoneDelegate onGetFriendsListDone;

	public static OnNotificationDoneDelegate 	onNotificationDone;
	public static OnWallPostDoneDelegate 		onWallPostDone;

	public static OnGroupJoinDoneDelegate onGroupJoinDone;
	public static OnRequestDoneDelegate onRequestDone;

	public const float methodLimitTime = 15f;
	private static float methodExecTime = 0;

	public static string reqType = String.Empty;
	private static string appID = String.Empty;
	private const string clientSecret  = "YOUR_VK_CLIENT_SECRET";
	private const string getMeFields  = "photo_50, bdate, sex, city, country";
	private const string getFriendsFields = "name, photo_50, sex, has_mobile";

	private static AndroidJavaClass vksdk;
	public static bool isInit = false;
	private static bool isLogin = false;

	private static JToken me;

	public static string id;

	private static string wMessage = String.Empty;
    private static string wUrlLink = String.Empty;
    private static string wPhotoLink = String.Empty;
    private static string wUserId = String.Empty;

	private static string nUserId    = String.Empty;
	private static string nMessage   = String.Empty;
	private static string nRequestType   = String.Empty;
	private static string nName   = String.Empty;

	private static bool wallPostStart = false;
	private static bool sendAppStart  = false;

	private static List<JToken> inviteFriends  = new List<JToken>();
	private static List<JToken> requestFriends = new List<JToken>();

	private static int gCount;
	private static int gOffset;
	private static string gRequestType = String.Empty;

	private  const int GET_FRIENDS_LIMIT = 1000;
	private int remains = 0;
	private int currentOffset = 0;

	public static void Initialize(string appID)
	{
		if (isInit)
			return;

		DebugLogger.StepTracking("Authorization", String.Format("VKSDK.Initialize: appID {0}", appID));

		GameObject obj = new GameObject("VKSDK");
		obj.AddComponent<VKSDK>();
		obj.AddComponent<DontDestroyOnLoad>();

		vksdk = new AndroidJavaClass("com.vk.unity.VK");
		VKSDK.appID = appID;
		isInit = true;

		FileManager.CreateDirectory(FileManager.GetPersistentDataPath() + "/VK_TOKEN/");
		FileManager.CreateDirectory(FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/");
	}

	public static void Login(bool revoke)
	{
		Debug.Log("UNITY_INTERNAL_VKINIT = " + PlayerPrefs.GetString("INIT_VK"));
		Debug.Log("UNITY_INTERNAL_GLOBALSTOP = " + PlayerPrefs.GetString("GLOBAL_STOP"));
		DebugLogger.StepTracking("Authorization", String.Format("VKSDK.Login: VKINIT {0}, GLOBALSTOP {1}, revoke {2}",
			PlayerPrefs.GetString("INIT_VK"), PlayerPrefs.GetString("GLOBAL_STOP"), revoke));
		bool initVK = false;
		bool globalStop = false;
		if (!revoke)
		{
			if (PlayerPrefs.GetString("INIT_VK") == "TRUE")
			{
				initVK = true;
			}

			if (PlayerPrefs.GetString("GLOBAL_STOP") == "TRUE")
			{
				globalStop = true;
			}
		}
		else
		{
			initVK = false;
			globalStop = false;
		}

			Debug.Log("UNITY LOGIN");

		isLogin = true;
		vksdk.CallStatic("Login", initVK, globalStop, FileManager.GetPersistentDataPath());
	}

	public void OnAuthorizeDone(string status)
	{
		Debug.Log("Authorize status: " + status);
		if (status.Contains(ResponseStatus.READY.ToString()))
		{
			Debug.Log("VKSDK Get Me");
			vksdk.CallStatic("GetMe", getMeFields);
		}
		else
		{
			PlayerPrefs.SetString("INIT_VK", "FALSE");
			if (onLoginDone != null)
				onLoginDone(ResponseStatus.ERROR);
		}
	}

	public void OnGetMeDone(string response)
	{
		Debug.Log("response: " + response);
		if (!response.Contains(ResponseStatus.ERROR.ToString()))
		{
			me = JToken.Parse(response);
			JArray arrayResponse = JArray.Parse(me["response"].ToString());

			id = arrayResponse[0]["id"].ToString();

			if (SettingsManager.GetId() != "0" && id != SettingsManager.GetId())
				FriendsManager.Clear();

			if(onLoginDone != null)
				onLoginDone(ResponseStatus.READY);
		}
		else
		{
			PlayerPrefs.SetString("INIT_VK", "FALSE");
			if (onLoginDone != null)
				onLoginDone(ResponseStatus.ERROR);
		}
	}


	public static void Logout()
	{
		DebugLogger.StepTracking("Authorization", "VKSDK.Logout");
		if (IsLogged())
		{
			DebugLogger.StepTracking("Authorization", "VKSDK.Logout: IsLogged");
			vksdk.CallStatic("Logout");
		}
	}

	public static bool IsLogged()
	{
		DebugLogger.StepTracking("Authorization", "VKSDK.IsLogged..");
		return vksdk.CallStatic<bool>("IsLoggedIn");
	}

	public static string GetUserID()
	{
		return vksdk.GetStatic<string>("userID");
	}

	private static void ReloginAlert(Action<bool> ReloginVKMethod)
    {
		ReloginVKMethod(true);
    }

	public static void WallPost(string message, string urlLink, string photoLink)
	{
		if (!DeviceInfo.IsNetworkAvailable())
		{
			if (onWallPostDone != null)
				onWallPostDone(ResponseStatus.ERROR.ToString());
			return;
		}

		wMessage = message;
		wUrlLink = urlLink;
		wPhotoLink = photoLink;

		if (!IsLogged())
		{
			onLoginDone += ReloginWallSelf;
			Login(false);

			return;
		}

		methodExecTime = Time.realtimeSinceStartup;
		wallPostStart  = true;
		vksdk.CallStatic("WallPost", message, urlLink, photoLink);
	}


    public static void WallPost(string userId, string message, string photoLink, string urlLink)
    {
        Debug.Log("WallPost    message: " + message);
        Debug.Log("WallPost    urlLink: " + urlLink);
        Debug.Log("WallPost    userId: " + userId);
        Debug.Log("WallPost    photoLink: " + photoLink);

        wMessage = message;
        wUrlLink = urlLink;
        wUserId = userId;
        wPhotoLink = photoLink;

        if (!IsLogged())
        {
			onLoginDone += ReloginWallUser;
            Login(false);

            return;
        }

		vksdk.CallStatic("WallPost", message, urlLink, userId, photoLink);
    }


	private static void ReloginWallSelf(ResponseStatus resStatus)
    {
			onLoginDone -= ReloginWallSelf;
			if (resStatus == ResponseStatus.READY)
				WallPost(wMessage, wUrlLink, wPhotoLink);
			else if (onWallPostDone != null)
				onWallPostDone(ResponseStatus.ERROR.ToString());

        Debug.Log("Relogin self wall done");
    }

	private static void ReloginWallUser(ResponseStatus resStatus)
    {
            onLoginDone -= ReloginWallUser;
			if (resStatus == ResponseStatus.READY)
				WallPost(wUserId, wMessage, wPhotoLink, wUrlLink);
			else if (onWallPostDone != null)
				onWallPostDone(ResponseStatus.ERROR.ToString());

        Debug.Log("Relogin user wall done");
    }

	public void WallPostDone(string response)
	{
		wallPostStart = false;
		Debug.Log("Wall response: " + response);
		if (response.Contains(VKSDK.ResponseStatus.ERROR.ToString()) || response.Contains("Access denied"))
		{
			Debug.Log("Error wall posting");
		}

		if (onWallPostDone != null)
			onWallPostDone(response);
	}


	public static void SendAppNotification(string message, string user_id, string requestType, string name)
	{
		if (FriendsManager.CheckRequestLimitExceeded())
		{
			Debug.Log("YOU EXCEEDED REQUEST DAILY LIMIT");
			return;
		}

		if (!DeviceInfo.IsNetworkAvailable())
		{
			if (onNotificationDone != null)
				onNotificationDone(ResponseStatus.ERROR.ToString());
			return;
		}

		UserData.instance.sendRequestCount++;

		nUserId = user_id;
		nMessage = message;
		nRequestType = requestType;
		nName  = name;

		if(!IsLogged())
		{
			onLoginDone += ReloginNotification;
			Login(false);
			return;
		}

		methodExecTime = Time.realtimeSinceStartup;
		sendAppStart   = true;

		vksdk.CallStatic("SendAppNotification", user_id, message, requestType, name);
	}

	private static void ReloginNotification(ResponseStatus resStatus)
    {
			onLoginDone -= ReloginNotification;
			if (resStatus == ResponseStatus.READY)
				SendAppNotification(nMessage, nUserId, nRequestType, nName);
			else if (onNotificationDone != null)
				onNotificationDone(ResponseStatus.ERROR.ToString());

        Debug.Log("Relogin notification done");
    }

	public void NotificationDone(string response)
	{
		sendAppStart = false;
		Debug.Log("NotificationDone: " + response);
		if (onNotificationDone != null)
			onNotificationDone(response);
	}

	public static void GetFriendsList(string requestType = RequestType.INVITE, bool forced = false, int count = GET_FRIENDS_LIMIT, int offset = 0, int extended = 1, string fields = getFriendsFields)
	{
		gCount = count;
		gOffset = offset;
		gRequestType = requestType;
		reqType = requestType;

		if (forced)
		{
			if (requestType == RequestType.INVITE)
				inviteFriends.Clear();
			else
				requestFriends.Clear();
		}

		if (inviteFriends.Count > 0 && requestType != RequestType.REQUEST)
		{
			if (onGetFriendsListDone != null)
			{
				reqType = RequestType.INVITE;
				onGetFriendsListDone(inviteFriends);
			}
			return;
		}

		if (requestFriends.Count > 0 && requestType != RequestType.INVITE)
		{
			if (onGetFriendsListDone != null)
			{
				reqType = RequestType.REQUEST;
				onGetFriendsListDone(requestFriends);
			}
			return;
		}

		if (!IsLogged())
		{
			onLoginDone += ReloginGetFriendsList;
			Login(false);

			return;
		}

		Debug.Log("CAll GET_FRIENDS_LIST requestType: " + requestType);

		vksdk.CallStatic("GetFriendsList", extended, count, offset, requestType, fields);
	}


	public void GetFriendsListDone(string response)
	{
		Debug.Log("Friends list response = " + response);

		if (currentOffset == 0)
		{
			if (reqType == RequestType.INVITE)
				inviteFriends.Clear();
			else
				requestFriends.Clear();
		}

		if (response.Contains(VKSDK.ResponseStatus.ERROR.ToString()))
		{
			Debug.Log("Error get friends list");
			remains = 0;
			currentOffset = 0;
		}
		else
		{
			JToken list = JToken.Parse(response);

			int count 		= (int)list["response"]["count"];
			JArray items 	= (JArray)list["response"]["items"];

			Debug.Log("FriendList request count = " + count);

			if (count == 0)
			{
				Debug.Log("friends not exists");
				if (onGetFriendsListDone != null)
					onGetFriendsListDone(new List<JToken>());
				return;
			}

			if (remains <= 0)
				remains = count;

			foreach (var item in items)
			{
				if (item["deactivated"] != null)
					continue;

				if (reqType == RequestType.INVITE)
					inviteFriends.Add(item);
				else
					requestFriends.Add(item);
			}
			if (CheckForNotExistFriends(RequestType.INVITE, inviteFriends.Count))
				return;
			if (CheckForNotExistFriends(RequestType.REQUEST, requestFriends.Count))
				return;

			Debug.Log("remains: " + remains + "   GET_FRIENDS_LIMIT: " + GET_FRIENDS_LIMIT);

			if (remains <= GET_FRIENDS_LIMIT)
				currentOffset = 0;

			remains = remains - GET_FRIENDS_LIMIT;
			Debug.Log("Remains request = " + remains);
			if (remains > 0)
			{
				Debug.Log("Repeat request with offset arg");
				currentOffset = count - remains;
				vksdk.CallStatic("GetFriendsList", 1, GET_FRIENDS_LIMIT, currentOffset, reqType, getFriendsFields);
				return;
			}
		}

		if (onGetFriendsListDone != null)
		{
			if (reqType == RequestType.INVITE)
				onGetFriendsListDone(inviteFriends);
			else
				onGetFriendsListDone(requestFriends);
		}
	}

	private bool CheckForNotExistFriends(string req, int count)
	{
		if (reqType == req)
		{
			if (count == 0)
			{
				Debug.Log("##### " + req + " friends not exists");
				if (onGetFriendsListDone != null)
					onGetFriendsListDone(new List<JToken>());
				return true;
			}
		}

		return false;
	}

	private static void ReloginGetFriendsList(ResponseStatus resStatus)
    {
			onLoginDone -= ReloginGetFriendsList;
			if (resStatus == ResponseStatus.READY)
				GetFriendsList(gRequestType, false, gCount, gOffset, 1, getFriendsFields);
			else if (onGetFriendsListDone != null)
				onGetFriendsListDone(new List<JToken>());
    }

	public static void GetFriendInfo(string friendId, string fields = "photo_50")
	{
		vksdk.CallStatic("GetFriendInfo", friendId, fields);
	}

	public void GetFriendInfoDone(string response)
	{
		if (response.Contains("ERROR"))
		{
			if (onGetFriendInfoDone != null)
				onGetFriendInfoDone(null);
		}
		else
		{
			Debug.Log("GetFriendInfoDone: " + response);
			JToken friendInfo = JToken.Parse(response);
			if (onGetFriendInfoDone != null)
				onGetFriendInfoDone(friendInfo);
		}
	}

	public static void GetMe()
	{
		Main.instance.saveBlock = true;
		onGetMeDone(me.Contains(ResponseStatus.ERROR.ToString()) ? null : me);
	}

	public static void DeleteAppRequests()
	{
		vksdk.CallStatic("DeleteAppRequests");
	}

	public static void FirstRun()
	{
		vksdk.CallStatic("FirstRun", appID, clientSecret);
		UserData.instance.Save(true);
	}

	public static void GroupJoin(string groupID, string notSure = "0")
	{
		vksdk.CallStatic("GroupJoin", groupID, notSure);
	}

	public void GroupJoinDone(string response)
	{
		Debug.Log("GroupJoinDone: " + response);
		if (response.Contains(ResponseStatus.ERROR.ToString()))
		{
			Debug.Log("Can't join to group");
		}
		else
		{
			if (onGroupJoinDone != null)
				onGroupJoinDone(response);
		}
	}

	//SetIsInitVK
	public void SetIsInitVK(string value)
	{
		if (value == "TRUE")
		{
			PlayerPrefs.SetString("INIT_VK", "TRUE");
		}
		else if (value == "FALSE")
		{
			PlayerPrefs.SetString("INIT_VK", "FALSE");
		}

		Debug.Log("SET INIT_VK DONE");
		PlayerPrefs.Save();
	}

	//SetGlobalStop
	public void SetGlobalStop(string value)
	{
		if (value == "TRUE")
		{
			PlayerPrefs.SetString("GLOBAL_STOP", "TRUE");
		}
		else if (value == "FALSE")
		{
			PlayerPrefs.SetString("GLOBAL_STOP", "FALSE");
		}

		Debug.Log("SET GLOBAL_STOP DONE");
		PlayerPrefs.Save();
	}

	

	void Update()
    {
    }

	public static bool Success(string response)
	{
		if (response.Contains(VKSDK.ResponseStatus.ERROR.ToString()) || response.Contains("Access denied"))
		{
			return false;
		}
		return true;
	}

	public static bool ConsumePurchaseToVk(int apiVersion, string purchaseToken)
	{
		bool succesSend = false;
		
		succesSend = vksdk.CallStatic<bool>("ConsumePurchaseToVk", apiVersion, purchaseToken);
		
		return succesSend;
	}

	public static void CallVKRequest(string requestName, params string[] param)
	{
		vksdk.CallStatic("CallVKRequest", requestName, "VKRequestDone", param);
	}

	public void VKRequestDone(string response)
    {
        Debug.Log("VK REQUEST DONE! Response: " + response);
        if (onRequestDone != null)
            onRequestDone(response);
    }

    /// <summary>
    /// Reads the error code from an error response.
    /// </summary>
    /// <param name="response"></param>
    /// <returns>ErrorCode from response</returns>
	public static string GetErrorCodeFromResponse(string response)
    {
        JObject jsonRes = JObject.Parse(response);
        return jsonRes["ERROR"]["ErrorCode"].ToString();
    }

	public enum ResponseStatus
	{
		READY,
		ERROR
	}
}

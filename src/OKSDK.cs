/*
 * Connects the Unity game to a native Android social SDK through the static AndroidJavaClass set
 * up in Initialize, which must run before any other call. Static methods call into Java, and the
 * string-taking instance methods are the callbacks on the "OKSDK" GameObject that pass results on
 * to the static delegates. Login leads to OnLoginDone, which asks the native side for the profile,
 * and OnGetMeDone then reports READY or ERROR through onLoginDone. Friend lists are cached per
 * request type in static lists and refilled through GetFriendsList and GetFriendsListDone. Two
 * PlayerPrefs flags, INIT_OK and GLOBAL_STOP, carry state between launches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class OKSDK : MonoBehaviour
{
    #region VARS

    /// <summary>
    /// Profile fields requested by the native GetMe; OnGetMeDone reads "uid" from the result, so
    /// that field must stay in this list.
    /// </summary>
    private const string GET_ME_FIELDS = "uid, last_name, first_name, gender, birthday, pic_1, location";
    private const string GET_FRIENDS_FIELDS = "last_name, first_name, gender, birthday, pic_1, location";

    /// <summary>
    /// Holds the two request-type strings that are passed straight to the native friends call; the
    /// private constructor keeps it from being instantiated.
    /// </summary>
    public class RequestType
    {
        public const string INVITE = "getNotAppUsers";
        public const string REQUEST = "getAppUsers";

        private RequestType()
        {
        }
    }

    //OKSDK Listener for OKSDK.Login() action
    public delegate void AuthorizeDoneDelegate(ResponseStatus status);
    /// <summary>
    /// Receives ERROR if either the login step or the profile step fails, and READY only after the
    /// profile has been parsed.
    /// </summary>
    public static AuthorizeDoneDelegate onLoginDone;

    public delegate void GetMeDoneDelegate(JToken token);
    public static GetMeDoneDelegate onGetMeDone;

    //OKSDK Listener for OKSDK.GetFriendsList() action
    public delegate void GetFriendsListDoneDelegate(List<JToken> list);
    public static GetFriendsListDoneDelegate onGetFriendsListDone;
    /// <summary>
    /// Records which list the current friends response belongs to; GetFriendsListDone reads it to
    /// pick the target list, and cache hits overwrite it.
    /// </summary>
    public static string reqType = string.Empty;

    public delegate void OnWallPostDoneDelegate(string response);
    public static OnWallPostDoneDelegate onWallPostDone;

    public delegate void OnNotificationDoneDelegate(string response);
    public static OnNotificationDoneDelegate onNotificationDone;

    public delegate void OnInviteDoneDelegate(string response);
    public static OnInviteDoneDelegate onInviteDone;

    public delegate void OnRequestDoneDelegate(string response);
    public static OnRequestDoneDelegate onRequestDone;

    public enum ResponseStatus
    {
        READY,
        ERROR
    }

    //*************ОБЯЗАТЕЛЬНО ЗАМЕНИ ЭТИ ДАННЫЕ НА СВОИ!***************
    private static string _appId = "YOUR_APP_ID";
    private static string _priKey = "YOUR_PRIVATE_KEY";
    private static string _pubKey = "YOUR_PUBLIC_KEY";
    //******************************************************************

    private static OKSDK sOdnoklassniki;
    /// <summary>
    /// Parsed profile stored by OnGetMeDone and later handed out by GetMe.
    /// </summary>
    private static JToken me;
    public static AndroidJavaClass JOdnoklassniki;
    public static bool isInit = false;
    private static bool isLogin = false;

    public static string id;
    private static List<JToken> _inviteFriends = new List<JToken>();
    private static List<JToken> _requestFriends = new List<JToken>();
    private static Action _loginCallback;
    /// <summary>
    /// Arguments of the last GetFriendsList call, saved so that ReloginGetFriendsList can repeat it
    /// after a login.
    /// </summary>
    private static string gRequestType = string.Empty;
    private static int gCount;
    private static int gOffset;
    private const int GET_FRIENDS_LIMIT = 1000;
    /// <summary>
    /// Paging state kept on the component instance that receives the native callbacks.
    /// </summary>
    private int remains;
    private int currentOffset;

    #endregion

    /// <summary>
    /// Returns at once after the first call because of isInit. Otherwise it creates the persistent
    /// GameObject that receives callbacks and binds the Java class.
    /// </summary>
    public static void Initialize()
    {
        if (isInit)
        {
            return;
        }
        DebugLogger.StepTracking("Authorization", "OKSDK.Initialize");
        if (sOdnoklassniki == null)
        {
            sOdnoklassniki = new OKSDK();
        }

        GameObject o = new GameObject("OKSDK");
        o.AddComponent<OKSDK>();
        o.AddComponent<DontDestroyOnLoad>();

        JOdnoklassniki = new AndroidJavaClass("com.ok.unity.OKSDK");
        isInit = true;
    }

    /// <summary>
    /// When revoke is true, both flags stay false and the stored PlayerPrefs are ignored.
    /// </summary>
    public static void Login(bool revoke, Action callback = null)
    {
        Debug.Log("UNITY_INTERNAL_OKINIT = " + PlayerPrefs.GetString("INIT_OK"));
        Debug.Log("UNITY_INTERNAL_GLOBALSTOP = " + PlayerPrefs.GetString("GLOBAL_STOP"));

        DebugLogger.StepTracking("Authorization", string.Format("OKSDK.Login: INIT_OK {0}, GLOBALSTOP {1}, revoke {2}", PlayerPrefs.GetString("INIT_OK"), PlayerPrefs.GetString("GLOBAL_STOP"), revoke));

        bool isInitOk = false;
        bool isGlobalStop = false;
        _loginCallback = callback;
        if (!revoke)
        {
            // Only the exact string "TRUE" counts, so a missing key, which reads as an empty
            // string, gives false.
            isInitOk = PlayerPrefs.GetString("INIT_OK") == "TRUE";
            isGlobalStop = PlayerPrefs.GetString("GLOBAL_STOP") == "TRUE";
        }

        JOdnoklassniki.CallStatic("Login", _appId, _pubKey, _priKey, isInitOk, isGlobalStop, FileManager.GetPersistentDataPath());
    }
    /// <summary>
    /// Matches by substring, so any status that contains READY counts as success. On failure
    /// INIT_OK is reset, so the next non-revoking Login passes false.
    /// </summary>
    public void OnLoginDone(string status)
    {
        Debug.Log("Login status: " + status);
        if (status.Contains(ResponseStatus.READY.ToString()))
        {
            Debug.Log("OKSDK Get Me");
            JOdnoklassniki.CallStatic("GetMe", GET_ME_FIELDS);
        }
        else
        {
            PlayerPrefs.SetString("INIT_OK", "FALSE");
            if (onLoginDone != null)
            {
                onLoginDone(ResponseStatus.ERROR);
            }
        }
    }

    public void OnGetMeDone(string response)
    {
        Debug.Log("response: " + response);
        // Treats any response that contains ERROR anywhere as a failure, even inside profile text.
        if (!response.Contains(ResponseStatus.ERROR.ToString()))
        {
            me = JToken.Parse(response);
            id = me["uid"].ToString();

            Debug.Log("uid: " + id);

            // A stored id other than "0" that differs from this uid means another account has
            // logged in, so friend data is cleared before READY is reported.
            if (SettingsManager.GetId() != "0" && id != SettingsManager.GetId())
            {
                FriendsManager.Clear();
            }
            if (onLoginDone != null)
            {
                onLoginDone(ResponseStatus.READY);
            }
        }
        else
        {
            PlayerPrefs.SetString("INIT_OK", "FALSE");
            if (onLoginDone != null)
            {
                onLoginDone(ResponseStatus.ERROR);
            }
        }
    }

    /// <summary>
    /// Expects a successful login to have set me and expects a subscriber on onGetMeDone. It passes
    /// null instead of the profile when the ERROR check matches.
    /// </summary>
    public static void GetMe()
    {
        Main.instance.saveBlock = true;
        onGetMeDone(!me.Contains<JToken>(ResponseStatus.ERROR.ToString()) ? me : null);
    }

    public static bool IsLogged()
    {
        return JOdnoklassniki.CallStatic<bool>("IsLoggedIn");
    }

    public static void Logout()
    {
        DebugLogger.StepTracking("Authorization", "OKSDK.Logout");
        JOdnoklassniki.CallStatic("Logout");
    }

    /// <summary>
    /// A one-shot handler that removes itself from onLoginDone before it does its work.
    /// </summary>
    private static void ReloginGetMe(ResponseStatus resStatus)
    {
        onLoginDone -= ReloginGetMe;
        GetMe();
    }

    /// <summary>
    /// Served from cache when possible. Any type other than REQUEST is answered from the invite
    /// cache if that cache is non-empty. forced clears only the list for the requested type, and
    /// the native call receives only the type and the fields.
    /// </summary>
    public static void GetFriendsList(string requestType = RequestType.INVITE, bool forced = false, int count = GET_FRIENDS_LIMIT, int offset = 0, int extended = 1, string fields = GET_FRIENDS_FIELDS)
    {
        gCount = count;
        gOffset = offset;
        gRequestType = requestType;
        reqType = requestType;

        if (forced)
        {
            if (requestType == RequestType.INVITE)
            {
                _inviteFriends.Clear();
            }
            else
            {
                _requestFriends.Clear();
            }
        }

        if (_inviteFriends.Count > 0 && requestType != RequestType.REQUEST)
        {
            if (onGetFriendsListDone != null)
            {
                reqType = RequestType.INVITE;
                onGetFriendsListDone(_inviteFriends);
            }
            return;
        }

        if (_requestFriends.Count > 0 && requestType != RequestType.INVITE)
        {
            if (onGetFriendsListDone != null)
            {
                reqType = RequestType.REQUEST;
                onGetFriendsListDone(_requestFriends);
            }
            return;
        }

        // Not logged in: this subscribes the replay handler and logs in without revoking. The
        // saved g-arguments repeat the request afterwards.
        if (!IsLogged())
        {
            onLoginDone += ReloginGetFriendsList;
            Login(false);
            return;
        }
        Debug.Log("CAll GET_FRIENDS_LIST requestType: " + requestType);
        JOdnoklassniki.CallStatic("GetFriendsList", requestType, fields);
    }

    /// <summary>
    /// Example: a page of 2500 entries sets remains to 2500. That is not below the limit, so
    /// remains becomes 1500 and currentOffset becomes 1000, and GetFriendsList is called again.
    /// Because the list now holds entries, that call returns the cache to the listener. A page of
    /// 300 takes the earlier branch and ends up in the same cache delivery.
    /// </summary>
    public void GetFriendsListDone(string response)
    {
        if (response == ResponseStatus.ERROR.ToString() || response == "[]")
        {
            Debug.Log("Error get friends list");
            onGetFriendsListDone(new List<JToken>());
        }
        else
        {
            JToken me = JToken.Parse(response);
            int count = me.Count();
            JArray array = (JArray)me;

            Debug.Log("FriendList request count = " + count);
            if (count == 0)
            {
                Debug.Log("Friends not exists");
                onGetFriendsListDone(new List<JToken>());
                return;
            }

            if (remains <= 0)
            {
                remains = count;
            }

            foreach (JToken jToken in array)
            {
                // Entries marked deactivated are left out of both lists.
                if (jToken["deactivated"] != null)
                {
                    continue;
                }

                if (reqType == RequestType.INVITE)
                {
                    _inviteFriends.Add(jToken);
                }
                else
                {
                    _requestFriends.Add(jToken);
                }
            }

           Debug.Log("remains: " + remains + "   GET_FRIENDS_LIMIT: " + GET_FRIENDS_LIMIT);
            if (remains < GET_FRIENDS_LIMIT)
            {
                GetFriendsList(reqType, count: GET_FRIENDS_LIMIT, offset: currentOffset);
            }
            remains = remains - GET_FRIENDS_LIMIT;

           
            Debug.Log("Remains request = " + remains);
            if (remains > 0)
            {
                Debug.Log("Repeat request with offset arg");

                currentOffset = count - remains;


                GetFriendsList(reqType, count: GET_FRIENDS_LIMIT, offset: currentOffset );
            }

        }
    }

    /// <summary>
    /// On a failed login the listener receives an empty list. Otherwise the last request is
    /// replayed with the saved arguments.
    /// </summary>
    private static void ReloginGetFriendsList(ResponseStatus resStatus)
    {
        onLoginDone -= ReloginGetFriendsList;
        if (resStatus != ResponseStatus.READY)
        {
            if (onGetFriendsListDone != null)
            {
                onGetFriendsListDone(new List<JToken>());
            }
            return;
        }
        GetFriendsList(gRequestType, count: gCount, offset: gOffset);
    }

    /// <summary>
    /// Returns the native string result synchronously, with param passed through unchanged.
    /// </summary>
    public string Request(string apiMethod, string httpMethod, Dictionary<string, string> param = null)
    {
        return JOdnoklassniki.Call<string>("request", apiMethod, param, httpMethod);
    }

    public static void InviteFriends(string friendUids, string invitationText, string deviceGroups)
    {
        // Removes every '#' from the invitation text before it is sent.
        invitationText = invitationText.Replace("#", string.Empty);
        JOdnoklassniki.CallStatic("InviteFriends", friendUids, invitationText, deviceGroups);
    }

    public void InviteFriendsDone(string response)
    {
        Debug.Log("InviteFriendsDone: " + response);
        if (onInviteDone != null)
        {
            onInviteDone(response);
        }
    }

    public static void SendAppNotification(string uids, string text)
    {
        Debug.Log("SendAppNotification uids: " + uids + "   text: " + text);
        JOdnoklassniki.CallStatic("Notification", uids, text);
    }

    public void NotificationDone(string response)
    {
        Debug.Log("NotificationDone: " + response);
        if (onNotificationDone != null)
        {
            onNotificationDone(response);
        }
    }

    /// <summary>
    /// A native callback that stores the flag read by Login and saves it immediately so that it
    /// survives a restart.
    /// </summary>
    public void SetIsInitOk(string value)
    {
        PlayerPrefs.SetString("INIT_OK", value);
        Debug.Log("SET INIT_OK DONE");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Saves GLOBAL_STOP the same way; Login reads it only when revoke is false.
    /// </summary>
    public void SetGlobalStop(string value)
    {
        PlayerPrefs.SetString("GLOBAL_STOP", value);
        Debug.Log("SET GLOBAL_STOP DONE");
        PlayerPrefs.Save();
    }

    public static void WallPost(string fields)
    {
        JOdnoklassniki.CallStatic("WallPost", fields);
    }

    /// <summary>
    /// Only logs the response.
    /// </summary>
    public void WallPostDone(string response)
    {
        Debug.Log("WallPostDone response: " + response);
    }

    /// <summary>
    /// The variable argument strings are forwarded as one array to the native call.
    /// </summary>
    public static void CallOKRequest(string apiMethod, string httpMethod, params string[] param)
    {
        Debug.Log("CallOKRequest");
        JOdnoklassniki.CallStatic("CallOKRequest", apiMethod, httpMethod, param);
    }

    /// <summary>
    /// Forwards the raw response to onRequestDone when there is a subscriber.
    /// </summary>
    public void OKRequestDone(string response)
    {
        Debug.Log("OK REQUEST DONE! Response: " + response);
        if (onRequestDone != null)
        {
            onRequestDone(response);
        }
    }
}

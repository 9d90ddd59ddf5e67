/*
 * Sends analytics logs and purchase receipts to the game's HTTP API, and tracks session timing
 * around app pause and quit. Each request here is a Query posted with WWW to the base URL from
 * ApiUrl. ApiUrl switches to try endpoints only in debug builds, controlled by the TryRequests
 * pref. Pending log entries are merged from LogTable's file and in-memory array. They are trimmed
 * to the newest 100 and written back when offline or on a failed send, and the sent ones are
 * dropped from memory on success. Action batches use a separate file whose path is set in Start.
 * Pausing saves user data and flushes logs, and resuming after sessionTimeOut starts a new
 * session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garmerel.Native.Crossplatform;
using TALTETRA;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class PFEvents : MonoBehaviour {

    /// <summary>
    /// Sent as the version field of purchase requests through AddRequiredFields.
    /// </summary>
    private int PF_API_VERSION = 1;
    /// <summary>
    /// Seconds of summed Time.deltaTime that WaitForPurchaseRequest waits before dropping a
    /// purchase request.
    /// </summary>
    private const float timeOut = 5f;

    DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    long sessionOnPauseTime = 0;
    /// <summary>
    /// Gap allowed between pause and resume, in the units of GetTimestampInMilliseconds, before a
    /// resume starts a new session. sessionOnPauseTime holds the pause stamp and stays 0 until the
    /// first pause.
    /// </summary>
    long sessionTimeOut = 20000;

    /// <summary>
    /// Set in Start, so ActionsLogSend needs Start to have run before it writes unsent batches
    /// here, one JSON array per line.
    /// </summary>
    private string actionTableLogFilePath;

    public int sessionID;

    /// <summary>
    /// Base address for every request in this class; the try endpoints are used only when
    /// MakeTryRequests is true.
    /// </summary>
    public static string ApiUrl { get { return MakeTryRequests ? PF_API_TRY_URL : PF_API_URL; } }

    /// <summary>
    /// Release builds always get false. In debug builds an unset TryRequests pref means true.
    /// Otherwise only the stored text "True", which is what bool.ToString writes in the setter,
    /// turns it on.
    /// </summary>
    public static bool MakeTryRequests
    {
        get
        {
            if (!Debug.isDebugBuild)
            {
                return false;
            }

            string result = PlayerPrefs.GetString("TryRequests");

            if (string.IsNullOrEmpty(result))
            {
                return Debug.isDebugBuild;
            }

            return result == "True";
        }
        set
        {
            PlayerPrefs.SetString("TryRequests", value.ToString());
            Debug.Log("Request mode set to " + (value ? "<color=cyan>try</color>" : "<color=yellow>prod</color>"));
        }
    }

    public void Init()
    {
    }

    void Start()
    {
        actionTableLogFilePath = Application.persistentDataPath + "/ActionLogsTable.bin";
    }

    /// <summary>
    /// Only Google Play receipts are handled; any other object is logged and dropped without a
    /// request. Receipt fields go in before AddRequiredFields because Query keeps the first value
    /// of a repeated key.
    /// </summary>
    public void VerifyPurchase(object productInfo)
    {
        Query query = new Query();

        string productId = string.Empty;
        string purchasedData = string.Empty;

        GooglePlayReceipt info = productInfo as GooglePlayReceipt;

        if (info == null)
        {
            Debug.Log("Cant verify Android purchase");
            return;
        }

        productId = info.productID;
        purchasedData = info.purchaseToken;

        query.Add("package_name", info.packageName);
        query.Add("sku", productId);
        query.Add("purchase_token", purchasedData);

        AddRequiredFields(ref query);
        SendPurchaseVerificationRequest(query);
    }

    /// <summary>
    /// Appends the user, device and economy fields shared by purchase requests, and sends a missing
    /// outerId as "0". payment_stamp is whole seconds since UNIX_EPOCH, while stamp comes from
    /// GetTimestampInMilliseconds.
    /// </summary>
    void AddRequiredFields(ref Query query)
    {
        query.Add("platform", DeviceInfo.Platform);
        query.Add("version", PF_API_VERSION.ToString());
        string id = UserData.instance.outerId;
        if (string.IsNullOrEmpty(id))
            id = "0";
        query.Add("user_id", id);
        var ts = (int) (DateTime.UtcNow - UNIX_EPOCH).TotalSeconds;
        query.Add("payment_stamp", ts.ToString());
        query.Add("mobile", "1");
        query.Add("stamp", PFExtensions.PFExtension.GetTimestampInMilliseconds().ToString());
        query.Add("project", "indikot");
        query.Add("platform_id", SharedPrefs.UniqueId);
        query.Add("country", UserData.instance.country);
        query.Add("sex", UserData.instance.sex);
        query.Add("age", UserData.instance.age.ToString());
        query.Add("payments_amount", UserData.instance.PaymentsAmount.ToString());
        query.Add("payments_count", UserData.instance.PaymentsCount.ToString());
        query.Add("lang", DeviceInfo.SystemLanguage);
        query.Add("device", SystemInfo.deviceModel);
        // os takes the platform prefix and os_version the rest. For example "Android OS 13 /
        // API-33" gives "Android OS" and "13 / API-33", which Query.Add sends as "AndroidOS" and
        // "13/API-33" because it strips spaces. A string with neither prefix goes into both fields
        // unchanged.
        string clientOs = SystemInfo.operatingSystem.Contains("iPhone")
            ? "iPhone OS"
            : SystemInfo.operatingSystem.Contains("Android")
                ? "Android OS"
                : SystemInfo.operatingSystem;
        query.Add("os", clientOs);
        string clientOsVersion = SystemInfo.operatingSystem.Contains("iPhone OS ")
            ? SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty)
            : SystemInfo.operatingSystem.Contains("Android OS ")
                ? SystemInfo.operatingSystem.Replace("Android OS ", string.Empty)
                : SystemInfo.operatingSystem;
        query.Add("os_version", clientOsVersion);
        query.Add("resolution", Screen.currentResolution.width + "x" + Screen.currentResolution.height)
            ;
        query.Add("runtime_version", Application.unityVersion);
        query.Add("client_version", Application.version);
        CurrencyLibItem coin = CurrencyLibrary.instance.GetItem(MoneyType.Soft);
        string coinCount = UserData.instance.money.GetCount(coin).ToString();
        // Nested user fields travel as one JSON string, which Query.Add compacts by removing
        // spaces and line breaks, including spaces inside its values. register_stamp scales
        // RegisterTime by 1000, so 5 becomes "5000".
        JObject user_data = new JObject();
        user_data.Add("session_id", UserData.instance.SessionID);
        user_data.Add("register_stamp", ((UserData.instance.RegisterTime)*1000).ToString());
        user_data.Add("soft", coinCount);
        user_data.Add("level", UserData.instance.levelStatistics.currentLevel.ToString());
        query.Add("user_data", user_data.ToString());
    }

    void SendPurchaseVerificationRequest(Query query)
    {
        // WWW posts the form because it is given a WWWForm; the logged query string only mirrors
        // the same fields for reading.
        var url = ApiUrl + "/billing_mobile.php";
        WWW www = new WWW(url, query.GetForm());
        StartCoroutine(WaitForPurchaseRequest(www));
        Debug.Log("Mobile billing request: " + www.url + query.GetString());
    }

    /// <summary>
    /// On timeout the request is disposed with nothing logged or retried. A reply of exactly
    /// "ERROR" is logged as a purchase error, and any other reply is only logged.
    /// </summary>
    private IEnumerator WaitForPurchaseRequest(WWW www)
    {
        var timer = 0.0f;
        bool bFailed = false;

        while (!www.isDone)
        {
            if (timer > timeOut)
            {
                bFailed = true;
                break;
            }
            timer += Time.deltaTime;
            yield return null;
        }

        if (bFailed)
        {
            www.Dispose();
            yield break;
        }

        if (www.error == null)
        {
            Debug.Log("TALTETRA Purchase request Text: " + www.text);
            string res = www.text;
            if (res == "ERROR")
            {
                Debug.Log("Purchase error: " + www.text);
            }
        }
        else
        {
            Debug.Log("TALTETRA Purchase request Error: " + www.error);
        }
    }

    void OnApplicationPause(bool pauseState)
    {
        // Pause and resume are ignored entirely while GlobalSceneManager reports a load in
        // progress.
        if (GlobalSceneManager.instance.isLoad)
            return;
        // SessionEndTime is set to now only long enough to compute SessionDuration and save it on
        // pause, then restored. The stored end time therefore stays as it was, while the new
        // duration remains.
        var nowTime = UserData.instance.SessionEndTime;
        UserData.instance.SessionEndTime = PFExtensions.PFExtension.GetTimestampInMilliseconds();
        UserData.instance.SessionDuration = UserData.instance.SessionEndTime - UserData.instance.SessionBeginTime;
        if (pauseState)
        {
            UserData.instance.Save(false);
        }

        UserData.instance.SessionEndTime = nowTime;

        if (!pauseState)
        {
            var timeOnUnpause = PFExtensions.PFExtension.GetTimestampInMilliseconds();

            // Example: paused at 100000 and resumed at 150000 gives a gap of 50000, which exceeds
            // 20000, so a new session begins with minBGSessionInterval 30000. While
            // sessionOnPauseTime is still 0, any stamp above 20000 counts as a timeout.
            if (timeOnUnpause - sessionOnPauseTime > sessionTimeOut)
            {
                var minBGSessionInterval = timeOnUnpause - sessionOnPauseTime - sessionTimeOut;
                UserData.instance.BeginNewSession(true, minBGSessionInterval, false, "from pfEvent");
            }
            UserData.instance.Save(true);
        }
        else
        {
            // The pause stamp is recorded for the resume check before the user record is added and
            // the session log is flushed.
            sessionOnPauseTime = PFExtensions.PFExtension.GetTimestampInMilliseconds();
            LogTable.AddUser();
            SessionLogSend();
        }
    }

    void OnApplicationQuit()
    {
        // Quit gets no resume call, so session timing, saving and the log flush all happen here in
        // that order.
        UserData.instance.CalculateTimeOfPrevSession(0);
        UserData.instance.Save(true);
        LogTable.AddUser();
        SessionLogSend();
    }

    /// <summary>
    /// Sends every pending entry, file entries first and then LogTable.jarr, and stores the merged
    /// array back into LogTable.jarr. WaitForLogSendRequest uses that array to tell which entries
    /// this request carried. Does nothing without Controls, without logAvailable, or when nothing
    /// is pending.
    /// </summary>
    public void LogSend()
    {
        if (Controls.instance == null)
            return;
        if (!Controls.instance.logAvailable)
            return;

        var jarr = LogTable.ReadFromFile();
        if (LogTable.jarr != null && LogTable.jarr.Count > 0)
        {
            jarr = new JArray(jarr.Concat(LogTable.jarr));
        }
        if (jarr.Count == 0)
            return;

        LogTable.jarr = jarr;

        Query query = new Query();
        query.Add("method", "mobile_log");
        query.Add("action", "clickhouse");
        query.Add("mobile", "1");
        query.Add("app_version", DeviceInfo.BundleVersion);
        query.Add("data", jarr.ToString());
        query.Add("platform", DeviceInfo.Platform);

        var url = ApiUrl + "/game.php";

        if (!DeviceInfo.IsNetworkAvailable())
        {
            // Offline, only the newest 100 entries survive. With 130 entries, Skip(30).Take(100)
            // keeps entries 31 to 130 before the array goes to file.
            if (LogTable.jarr.Count > 100)
            {
                LogTable.jarr = new JArray(LogTable.jarr.Skip(LogTable.jarr.Count - 100).Take(100));
            }
            LogTable.WriteToFile(null);
            return;
        }

        WWW www = new WWW(url, query.GetForm());
        StartCoroutine(WaitForLogSendRequest(www));
        Debug.Log("LogSend query: " + url + query.GetString());
    }

    /// <summary>
    /// Production base address, chosen only by whether SettingsManager reports the "ok" platform;
    /// every other platform gets the second address.
    /// </summary>
    public static string PF_API_URL
    {
        get
        {
            string url = SettingsManager.IsPlatform("ok") ? "https://api-ok.game.example" : "https://api-vk.game.example";
            return url;
        }
    }

    /// <summary>
    /// Try-mode counterpart of PF_API_URL, using the same platform choice.
    /// </summary>
    public static string PF_API_TRY_URL
    {
        get {
            string url = SettingsManager.IsPlatform("ok") ? "https://try-api-ok.game.example" : "https://try-api-vk.game.example";
            return url;
        }
    }

    /// <summary>
    /// Same merge and offline trimming as LogSend, but the payload also carries
    /// LogTable.AddSessionData() entries after the pending ones and omits app_version. Session
    /// entries are not put into LogTable.jarr, so a failed send writes back only the pending
    /// entries.
    /// </summary>
    public void SessionLogSend()
    {
        if (Controls.instance == null)
            return;
        if (!Controls.instance.logAvailable)
            return;
        JArray jarr = LogTable.ReadFromFile();
        if (LogTable.jarr != null && LogTable.jarr.Count > 0)
        {
            jarr = new JArray(jarr.Concat(LogTable.jarr));
        }
        if (jarr.Count == 0)
            return;

        LogTable.jarr = jarr;

        if (!DeviceInfo.IsNetworkAvailable())
        {
            if (LogTable.jarr.Count > 100)
            {
                LogTable.jarr = new JArray(LogTable.jarr.Skip(LogTable.jarr.Count - 100).Take(100));
            }
            LogTable.WriteToFile(null);
            return;
        }

        Query query = new Query();
        JArray session_jarr = LogTable.AddSessionData();
        query.Add("platform", DeviceInfo.Platform);
        query.Add("data", new JArray(jarr.Concat(session_jarr)).ToString());
        query.Add("method", "mobile_log");
        query.Add("action", "clickhouse");
        query.Add("mobile", "1");
        var url = ApiUrl+ "/game.php";
        WWW www = new WWW(url, query.GetForm());
        StartCoroutine(WaitForLogSendRequest(www));
        Debug.Log("LogSend query: " + url + query.GetString());
    }

    /// <summary>
    /// Action batches skip LogTable.jarr and the logAvailable check. Online, both sending branches
    /// post the batch, and a failed post appends it to the action file. Offline, it is appended
    /// there as one compact JSON line after a newline. data is serialized first, so it must not be
    /// null.
    /// </summary>
    public void ActionsLogSend(JArray data, bool fromLog = false)
    {
        if (Controls.instance == null)
            return;
        Query query = new Query();
        query.Add("platform", DeviceInfo.Platform);
        query.Add("data", data.ToString());
        query.Add("method", "mobile_log");
        query.Add("action", "clickhouse");
        query.Add("mobile", "1");

        var url = ApiUrl + "/game.php";

        if (fromLog && data != null && DeviceInfo.IsNetworkAvailable())
        {
            Debug.Log("LogSend query: " + url + query.GetString());
            WWW www = new WWW(url, query.GetForm());
            StartCoroutine(WaitForActionsLogSendRequest(www, data));
            return;
        }

        if (!DeviceInfo.IsNetworkAvailable())
        {
            LogTable.WriteToFile(Environment.NewLine + data.ToString(Formatting.None), actionTableLogFilePath);
        }
        else
        {
            WWW www = new WWW(url, query.GetForm());
            StartCoroutine(WaitForActionsLogSendRequest(www, data));
            Debug.Log("LogSend query: " + url + query.GetString());
        }
    }

    /// <summary>
    /// Captures which array and how many entries were sent. On error, the current array trimmed to
    /// the newest 100 goes to file. On success, if LogTable.jarr is still that array, only entries
    /// added during the request remain: 40 sent plus 3 appended leaves those 3. An array replaced
    /// by another send meanwhile is left alone.
    /// </summary>
    private IEnumerator WaitForLogSendRequest(WWW www)
    {
        JArray sent = LogTable.jarr;
        int sentCount = sent.Count;
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("TALTETRA LogSend request Error: " + www.error);
            if (LogTable.jarr.Count > 100)
            {
                LogTable.jarr = new JArray(
                    LogTable.jarr.Skip(LogTable.jarr.Count - 100).Take(100));
            }
            LogTable.WriteToFile(null);
        }
        else if (LogTable.jarr == sent)
        {
            LogTable.jarr = new JArray(sent.Skip(sentCount));
        }
    }

    /// <summary>
    /// Success needs no action; on error the batch is appended to the action file as one line, just
    /// as when offline.
    /// </summary>
    private IEnumerator WaitForActionsLogSendRequest(WWW www, JArray data)
    {
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("TALTETRA LogSend request Error: " + www.error);
            LogTable.WriteToFile(Environment.NewLine + data.ToString(Formatting.None), actionTableLogFilePath);
        }
    }

    /// <summary>
    /// Returns a fixed build name equal to VK_AND.
    /// </summary>
    public string BuildName()
    {
        return "vk_and";
    }

    public static string VK_AND = "vk_and";
    public static string FB_AMZ = "fb_amz";
    public static string FB_AND = "fb_and";
    public static string VK_IOS = "vk_ios";
    public static string FB_IOS = "fb_ios";

    /// <summary>
    /// "true" only when Main.instance exists and reports a rooted device; otherwise "false".
    /// </summary>
    public static string Rooted
    {
        get
        {
            if (Main.instance && Main.instance.isRooted)
                return "true";
            else
                return "false";
        }
    }
}

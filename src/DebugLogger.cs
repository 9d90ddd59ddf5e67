/*
 * Captures Unity log output, keeps the last few messages as context, and saves error records and
 * named in-progress "tracking" records to PlayerPrefs as JSON so they outlast a crash or restart.
 * On Start, SendToServer reloads the saved errors unless the app version changed. It then turns
 * each tracking record the previous run left unfinished into an error record and marks its name as
 * a suspect. Finally it posts the records to a remote log endpoint one request at a time in a
 * coroutine. Message texts the server already accepted are kept under a separate key, so a release
 * build posts each text once. The static tracking methods act through the _instance set in Awake
 * and do nothing before it exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DebugCallback;
using Garmerel.Native.Crossplatform;
using UnityEngine;

public class DebugLogger : MonoBehaviour
{
    /// <summary>
    /// One error or tracking record. For a tracking record, errorMessage holds the tracking name,
    /// stackTrace the latest step and debugLog the comma-separated step history.
    /// </summary>
    [Serializable]
    private class LogForm
    {
        /// <summary>
        /// Nested shape of the JSON sent to the server: an index, the fixed index_type "error", and
        /// data split into build and device info under mobile and identity under user.
        /// </summary>
        [Serializable]
        struct LogDic
        {
            public string index;
            public string index_type;
            public DataDic data;
            [Serializable]
            internal struct DataDic
            {
                public TypeDic mobile;
                public UserDic user;
            }
            
            [Serializable]
            internal struct TypeDic
            {
                public string build_type;
                public string rooted;
                public ErrorDic error;
                [Serializable]
                internal struct ErrorDic
                {
                    public string build_version;
                    public string message;
                    public string elapsed_time;
                    public string log;
                    public string stack_trace;
                    public string tracking;
                    public SystemData capabilities;
                    [Serializable]
                    internal struct SystemData
                    {
                        public string model;
                        public string os;
                        public string memory;
                        public string lang;
                    }
                }
            }

            [Serializable]
            internal struct UserDic
            {
                public string platform;
                public string social_id;
                public string uid;
            }
        }

        public string errorMessage;
        public string stackTrace;
        public string elapsedTime;
        public string debugLog;
        public LogType type;
        public string tracking;
        public string platform;
        public string social_id;
        public string uid;

        /// <summary>
        /// The whole JSON document goes into a single "data" field of a POST form; the caller
        /// yields the returned WWW to wait for the request to finish.
        /// </summary>
        public WWW GetRequest()
        {
            WWWForm form = new WWWForm();
            form.AddField("data", Json);

            WWW www = new WWW(LOG_PF_URL, form);

            return www;
        }

        /// <summary>
        /// Device model, OS, memory, language, build version and rooted flag are read here, when
        /// the request is built, not when the error happened. The index comes from _instance, so
        /// the logger must exist.
        /// </summary>
        private string Json
        {
            get
            {
                LogDic.TypeDic.ErrorDic.SystemData systemData = new LogDic.TypeDic.ErrorDic.SystemData()
                {
                    model = SystemInfo.deviceModel,
                    os = SystemInfo.operatingSystem,
                    memory = SystemInfo.systemMemorySize.ToString(),
                    lang = Application.systemLanguage.ToString()
                };

                LogDic.TypeDic.ErrorDic err = new LogDic.TypeDic.ErrorDic()
                {
                    build_version = CurrentVersion,
                    message = errorMessage,
                    elapsed_time = elapsedTime,
                    log = debugLog,
                    stack_trace = stackTrace,
                    tracking = tracking,
                    capabilities = systemData
                };

                LogDic.TypeDic typeDic = new LogDic.TypeDic()
                {
                    build_type = BuildType,
                    rooted = PFEvents.Rooted,
                    error = err
                };

                LogDic.UserDic userDic = new LogDic.UserDic()
                {
                    platform = Platform,
                    social_id = social_id,
                    uid = uid,
                };

                LogDic.DataDic dataDic = new LogDic.DataDic()
                {
                    mobile = typeDic,
                    user = userDic,
                };

                LogDic logEntry = new LogDic()
                {
                    index = _instance.elasticSearchDb,
                    index_type = "error",
                    data = dataDic
                };
                // Only the LogDic tree is serialized, so the record's type field is not part of
                // the payload.
                return JsonUtility.ToJson(logEntry);
            }
        }
    }

    /// <summary>
    /// Wrapper needed because JsonUtility cannot serialize a bare list at top level; its array
    /// field is what is stored under LOG_FILE_NAME and TRACKING_FILE_NAME.
    /// </summary>
    [Serializable]
    private class MessageList
    {
        public LogForm[] array;

        public MessageList(List<LogForm> list)
        {
            array = list.ToArray();
        }

        /// <summary>
        /// Used for the open tracking dictionary; the array order follows the dictionary's
        /// enumeration of its values.
        /// </summary>
        public MessageList(Dictionary<string, LogForm> dic)
        {
            List<LogForm> list = new List<LogForm>(dic.Values);
            array = list.ToArray();
        }

        public string Json
        {
            get { return JsonUtility.ToJson(this); }
        }
    }

    /// <summary>
    /// Same wrapper for string lists: suspect tracking names and message texts the server has
    /// accepted.
    /// </summary>
    [Serializable]
    private class ReceiveList
    {
        public string[] array;

        public ReceiveList(List<string> list)
        {
            array = list.ToArray();
        }

        public string Json
        {
            get { return JsonUtility.ToJson(this); }
        }
    }

    public const string LoadZone = "Loading";
    public const string AuthZone = "Authorization";
    public const string BankZone = "Bank";
    public const string StockZone = "Stock";
    public const string LivesZone = "Lives";
    public const string DailyBonusZone = "Daily Bonus";
    public const string BulbulatorZone = "Bulbulator";
    public const string MarketZone = "Market";
    public const string NavigatorZone = "Navigator";
    public const string FriendsZone = "Friends";
    public const string MailZone = "Mail";
    public const string LevelZone = "Level";
    public const string HomeZone = "Home";

    private DateTime _startTime;

    /// <summary>
    /// Tracking records currently open, keyed by name. LogForm is a class, so StepTracking and
    /// PauseTracking edit these records in place.
    /// </summary>
    private readonly Dictionary<string, LogForm> _stackTracking = new Dictionary<string, LogForm>();
    /// <summary>
    /// Names of trackings left unfinished in an earlier run, from SUSPECT_FILE_NAME plus those
    /// found at startup; only these names take step updates.
    /// </summary>
    private readonly List<string> _suspectTracking = new List<string>();
    /// <summary>
    /// Only the context copy of a message is cut to this length; the message stored in an error
    /// record keeps its full length.
    /// </summary>
    private const int MAX_MESSAGE_LENGTH = 255;
    private const int MAX_TRACE_LENGTH = 1023;
    /// <summary>
    /// The context holds the last 5 messages, and at most 50 error records are kept, dropping the
    /// oldest first.
    /// </summary>
    private const int MAX_DEBUG_LOG = 5;
    private const int MAX_ERROR_LOG = 50;
    
    /// <summary>
    /// PlayerPrefs key holding the version of the last run; a mismatch wipes the saved errors.
    /// </summary>
    private const string CURRENT_VERSION_KEY = "DebugObserverVer";
    /// <summary>
    /// These "file names" are PlayerPrefs keys holding JSON strings.
    /// </summary>
    private const string LOG_FILE_NAME = "error.log";
    private const string LOG_SERVER_FILE_NAME = "server.log";
    private const string TRACKING_FILE_NAME = "tracking.log";
    private const string SUSPECT_FILE_NAME = "suspect.log";

    private const string TRACKING_START = "start";
    
    /// <summary>
    /// Both lists exist only during a send. SendServerLogFile fills them, and they are reset to
    /// null when the coroutine ends or when nothing needs sending.
    /// </summary>
    private List<string> _serverErrorList;
    private List<LogForm> _sendErrorList;

    private readonly List<string> _messageLog = new List<string>(MAX_DEBUG_LOG);
    private readonly List<LogForm> _localErrorList = new List<LogForm>(MAX_ERROR_LOG);

    /// <summary>
    /// Tracking records read back from PlayerPrefs, at most once per run; null means not yet
    /// loaded.
    /// </summary>
    private MessageList _unfinishedTracking;

    private const string LOG_PF_URL = "https://log.gamestudio.example/elastic.php";

    private static string Platform
    {
        get { return "and"; }
    }
    
    private static DebugLogger _instance;
    private static string BuildType
    {
        get
        {
            return Debug.isDebugBuild ? "debug" : "release";
        }
    }
    
    private static string CurrentVersion
    {
        get
        {
            return DeviceInfo.BundleVersion;
        }
    }

    /// <summary>
    /// Sent as the index of every record; as a public MonoBehaviour field it can be set in the
    /// inspector.
    /// </summary>
    public string elasticSearchDb = "indikot";

    /// <summary>
    /// The last instance to awake becomes _instance; _startTime is the zero point for every
    /// elapsedTime value.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        _startTime = DateTime.Now;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Runs after Awake, so _instance is already set when the payload JSON reads it.
    /// </summary>
    private void Start()
    {
        SendToServer();  
    }

    private void OnEnable()
    {
        DebugCallback.DebugCallback.logCallback += HandleLog;
    }

    private void OnDisable()
    {
        DebugCallback.DebugCallback.logCallback -= HandleLog;
    }

    /// <summary>
    /// Error, Exception and Assert messages are saved as records before the message enters the
    /// context. A record's debugLog therefore holds the preceding messages, not the error itself.
    /// For example, after messages A to E and then error F, F's record lists A to E; then A is
    /// dropped and F is added.
    /// </summary>
    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (string.IsNullOrEmpty(logString))
            return;

        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            if (!IsNotSendToKibanaError(logString))
                SaveErrorList(logString, stackTrace, type);

        if (logString.Length > MAX_MESSAGE_LENGTH)
            logString = logString.Substring(0, MAX_MESSAGE_LENGTH);

        // A loop rather than a single removal keeps the list at no more than MAX_DEBUG_LOG
        // entries, even if it somehow grew past it.
        while(_messageLog.Count >= MAX_DEBUG_LOG)
            _messageLog.RemoveAt(0);

        _messageLog.Add(logString);
    }

    /// <summary>
    /// Snapshots the context, the names of open trackings, the elapsed time and the user ids, then
    /// rewrites the whole list under LOG_FILE_NAME at once. A crash right after this still leaves
    /// the record saved. When UserData.instance is null, the ids are empty strings.
    /// </summary>
    private void SaveErrorList(string logString, string stackTrace, LogType type)
    {
        if (stackTrace.Length > MAX_TRACE_LENGTH)
            stackTrace = stackTrace.Substring(0, MAX_TRACE_LENGTH);

        StringBuilder sb = new StringBuilder();
        foreach(string line in _messageLog)
            sb.AppendLine(line);

        StringBuilder tracked = new StringBuilder();
        string[] keys = _stackTracking.Keys.ToArray();
        foreach (string key in keys)
        {
            tracked.AppendLine(key);
        }

        LogForm form = new LogForm()
        {
            errorMessage = logString,
            stackTrace = stackTrace,
            elapsedTime = (DateTime.Now - _startTime).ToString(),
            debugLog = sb.ToString(),
            type = type,
            tracking = tracked.ToString(),
            social_id = UserData.instance != null ? UserData.instance.socialID : string.Empty,
            uid = UserData.instance != null ? UserData.instance.uid : string.Empty,
        };

        // With 50 records stored, a 51st error removes the oldest before it is added.
        while (_localErrorList.Count >= MAX_ERROR_LOG)
            _localErrorList.RemoveAt(0);
        
        _localErrorList.Add(form);

        MessageList msgList = new MessageList(_localErrorList);
        PlayerPrefs.SetString(LOG_FILE_NAME, msgList.Json);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Opens a record with stackTrace "start" and type Assert, then saves every open record. If the
    /// app then exits abruptly, the next run's CheckTracking finds it. A second start with the same
    /// name is ignored and keeps the first record.
    /// </summary>
    public static void StartTracking(string name)
    {
        if (_instance == null)
            return;
        
        if (_instance._stackTracking.ContainsKey(name))
            return;

        LogForm form = new LogForm()
        {
            errorMessage = name,
            stackTrace = TRACKING_START,
            elapsedTime = (DateTime.Now - _instance._startTime).ToString(),
            debugLog = string.Empty,
            type = LogType.Assert,
            tracking = name,
            social_id = UserData.instance != null ? UserData.instance.socialID : string.Empty,
            uid = UserData.instance != null ? UserData.instance.uid : string.Empty,
        };
        
        _instance._stackTracking.Add(name, form);

        _instance.SaveTracking();
    }

    /// <summary>
    /// Takes effect only when the name is both open and a suspect from an earlier run; otherwise
    /// nothing changes and nothing is saved. For example, steps "a" then "b" leave stackTrace "b"
    /// and debugLog "a, b, ".
    /// </summary>
    public static void StepTracking(string name, string step)
    {
        if (_instance == null)
            return;
        
        LogForm form;
        
        if (_instance._stackTracking.TryGetValue(name, out form) == false)
            return;

        if (_instance._suspectTracking.Contains(name) == false)
            return;

        form.stackTrace = step;
        form.debugLog += step + ", ";
        form.elapsedTime = (DateTime.Now - _instance._startTime).ToString();
        
        _instance.SaveTracking();
    }

    /// <summary>
    /// A finished tracking is removed from the saved set, so it never becomes a suspect in a later
    /// run.
    /// </summary>
    public static void FinishTracking(string name)
    {
        if (_instance == null)
            return;
        
        if (_instance._stackTracking.ContainsKey(name) == false)
            return;
        
        _instance._stackTracking.Remove(name);
        
        _instance.SaveTracking();
    }

    /// <summary>
    /// Prefixes each open record's last step with "pause " and adds the result to its history. For
    /// example, "load" becomes "pause load", and a second pause gives "pause pause load". With no
    /// suspects, the stored tracking key is deleted instead of rewritten.
    /// </summary>
    public static void PauseTracking()
    {
        if (_instance == null)
            return;

        LogForm[] states = _instance._stackTracking.Values.ToArray();
        foreach (LogForm state in states)
        {
            string pause = "pause " + state.stackTrace;
            state.stackTrace = pause;
            state.debugLog += pause + ", ";
        }

        if (_instance._suspectTracking.Count > 0)
            _instance.SaveTracking();
        else
            PlayerPrefs.DeleteKey(TRACKING_FILE_NAME);
    }

    /// <summary>
    /// LoadTracking runs first because it reads and then deletes the previous run's stored records.
    /// This moves them into _unfinishedTracking before the key is overwritten with this run's open
    /// set.
    /// </summary>
    private void SaveTracking()
    {
        LoadTracking();

        MessageList msgList = new MessageList(_stackTracking);
        PlayerPrefs.SetString(TRACKING_FILE_NAME, msgList.Json);
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// Merges the saved suspect names with the name of every tracking record the previous run left
    /// unfinished. Those records are queued as errors, and the combined suspect list is saved back.
    /// </summary>
    private void CheckTracking()
    {
        string suspect = PlayerPrefs.GetString(SUSPECT_FILE_NAME);
        if (!string.IsNullOrEmpty(suspect))
        {
            ReceiveList msgList = JsonUtility.FromJson<ReceiveList>(suspect);
            _suspectTracking.AddRange(msgList.array);
        }
        
        LoadTracking();

        // Each unfinished record is queued with its errorMessage equal to the tracking name. The
        // Contains check keeps suspect names unique.
        foreach (LogForm form in _unfinishedTracking.array)
        {
            if (!_suspectTracking.Contains(form.errorMessage))
                _suspectTracking.Add(form.errorMessage);
            while (_localErrorList.Count >= MAX_ERROR_LOG)
                _localErrorList.RemoveAt(0);

            _localErrorList.Add(form);
        }
        
        ReceiveList stringList = new ReceiveList(_suspectTracking);
        PlayerPrefs.SetString(SUSPECT_FILE_NAME, stringList.Json);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// When the key is empty, an empty list is used, so callers can walk the array without a null
    /// check.
    /// </summary>
    private void LoadTracking()
    {
        if (_unfinishedTracking != null)
            return;

        string trackJson = PlayerPrefs.GetString(TRACKING_FILE_NAME);
        if (string.IsNullOrEmpty(trackJson))
            _unfinishedTracking = new MessageList(new List<LogForm>(1));
        else
        {
            _unfinishedTracking = JsonUtility.FromJson<MessageList>(trackJson);
            PlayerPrefs.DeleteKey(TRACKING_FILE_NAME);
        }
    }

    /// <summary>
    /// If the stored version differs from the current one, the saved errors and the
    /// accepted-message list are deleted and the method returns before tracking checks or sending.
    /// On a first run, GetString defaults to the current version, so the versions match.
    /// </summary>
    private void SendToServer()
    {
        // For example, stored "1.2" against current "1.3" deletes both keys and stores "1.3".
        string verText = PlayerPrefs.GetString(CURRENT_VERSION_KEY, CurrentVersion);
        PlayerPrefs.SetString(CURRENT_VERSION_KEY, CurrentVersion);
        if (verText.Equals(CurrentVersion) == false)
        {
            PlayerPrefs.DeleteKey(LOG_SERVER_FILE_NAME);
            PlayerPrefs.DeleteKey(LOG_FILE_NAME);
            return;
        }

        // Saved errors load before CheckTracking appends the unfinished trackings, so both go out
        // in one batch.
        MessageList msgList = JsonUtility.FromJson<MessageList>(PlayerPrefs.GetString(LOG_FILE_NAME));
        if (msgList != null && msgList.array.Length > 0)
            _localErrorList.AddRange(msgList.array);
        
        CheckTracking();
        SendServerLogFile();
    }

    /// <summary>
    /// With no network, the method returns and the saved errors stay in PlayerPrefs. Otherwise it
    /// filters the records, then clears the local list and its key before any request is sent.
    /// </summary>
    private void SendServerLogFile()
    {
        if (DeviceInfo.IsNetworkAvailable() == false)
            return;

        _serverErrorList = new List<string>();
        ReceiveList stringList = JsonUtility.FromJson<ReceiveList>(PlayerPrefs.GetString(LOG_SERVER_FILE_NAME));
        if (stringList != null && stringList.array.Length > 0)
            _serverErrorList.AddRange(stringList.array);

        _sendErrorList = new List<LogForm>(_localErrorList.Count);
        foreach (LogForm form in _localErrorList)
        {
            if (IsUniqueLine(form))
                _sendErrorList.Add(form);
        }

        _localErrorList.Clear();
        PlayerPrefs.DeleteKey(LOG_FILE_NAME);
        if (_sendErrorList.Count > 0)
            StartCoroutine(ElasticSend());
        else
        {
            _serverErrorList = null;
            _sendErrorList = null;
        }
    }

    /// <summary>
    /// Empty messages are never sent, and debug builds send every other record. Release builds skip
    /// a record whose exact message text the server accepted in any earlier run.
    /// </summary>
    private bool IsUniqueLine(LogForm error)
    {
        if (string.IsNullOrEmpty(error.errorMessage))
            return false;
        
        if (Debug.isDebugBuild)
            return true;

        foreach (string line in _serverErrorList)
        {
            if (line.Equals(error.errorMessage))
                return false;
        }
        
        return true;
    }

    /// <summary>
    /// Posts one record at a time, waiting for each. The first failed request ends the loop, and
    /// the records after it are not posted. Each accepted text is added to the stored list that
    /// IsUniqueLine checks in later runs.
    /// </summary>
    private IEnumerator ElasticSend()
    {
        foreach (LogForm errorForm in _sendErrorList)
        {
            WWW www = errorForm.GetRequest();
            yield return www;

            if (string.IsNullOrEmpty(www.error))
                _serverErrorList.Add(errorForm.errorMessage);
            else
                break;
        }

        ReceiveList stringList = new ReceiveList(_serverErrorList);
        PlayerPrefs.SetString(LOG_SERVER_FILE_NAME, stringList.Json);
        _serverErrorList = null;
        _sendErrorList = null;
    }

    /// <summary>
    /// A message containing this fixed text is kept out of the error records but still enters the
    /// context; a marker line is logged when this happens.
    /// </summary>
    private bool IsNotSendToKibanaError(string message)
    {
        if (message.Contains(
            "warning, the uniSWF version 2.0.5 Pro b57 unity5.0 is not compatible with the current unity version"))
        {
            Debug.Log("IsNotSendToKibanaError");
            return true;
        }
        return false;
    }
}

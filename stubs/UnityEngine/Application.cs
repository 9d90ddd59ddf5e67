// Stand-in for UnityEngine.Application, Debug, SystemInfo and PlayerPrefs (one JSON file in the data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }
    public enum SystemLanguage { Belarusian = 3, English = 10, French = 14, German = 15, Italian = 21, Norwegian = 26, Portuguese = 28, Russian = 30, Spanish = 34, Ukrainian = 38, Unknown = 42 }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>Addresses the game asked the system to open, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>
        /// Always Android in this stub, whereas Unity reports the platform the player actually runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        /// <summary>
        /// Always English here, whereas Unity reads the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        /// <summary>
        /// Fixed here, whereas Unity returns the version set in the player settings.
        /// </summary>
        public static string version => "1.0";
        public static string identifier => "com.example.game";
        public static string unityVersion => "5.6.7f1";
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        /// <summary>The data folder: GAME_DATA_DIR, else .data/ in the working directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_DIR") is string d && d.Length > 0 ? d : ".data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// The address is only recorded and logged here, whereas Unity hands it to the system to
        /// open.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL: " + url); }
        /// <summary>Quits at the end of the current frame (at once when called between frames).</summary>
        public static void Quit() { if (FrameLoop.inStep) FrameLoop.quitPending = true; else FrameLoop.Quit(); }

        internal static void Log(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);
        internal static void Reset() { logMessageReceived = null; OpenedUrls.Clear(); runInBackground = false; backgroundLoadingPriority = ThreadPriority.BelowNormal; }
    }

    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, whereas Unity gives false in a build that is not a development
        /// build.
        /// </summary>
        public static bool isDebugBuild => true;

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.Log(text, type == LogType.Log ? "" : Environment.StackTrace, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Stand-in " + Environment.MachineName;
        public static string deviceName => Environment.MachineName;
        /// <summary>
        /// Fixed at Handheld here, whereas Unity reports the actual device's type.
        /// </summary>
        public static DeviceType deviceType => DeviceType.Handheld;
        public static string operatingSystem => "Android OS " + Environment.OSVersion.Version;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }

    public static class PlayerPrefs
    {
        static JObject prefs;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static JObject Prefs => prefs ??= File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        public static bool HasKey(string key) => Prefs[key] != null;
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static int GetInt(string key, int defaultValue = 0) => Prefs[key] is JValue v && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs[key] is JValue v && v.Type == JTokenType.String ? (string)v : defaultValue;
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static void Save() { if (prefs != null) File.WriteAllText(FilePath, prefs.ToString()); }
        internal static void Unload() => prefs = null;
    }
}

// Stand-in for the game's own Android plugins (unity.pfplugins.com.*, unity.pfads.com.freetopay): device info, shared
// storage, local notifications, web view, rate, and the FreeToPay video network.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace AndroidNative
{
    [JavaClass("unity.pfplugins.com.deviceinfo.DeviceInfoDelegate")]
    public static class DeviceInfoDelegate
    {
        public const int ApiLevel = 28; // the stand-in device runs Android 9

        public static int APIVersion() => ApiLevel;
        public static string GetBundleVersion(Activity activity) => Application.version;
        public static string GetSystemLanguage() => Application.systemLanguage == SystemLanguage.English ? "en" : Application.systemLanguage.ToString();
        public static bool IsRooted() => false;
    }

    // Files on the device's shared storage, kept under <data>/sdcard so they outlive the app's own data, as there.
    [JavaClass("unity.pfplugins.com.sharedpreferences.SharedPrefsDelegate")]
    public static class SharedPrefsDelegate
    {
        static string PathOf(string path) => Path.Combine(Application.persistentDataPath, "sdcard", path.TrimStart('/'));

        public static void Save(string directory, string key, string value)
        {
            string file = PathOf(directory.TrimEnd('/') + "/" + key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, value ?? "");
        }

        public static string Read(string key)
        {
            string file = PathOf(key);
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }
    }

    // Scheduled notifications, kept in <data>/native/notifications.json as the system alarm list would be.
    [JavaClass("unity.pfplugins.com.notification.LocalDelegate")]
    public static class LocalDelegate
    {
        public class Scheduled
        {
            public int id;
            public string notifyBar, title, description;
            public DateTime fireTimeUtc;
        }

        static string FilePath => Path.Combine(Application.persistentDataPath, "native", "notifications.json");

        public static List<Scheduled> All() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<Scheduled>>(File.ReadAllText(FilePath)) : new List<Scheduled>();

        static void Store(List<Scheduled> list)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(list, Formatting.Indented));
        }

        // A new notification with the same id replaces the old one.
        public static void LocalNotify(int id, string notifyBar, string title, string description, int secondInterval)
        {
            List<Scheduled> list = All();
            list.RemoveAll(n => n.id == id);
            list.Add(new Scheduled { id = id, notifyBar = notifyBar, title = title, description = description, fireTimeUtc = DateTime.UtcNow.AddSeconds(secondInterval) });
            Store(list);
        }

        public static void Cancel(int id)
        {
            List<Scheduled> list = All();
            list.RemoveAll(n => n.id == id);
            Store(list);
        }

        public static void CancelAll() => Store(new List<Scheduled>());
    }

    // The in-app browser: the page is shown (recorded as opened), nothing is rendered.
    [JavaClass("unity.pfplugins.com.webview.WebViewDelegate")]
    public static class WebViewDelegate
    {
        public static void OpenUrl(string url) => Application.OpenURL(url);
    }

    // Opens the game's store page; the hint is the toast shown over it.
    [JavaClass("unity.pfplugins.com.rate.RateDelegate")]
    public static class RateDelegate
    {
        public static void OpenMarket(string hintMsg)
        {
            Debug.Log("Rate hint: " + hintMsg);
            Application.OpenURL("market://details?id=" + Application.identifier);
        }
    }

    // A video network: a video is always available; showing one plays a blank video over game time, then reports it
    // completed and closed, by messages to the "FreeToPayController" object.
    [JavaClass("unity.pfads.com.freetopay.FreeToPayDelegate")]
    public static class FreeToPayDelegate
    {
        const string Listener = "FreeToPayController";
        const float VideoSeconds = 2f;
        static bool initialized;
        static string appId;

        public static void Init() => initialized = true;

        public static void SetParams(string app, string socialId, string uId, int age, string sex, string country, string city, bool autoPlay) => appId = app;

        public static void CheckAvailability() =>
            UnityPlayer.UnitySendMessage(Listener, "ReadyFlagListener", initialized && !string.IsNullOrEmpty(appId) ? "true" : "false");

        public static void ShowAd()
        {
            if (!initialized || string.IsNullOrEmpty(appId))
            {
                UnityPlayer.UnitySendMessage(Listener, "ShowAdListiner", "Close");
                return;
            }
            UnityPlayer.UnitySendMessage(Listener, "ShowAdListiner", "Start");
            StandInTimer.After(VideoSeconds, () =>
            {
                UnityPlayer.UnitySendMessage(Listener, "ShowAdListiner", "PlayComplete");
                UnityPlayer.UnitySendMessage(Listener, "ShowAdListiner", "Close");
            });
        }
    }
}

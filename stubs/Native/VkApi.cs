// Stand-in for the VK plugins: com.vksdk.garmerel.vkandroid.VkApi (answers the "VkSdkListiner" object) and the older
// com.vk.unity.VK (answers the "VKSDK" object). Sign-in is the player from social.json; answers use VK API JSON shapes.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace AndroidNative
{
    static class Vk
    {
        static int nextId = 1;
        public static int NextId() => nextId++;

        public static JObject User(JObject p) => SocialAccount.Compact(new JObject
        {
            ["id"] = long.Parse((string)p["id"]),
            ["first_name"] = p["first_name"],
            ["last_name"] = p["last_name"],
            ["sex"] = p["sex"],
            ["bdate"] = DateTime.TryParseExact((string)p["birthday"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime b) ? $"{b.Day}.{b.Month}.{b.Year}" : null,
            ["photo_50"] = p["photo"],
            ["country"] = p["country"] == null ? null : new JObject { ["id"] = 1, ["title"] = p["country"] },
        });

        public static JObject Friend(JObject p) => SocialAccount.Compact(new JObject
        {
            ["id"] = long.Parse((string)p["id"]),
            ["first_name"] = p["first_name"],
            ["last_name"] = p["last_name"],
            ["photo_50"] = p["photo"],
            ["sex"] = p["sex"],
            ["has_mobile"] = p["has_mobile"],
        });

        // "request" lists the friends who play the game, "invite" the others.
        public static string FriendsList(int count, int offset, string type)
        {
            // The extended and fields arguments are never used, so items are always full profile
            // objects, where VK answers with bare ids unless extended is 1.
            JObject[] all = SocialAccount.Friends.Where(f => (bool)f["app"] == (type == "request")).ToArray();
            return new JObject
            {
                ["response"] = new JObject { ["count"] = all.Length, ["items"] = new JArray(all.Skip(offset).Take(count).Select(Friend)) }
            }.ToString(Formatting.None);
        }

        public static string Error(int code, string message) =>
            new JObject { ["ERROR"] = new JObject { ["ErrorCode"] = code, ["ErrorMsg"] = message } }.ToString(Formatting.None);

        // A VK API method call; null when the method is not one of the API's known here.
        public static string Request(string method, string[] args)
        {
            string Arg(string key) { int i = Array.IndexOf(args ?? new string[0], key); return i >= 0 && i + 1 < args.Length ? args[i + 1] : null; }
            string me = (string)SocialAccount.Player["id"];
            switch (method)
            {
                case "users.get":
                    string ids = Arg("user_ids");
                    var people = (ids == null ? new[] { me } : ids.Split(',')).Select(SocialAccount.Person).Where(p => p != null);
                    return new JObject { ["response"] = new JArray(people.Select(User)) }.ToString(Formatting.None);
                case "groups.isMember":
                    bool member = (Arg("user_id") ?? me) == me && SocialAccount.InGroup(Arg("group_id"));
                    return Arg("extended") == "1"
                        ? new JObject { ["response"] = new JObject { ["member"] = member ? 1 : 0 } }.ToString(Formatting.None)
                        : new JObject { ["response"] = member ? 1 : 0 }.ToString(Formatting.None);
                case "groups.join":
                    SocialAccount.JoinGroup(Arg("group_id"));
                    return new JObject { ["response"] = 1 }.ToString(Formatting.None);
                // Any other method gives null, which the callers answer as error 3, while VK
                // itself serves many more methods.
                default:
                    return null;
            }
        }
    }

    [JavaClass("com.vksdk.garmerel.vkandroid.VkApi")]
    public static class VkApi
    {
        const string Listener = "VkSdkListiner";
        static bool initialized;

        /// <summary>
        /// The app id and API version are ignored, so any call turns initialization on.
        /// </summary>
        public static void Initialize(int appId, string apiVersion) => initialized = true;

        public static void Login(object[] scopes)
        {
            if (!initialized) { SocialAccount.Answer(Listener, "OnError_Login", "VK SDK is not initialized"); return; }
            SocialAccount.SetLoggedIn("vk", true);
            SocialAccount.Answer(Listener, "OnSuccess_Login", (string)SocialAccount.Player["id"]);
        }

        public static bool IsLoggedIn() => SocialAccount.LoggedIn("vk");
        public static void Logout() => SocialAccount.SetLoggedIn("vk", false);

        public static void WallPost(string userId, string message, string urlLink, string photoLink)
        {
            if (!IsLoggedIn()) { SocialAccount.Answer(Listener, "OnError_WallPost", "User authorization failed"); return; }
            SocialAccount.Posts.Add(new[] { "vk", userId, message });
            SocialAccount.Answer(Listener, "OnSuccess_WallPost", Vk.NextId().ToString());
        }

        // Only friends can receive the app's notifications (VK error 15 otherwise).
        public static void SendAppNotification(string userId, string message, string requestType, string requestName)
        {
            if (!IsLoggedIn() || !SocialAccount.IsFriend(userId)) { SocialAccount.Answer(Listener, "OnError_SendNotification", "Access denied, code: 15"); return; }
            SocialAccount.Notifications.Add(new[] { "vk", userId, message });
            SocialAccount.Answer(Listener, "OnSuccess_SendNotification", Vk.NextId().ToString());
        }

        public static void SendRequest(string requestName, string[] param)
        {
            string response = IsLoggedIn() ? Vk.Request(requestName, param) : null;
            if (response != null) SocialAccount.Answer(Listener, "OnSuccess_SendRequest", response);
            else SocialAccount.Answer(Listener, "OnError_SendRequest", IsLoggedIn() ? Vk.Error(3, "Unknown method passed") : Vk.Error(5, "User authorization failed"));
        }

        public static void GetFriendsList(int extended, int count, int offset, string requestType, string fields)
        {
            if (!IsLoggedIn()) { SocialAccount.Answer(Listener, "OnError_GetFriendsList", "User authorization failed"); return; }
            SocialAccount.Answer(Listener, "OnSuccess_GetFriendsList", Vk.FriendsList(count, offset, requestType));
        }
    }

    [JavaClass("com.vk.unity.VK")]
    public static class VkLegacy
    {
        const string Listener = "VKSDK";
        public static string userID = "";

        /// <summary>
        /// Sign-in always succeeds, ignoring its arguments, with no authorization screen the player
        /// could cancel as VK shows.
        /// </summary>
        public static void Login(bool initVK, bool globalStop, string dataPath)
        {
            SocialAccount.SetLoggedIn("vk", true);
            userID = (string)SocialAccount.Player["id"];
            SocialAccount.Answer(Listener, "SetIsInitVK", "TRUE");
            SocialAccount.Answer(Listener, "OnAuthorizeDone", "READY");
        }

        public static void GetMe(string fields) =>
            SocialAccount.Answer(Listener, "OnGetMeDone", IsLoggedIn() ? Vk.Request("users.get", new string[0]) : "ERROR");

        public static bool IsLoggedIn() => SocialAccount.LoggedIn("vk");
        public static void Logout() { SocialAccount.SetLoggedIn("vk", false); userID = ""; }

        public static void SendAppNotification(string userId, string message, string requestType, string name)
        {
            bool ok = IsLoggedIn() && SocialAccount.IsFriend(userId);
            if (ok) SocialAccount.Notifications.Add(new[] { "vk", userId, message });
            SocialAccount.Answer(Listener, "NotificationDone", ok ? Vk.NextId().ToString() : "ERROR: Access denied");
        }

        public static void GetFriendsList(int extended, int count, int offset, string requestType, string fields) =>
            SocialAccount.Answer(Listener, "GetFriendsListDone", IsLoggedIn() ? Vk.FriendsList(count, offset, requestType) : "ERROR");

        public static void WallPost(string message, string urlLink, string photoLink) => WallPost(message, urlLink, (string)SocialAccount.Player["id"], photoLink);
        public static void WallPost(string message, string urlLink, string userId, string photoLink)
        {
            if (IsLoggedIn()) SocialAccount.Posts.Add(new[] { "vk", userId, message });
            SocialAccount.Answer(Listener, "WallPostDone",
                IsLoggedIn() ? new JObject { ["response"] = new JObject { ["post_id"] = Vk.NextId() } }.ToString(Formatting.None) : "ERROR");
        }

        public static void CallVKRequest(string requestName, string callbackMethod, string[] param) =>
            SocialAccount.Answer(Listener, callbackMethod, (IsLoggedIn() ? Vk.Request(requestName, param) : null) ?? Vk.Error(3, "Unknown method passed"));
    }
}

// Stand-in for the OK plugin com.ok.unity.OKSDK: answers the "OkSdkListiner" object; sign-in is the player from
// social.json, and answers use the OK API's JSON shapes.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace AndroidNative
{
    [JavaClass("com.ok.unity.OKSDK")]
    public static class OkSdkPlugin
    {
        const string Listener = "OkSdkListiner";
        static bool initialized;

        static JObject User(JObject p) => SocialAccount.Compact(new JObject
        {
            ["uid"] = p["id"],
            ["first_name"] = p["first_name"],
            ["last_name"] = p["last_name"],
            ["gender"] = (int)p["sex"] == 1 ? "female" : "male",
            ["birthday"] = p["birthday"],
            ["pic_1"] = p["photo"],
            ["location"] = p["city"] == null ? null : new JObject { ["city"] = p["city"], ["countryCode"] = p["country_code"], ["country"] = p["country"] },
        });

        static string Error(string message) => new JObject { ["error_code"] = 100, ["error_msg"] = message }.ToString(Formatting.None);

        /// <summary>
        /// Only appId is checked: appKey, redirectUri and authType are ignored, so any non-empty
        /// app id counts as initialized.
        /// </summary>
        public static void Initialize(string appId, string appKey, string redirectUri, string authType)
        {
            initialized = !string.IsNullOrEmpty(appId);
            SocialAccount.Answer(Listener, initialized ? "OnSuccess_Init" : "OnError_Init", null);
        }

        /// <summary>
        /// The scopes are ignored and sign-in succeeds at once with the social.json player, with no
        /// sign-in screen the player could cancel as the OK SDK shows.
        /// </summary>
        public static void Login(string[] scopes)
        {
            if (!initialized) { SocialAccount.Answer(Listener, "OnError_Login", "OK SDK is not initialized"); return; }
            SocialAccount.SetLoggedIn("ok", true);
            SocialAccount.Answer(Listener, "OnSuccess_Login", (string)SocialAccount.Player["id"]);
        }

        public static bool IsLoggedIn() => initialized && SocialAccount.LoggedIn("ok");
        public static void Logout() => SocialAccount.SetLoggedIn("ok", false);

        public static void GetFriendsList()
        {
            if (!IsLoggedIn()) { SocialAccount.Answer(Listener, "OnError_GetFriendsList", "not logged in"); return; }
            SocialAccount.Answer(Listener, "OnSuccess_GetFriendsList", new JArray(SocialAccount.Friends.Select(f => f["id"])).ToString(Formatting.None));
        }

        public static void GetAppFriendsList()
        {
            if (!IsLoggedIn()) { SocialAccount.Answer(Listener, "OnError_GetAppFriendsList", "not logged in"); return; }
            SocialAccount.Answer(Listener, "OnSuccess_GetAppFriendsList", new JObject { ["uids"] = new JArray(SocialAccount.AppFriends.Select(f => f["id"])) }.ToString(Formatting.None));
        }

        // The friend picker selects every friend among the ids given.
        static void Send(string kind, string message, string friendIds)
        {
            if (!IsLoggedIn()) { SocialAccount.Answer(Listener, "OnError_" + kind, "not logged in"); return; }
            string[] selected = (friendIds ?? "").Split(',').Where(SocialAccount.IsFriend).ToArray();
            foreach (string id in selected) SocialAccount.Notifications.Add(new[] { "ok", id, message });
            SocialAccount.Answer(Listener, "OnSuccess_" + kind, new JObject { ["code"] = "OK", ["selected"] = new JArray(selected) }.ToString(Formatting.None));
        }
        public static void SendAppInvite(string message, string friendIds) => Send("SendInvite", message, friendIds);
        public static void SendAppNotification(string message, string friendIds) => Send("SendNotification", message, friendIds);

        public static void SendRequest(string methodName, string[] param)
        {
            string Arg(string key) { int i = Array.IndexOf(param ?? new string[0], key); return i >= 0 && i + 1 < param.Length ? param[i + 1] : null; }
            string me = (string)SocialAccount.Player["id"];
            JToken response = null;
            if (IsLoggedIn())
                switch (methodName)
                {
                    case "users.getCurrentUser":
                        response = User(SocialAccount.Player);
                        break;
                    case "users.getInfo":
                        response = new JArray((Arg("uids") ?? "").Split(',').Select(SocialAccount.Person).Where(p => p != null).Select(User));
                        break;
                    case "group.getUserGroupsByIds":
                        string group = Arg("group_id");
                        response = new JArray((Arg("uids") ?? "").Split(',').Where(u => u == me && SocialAccount.InGroup(group))
                            .Select(u => new JObject { ["groupId"] = group, ["userId"] = u, ["status"] = "ACTIVE" }));
                        break;
                }
            // Only the three methods above give an answer; any other method, which OK itself would
            // serve, comes back as error 100.
            if (response != null) SocialAccount.Answer(Listener, "OnSuccess_SendRequest", response.ToString(Formatting.None));
            else SocialAccount.Answer(Listener, "OnError_SendRequest", Error(IsLoggedIn() ? "Unknown method " + methodName : "not logged in"));
        }

        public static void WallPost(string attachment)
        {
            if (!IsLoggedIn()) { SocialAccount.Answer(Listener, "OnError_WallPost", "not logged in"); return; }
            SocialAccount.Posts.Add(new[] { "ok", (string)SocialAccount.Player["id"], attachment });
            SocialAccount.Answer(Listener, "OnSuccess_WallPost", Vk.NextId().ToString());
        }
    }
}

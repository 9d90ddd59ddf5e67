// Stand-in for the social network accounts behind the VK and OK plugins: the player and friends from social.json
// (copied beside the assemblies as Native/social.json); sessions and joined groups are kept in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace AndroidNative
{
    public static class SocialAccount
    {
        static JObject data;
        static JObject Data => data ??= JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Native", "social.json")));

        /// <summary>Wall posts and app notifications the player sent, in order (network, target, text).</summary>
        public static readonly List<string[]> Posts = new List<string[]>();
        public static readonly List<string[]> Notifications = new List<string[]>();

        public static JObject Player => (JObject)Data["player"];
        public static IEnumerable<JObject> Friends => Data["friends"].Cast<JObject>();
        public static IEnumerable<JObject> AppFriends => Friends.Where(f => (bool)f["app"]);
        public static JObject Person(string id) => id == (string)Player["id"] ? Player : Friends.FirstOrDefault(f => (string)f["id"] == id);
        public static bool IsFriend(string id) => Friends.Any(f => (string)f["id"] == id);

        // Session state per network ("vk", "ok") and joined groups, in <data>/native/social_session.json.
        static string SessionFile => Path.Combine(Application.persistentDataPath, "native", "social_session.json");
        static JObject Session() => File.Exists(SessionFile) ? JObject.Parse(File.ReadAllText(SessionFile)) : new JObject();
        static void Store(JObject s) { Directory.CreateDirectory(Path.GetDirectoryName(SessionFile)); File.WriteAllText(SessionFile, s.ToString()); }

        public static bool LoggedIn(string net) => (bool?)Session()[net] ?? false;
        public static void SetLoggedIn(string net, bool value) { JObject s = Session(); s[net] = value; Store(s); }

        public static bool InGroup(string groupId) =>
            Data["groups"].Any(g => (string)g == groupId) || (Session()["groups"] as JArray)?.Any(g => (string)g == groupId) == true;
        public static void JoinGroup(string groupId)
        {
            JObject s = Session();
            JArray groups = s["groups"] as JArray ?? new JArray();
            if (!groups.Any(g => (string)g == groupId)) groups.Add(groupId);
            s["groups"] = groups;
            Store(s);
        }

        // Drops properties with no value, as the networks leave out fields a profile lacks.
        public static JObject Compact(JObject o)
        {
            foreach (JProperty p in o.Properties().Where(p => p.Value.Type == JTokenType.Null).ToList()) p.Remove();
            return o;
        }

        // The Java side answers on the main thread, a frame later, by message to a named object.
        public static void Answer(string gameObject, string method, string message) => UnityPlayer.UnitySendMessage(gameObject, method, message);
    }
}

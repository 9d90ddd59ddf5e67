/*
 * Loads and caches the player's friends through a chain of asynchronous callbacks, and keeps a
 * table of per-friend invite timestamps that can be saved to and read back from a binary file. Get
 * starts the chain: the platform friends list, then the server contacts request, then the
 * platform's invitable friends, ending in OnFriendsDone, which fills friendsList and the counts.
 * Exits taken on an error or on missing data invoke the stored callback early instead. The static
 * lists and the social-ID and level indexes are shared by every caller, so lookups only give
 * results after a load has finished.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PFExtensions;
using Garmerel;
using UnityEngine;
using UnityEngine.UI;
using System;
using TALTETRA;
using Garmerel.Native.Crossplatform;

public class FriendsManager
{
    #region Public_Fields
    public const string inviteLimPath = "/VK_NOTIFICATION/invite.dat";
    public static List<JToken> appFriendsForSync = new List<JToken>();

    public static List<BaseFriendData> friendsList = new List<BaseFriendData>();
    public static List<BaseFriendData> appFriendsList = new List<BaseFriendData>();
    public static List<BaseFriendData> nonAppFriendsList = new List<BaseFriendData>();

    /// <summary>
    /// Maps a level to the friends whose Level equals it; it is rebuilt from the server contacts in
    /// OnFriendsGet only.
    /// </summary>
    private static Dictionary<int, List<FriendData>> friendsOnLevel = new Dictionary<int, List<FriendData>>();

    /// <summary>
    /// When two entries share a social ID, the first one added is kept.
    /// </summary>
    private static Dictionary<string, BaseFriendData> friendsBySocialID = new Dictionary<string, BaseFriendData>();

    /// <summary>
    /// Maps a user id to the timestamp of its invite, which DeleteExpiredFriendLim compares against
    /// the current time.
    /// </summary>
    private static Dictionary<string, int> friendsInviteLimit = new Dictionary<string, int>();

    public static int appFriends { get; private set; }
    public static int nonAppFriends { get; private set; }

    /// <summary>
    /// An empty but successful load also reads as not loaded, so every later Get with update false
    /// still refetches.
    /// </summary>
    public static bool AreFriendsLoaded {get { return friendsList != null && friendsList.Count > 0; }}
    #endregion
    #region Public_Methods
    //MARK: Public_Methods

    public static Dictionary<string, int> GetFriendsInviteLim()
    {
        return friendsInviteLimit;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if the user id is already present, so callers must
    /// not invite the same id twice without expiring it first.
    /// </summary>
    public static void AddToInviteList(string user_id, int timestamp)
    {
        friendsInviteLimit.Add(user_id, timestamp);
    }

    public static List<string> GetInviteFriends()
    {
        List<string> invitedIDS = new List<string>(friendsInviteLimit.Keys);
        return invitedIDS;
    }

    /// <summary>
    /// Removal happens in a second loop because removing entries from a Dictionary during its own
    /// foreach throws InvalidOperationException.
    /// </summary>
    public static void DeleteExpiredFriendLim(double daysLimit) 
    {
        List<string> keysToRem = new List<string>();
        foreach(var item in friendsInviteLimit)
        {
            // For example, daysLimit 1 adds 86400 seconds, so an entry stored at 1000 is removed
            // once GetTimestamp() returns more than 87400.
            var time = item.Value + (int)TimeSpan.FromDays(daysLimit).TotalSeconds;
            if(PFExtension.GetTimestamp() > time ) 
            {
                keysToRem.Add(item.Key);
            }
        }

        foreach (var item in keysToRem)
        {
            friendsInviteLimit.Remove(item);
        }
    }

    /// <summary>
    /// The file layout is an Int32 count, then for each entry a length-prefixed string key followed
    /// by an Int32 value; ReadDicFromFile reads the same layout.
    /// </summary>
    public static void WriteDicToFile(Dictionary<string,int> dictionary, string path)
    {
        // With no entries nothing is written, so an existing file keeps its previous contents.
        if (dictionary.Count > 0)
        {
            using (Stream stream = File.OpenWrite(path))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(dictionary.Count);
                foreach (var item in dictionary)
                {
                    writer.Write(item.Key);
                    writer.Write(item.Value);
                }
            }
        }
        else
            Debug.Log("Friends limit dictionary is null");
    }

    /// <summary>
    /// File.OpenRead throws if the file does not exist. As a side effect, the table read from the
    /// file replaces friendsInviteLimit.
    /// </summary>
    public static Dictionary<string,int> ReadDicFromFile(string path)
    {
        Dictionary<string, int> friendsInvD = new Dictionary<string, int>();
        using (Stream stream = File.OpenRead(path))
        using (BinaryReader reader = new BinaryReader(stream))
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                int value = reader.ReadInt32();
                // The indexer is used, so a repeated key in the file keeps its last value instead
                // of throwing.
                friendsInvD[key] = value;
            }
        }

        friendsInviteLimit = friendsInvD;
        return friendsInvD;
    }
    #endregion
    #region Loading_friends
    //MARK: Loading_friends
    static System.Action friendsGetCallback;
    /// <summary>
    /// Each call overwrites any callback still pending from an earlier call, so only the latest
    /// caller is notified. The chain runs Get, OnAppFriendsDone, OnFriendsGet,
    /// GetFriendsInviteDone, then OnFriendsDone.
    /// </summary>
    public static void Get (bool update, System.Action callback)
    {
        DebugLogger.StepTracking("Authorization", $"FriendsManager.Get: update {update}, AreFriendsLoaded {AreFriendsLoaded}");
        friendsGetCallback = callback;
        // With nothing loaded, a cached answer is never returned, whatever the caller passed.
        if (!AreFriendsLoaded)
            update = true;
        if (!update && friendsList != null)
        {
            FirendsCallBack();
            return;
        }

        // The list is replaced before the network check, so an offline call leaves friendsList
        // empty and AreFriendsLoaded false.
        friendsList = new List<BaseFriendData>();
        if (!SettingsManager.IsSynchronized() || !DeviceInfo.IsNetworkAvailable())
        {
            FirendsCallBack();
            return;
        }

        // The first delegate starts the platform friends fetch; FirendsCallBack is passed as the
        // second, so the caller is still notified on that path.
        UserData.IsOnVirality(() => 
        {
            PlatformCurrent.GetFriends(OnAppFriendsDone);
        },
         FirendsCallBack);

    }

    /// <summary>
    /// The callback may be null, as LoadFriends passes null.
    /// </summary>
    static void FirendsCallBack()
    {
        if (friendsGetCallback != null)
            friendsGetCallback();
        // Clearing after the call keeps a later completion from invoking the same callback a
        // second time.
        friendsGetCallback = null;
    }

    /// <summary>
    /// Builds the platform friends list first, so that OnFriendsGet can merge it into the server
    /// contacts.
    /// </summary>
    static void OnAppFriendsDone(List<JToken> friends)
    {
        DebugLogger.StepTracking("Authorization", $"FriendsManager.OnAppFriendsDone: friends {friends.Count}");
        List<BaseFriendData> friendsTempList = new List<BaseFriendData>();

        if (friends.Count != 0 )
        { 

            for (int i = 0; i < friends.Count ; i++)
            {
                FriendData fr = new FriendData(friends[i]);
                friendsTempList.Add(fr);
                if (fr.SocialId != null && !friendsBySocialID.ContainsKey(fr.SocialId))
                    friendsBySocialID.Add(fr.SocialId, fr);
            }
        }
        appFriendsList = friendsTempList;
        // OnFriendsGet clears friendsBySocialID, so the index entries added above are dropped and
        // rebuilt there.
        RequestFriends.Get(OnFriendsGet);
    }

    /// <summary>
    /// Runs the response-parsing path on the built-in HackString as if the server had answered
    /// READY, without sending the request.
    /// </summary>
    public static void HackFriends()
    {
        OnFriendsGet(Request.ResponseStatus.READY, HackString);
    }

    static void OnFriendsGet(Request.ResponseStatus status, string result)
    {
        DebugLogger.StepTracking("Authorization", $"FriendsManager.OnFriendsGet: status {status}, result {result}");
        if (status == Request.ResponseStatus.ERROR)
        {
            Debug.Log(result);
            FirendsCallBack();
            return;
        }

        // Parsing throws on text that is not JSON. The exits below cover an error field, a missing
        // response, or missing data or contacts.
        JToken json = JToken.Parse(result)["response"];
        if (json == null || json["error"] != null)
        {
            FirendsCallBack();
            return;
        }

        if (json["data"] == null || json["data"]["contacts"] == null)
        {
            FirendsCallBack();
            return;
        }

        friendsOnLevel.Clear();
        friendsBySocialID.Clear();

        JArray friends = json["data"]["contacts"] as JArray;
        List<BaseFriendData> friendsTempList = new List<BaseFriendData>();
        List<BaseFriendData> friendsTempListForMerge = new List<BaseFriendData>();
        // This copy of the platform list is taken before appFriendsList is reassigned inside the
        // loop.
        friendsTempListForMerge.AddRange(appFriendsList);
        
        foreach (var friend in friends)
        {
            var cachedFriendData = new FriendData(friend);
            // Find returns null when no platform entry has the same SocialId, so ConcatFriends
            // then receives null.
            cachedFriendData.ConcatFriends(friendsTempListForMerge.Find (fr => fr.SocialId == cachedFriendData.SocialId) as FriendData);
            friendsTempList.Add(cachedFriendData);
            // appFriendsList ends up as the merged server list once there is at least one contact;
            // with an empty contacts array it keeps the platform list from OnAppFriendsDone.
            appFriendsList = friendsTempList;

            if (cachedFriendData.SocialId != null && !friendsBySocialID.ContainsKey(cachedFriendData.SocialId))
                friendsBySocialID.Add(cachedFriendData.SocialId, cachedFriendData);

            // GetByLevel returns a new list for an unseen level, and the assignment below stores
            // it. For two contacts at level 5, the first creates and stores the list and the
            // second appends to that same list.
            List<FriendData> list = GetByLevel(cachedFriendData.Level);
            list.Add(cachedFriendData);
            friendsOnLevel[cachedFriendData.Level] = list;
        }
        // The next step, GetFriendsInviteDone, adds the invitable friends to the social-ID index
        // without replacing entries already there.
        PlatformCurrent.GetFriendsInvite(GetFriendsInviteDone);
    }

    static void GetFriendsInviteDone(List<JToken> friends)
    {
        DebugLogger.StepTracking("Authorization", $"FriendsManager.GetFriendsInviteDone: friends {friends.Count}");
        List<BaseFriendData> nonAppFriendsTempList = new List<BaseFriendData>();

        if (friends.Count != 0)
        {
            for (int i = 0; i < friends.Count; i++)
            {
                FriendData fr = new FriendData(friends[i]);
                nonAppFriendsTempList.Add(fr);
                if (fr.SocialId != null && !friendsBySocialID.ContainsKey(fr.SocialId))
                    friendsBySocialID.Add(fr.SocialId, fr);
            }
        }
        nonAppFriendsList = nonAppFriendsTempList;
        OnFriendsDone();
    }

    /// <summary>
    /// This last step of the chain runs only when the server request and both platform fetches have
    /// completed.
    /// </summary>
    static void OnFriendsDone()
    {
        DebugLogger.StepTracking("Authorization", $"FriendsManager.OnFriendsDone");
        appFriends = appFriendsList.Count;
        nonAppFriends = nonAppFriendsList.Count;
        // friendsList was replaced by a new list in Get, so the app friends come first, followed
        // by the non-app friends.
        friendsList.AddRange(appFriendsList);
        friendsList.AddRange(nonAppFriendsList);
        // The friends in the game, whose scores the top and outrun requests ask for.
        pids = string.Join(",", appFriendsList.Select(f => f.SocialId));

        UserData.instance.InitializeViralityFriends(nonAppFriendsList, appFriendsList);
        FirendsCallBack();

    }

    #endregion

    /// <summary>
    /// Starts a full reload only when synchronized, online and nothing is loaded yet; it passes no
    /// callback.
    /// </summary>
    public static void LoadFriends()
    {
        if (SettingsManager.IsSynchronized() && DeviceInfo.IsNetworkAvailable() && !AreFriendsLoaded)
        {
            Get(true, null);
        }
    }

    public static List<FriendData> GetByLevel(int levelID)
    {
        List<FriendData> list;
        if (friendsOnLevel.TryGetValue(levelID, out list))
            return list;
        else
            return new List<FriendData>();
    }

    /// <summary>
    /// Returns the first friend in friendsList whose level is one less than the dotID of the
    /// player's current level item, or null. The cast assumes every entry is a FriendData, which
    /// holds for the lists this file builds.
    /// </summary>
    public static FriendData GetOutrunnedByLevelFriend()
    {
        foreach (BaseFriendData baseFriend in friendsList)
        {
            FriendData friend = (FriendData)baseFriend;
            int friendLevel = friend.Level;
            int levelFriendToBeat = LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID - 1;

            if (friendLevel == levelFriendToBeat)
                return friend;
        }
        return null;
    }

    public static BaseFriendData GetBySocialId(string socialId)
    {
        BaseFriendData friend;
        if (friendsBySocialID.TryGetValue(socialId, out friend))
            return friend;
        else
            return null;
    }

    /// <summary>
    /// Entries use the key "id" when SettingsManager.IsPlatform matches the checked platform and
    /// "uid" otherwise; CheckIsAppFriend applies the same rule.
    /// </summary>
    public static string[] GetAppFriendsSyncArray()
    {
        var tmp = new List<string>();
        foreach (var item in appFriendsForSync)
        {
            tmp.Add(item[SettingsManager.IsPlatform("vk") ? "id" : "uid"].ToString());
        }
        return tmp.ToArray();
    }

    /// <summary>
    /// Leaves appFriendsList, nonAppFriendsList, the counts, pids and the invite limits unchanged.
    /// AreFriendsLoaded becomes false, so the next Get refetches.
    /// </summary>
    public static void Clear()
    {
        friendsList.Clear();
        friendsOnLevel.Clear();
        friendsBySocialID.Clear();
    }


    /// <summary>
    /// Returns the first entry only if no entry's point is above score. For example, score 500 with
    /// points 400 and 300 returns topFriends[0], while points 600 and 300 return null. A null or
    /// empty array also gives null.
    /// </summary>
    public static JToken CheckIfBestOnLevel(int score, JArray topFriends)
    {
        if (topFriends == null)
            return null;
        int i = 0;
        foreach (var item in topFriends)
        {
            i++;
            JObject jObject = (JObject)item;
            // A missing or non-numeric point parses as 0, so it never beats a non-negative score.
            int.TryParse((string)jObject.GetValue("point"), out int ownerRecord);
            if (ownerRecord>score)
            {
                return null;
            }
        }
        return i == 0 ? null : topFriends[0];

    }

    public static bool CheckIsAppFriend(string friendSocialId)
    {
        return appFriendsForSync.Any(friend => friend[SettingsManager.IsPlatform("vk") ? "id" : "uid"].ToString() == friendSocialId);
    }

    /// <summary>
    /// A missing UserData or Controls instance counts as exceeded, which blocks sending.
    /// </summary>
    public static bool CheckRequestLimitExceeded()
    {
        if(UserData.instance == null || Controls.instance == null)
        {
            return true;
        }

        // CheckLocalTimestamp is called before sendRequestCount is read in the comparison below.
        UserData.instance.CheckLocalTimestamp();
        Debug.Log($"-== current request count = {UserData.instance.sendRequestCount}; limit = {Controls.instance.sendRequestLimit}");
        // The limit is reached at equality: a count of 5 with a limit of 5 shows the daily-limit
        // window and returns true.
        if (UserData.instance.sendRequestCount >= Controls.instance.sendRequestLimit)
        {
            Debug.Log("-== YOU EXCEEDED REQUEST DAILY LIMIT");
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("request-daily-limit-title", null), LocaleManager.instance.GetItem("request-daily-limit-description", null), null);
            return true;
        }
        return false;
    }

    #region Helpers

    /// <summary>
    /// Holds the comma-joined social IDs of the app friends, set in OnFriendsDone; it stays empty
    /// until a load completes.
    /// </summary>
    public static string pids = string.Empty;

    /// <summary>
    /// Canned contacts response in the same shape that OnFriendsGet expects, used only by
    /// HackFriends.
    /// </summary>
    const string HackString = "{\"response\":{\"data\":{\"contacts\":[" +
        "{\"level\":471,\"platform_avatar_info\":[{\"link\":\"https://avatars.example/u1001/50.jpg\",\"square\":1,\"size\":50},{\"link\":\"https://avatars.example/u1001/100.jpg\",\"square\":1,\"size\":100},{\"link\":\"https://avatars.example/u1001/200.jpg\",\"square\":1,\"size\":200},{\"link\":\"https://avatars.example/u1001/200_full.jpg\",\"square\":0,\"size\":200}],\"platform_first_name\":\"Test\",\"platform_id\":1001,\"platform_last_name\":\"Player One\",\"summary_stars\":1172,\"uid\":101,\"online\":\"\",\"mobile\":true,\"social\":false}," +
        "{\"level\":997,\"platform_avatar_info\":[{\"link\":\"https://avatars.example/u1002/50.jpg\",\"square\":1,\"size\":50},{\"link\":\"https://avatars.example/u1002/100.jpg\",\"square\":1,\"size\":100},{\"link\":\"https://avatars.example/u1002/200.jpg\",\"square\":1,\"size\":200},{\"link\":\"https://avatars.example/u1002/200_full.jpg\",\"square\":0,\"size\":200}],\"platform_first_name\":\"Test\",\"platform_id\":1002,\"platform_last_name\":\"Player Two\",\"summary_stars\":2758,\"uid\":102,\"online\":\"\",\"mobile\":true,\"social\":false}," +
        "{\"level\":394,\"platform_avatar_info\":[{\"link\":\"https://avatars.example/u1003/50.jpg\",\"square\":1,\"size\":50},{\"link\":\"https://avatars.example/u1003/100.jpg\",\"square\":1,\"size\":100},{\"link\":\"https://avatars.example/u1003/200.jpg\",\"square\":1,\"size\":200},{\"link\":\"https://avatars.example/u1003/200_full.jpg\",\"square\":0,\"size\":200}],\"platform_first_name\":\"Test\",\"platform_id\":1003,\"platform_last_name\":\"Player Three\",\"summary_stars\":1217,\"uid\":103,\"online\":\"\",\"mobile\":false,\"social\":false}," +
        "{\"level\":1,\"mobile\":false,\"platform_avatar_info\":[{\"link\":\"https://vk.com/images/camera_50.png\",\"square\":1,\"size\":50},{\"link\":\"https://vk.com/images/camera_100.png\",\"square\":1,\"size\":100},{\"link\":\"https://vk.com/images/camera_200.png\",\"square\":1,\"size\":200},{\"link\":\"https://vk.com/images/camera_200.png\",\"square\":0,\"size\":200}],\"platform_first_name\":\"Test\",\"platform_id\":1004,\"platform_last_name\":\"Player Four\",\"summary_stars\":127,\"uid\":104,\"online\":\"\",\"social\":false}" +
        "]},\"system\":{\"version\":440,\"time\":1440508227,\"memory\":6,\"generation\":0.11897,\"server\":\"dev\",\"production\":\"no\",\"language\":\"ru\"}}}";

    #endregion
}

/*
 * Builds analytics records as JSON objects for purchases, spends, level results, sessions,
 * tutorial steps, ads and free-to-pay steps, then either sends them at once or queues them. Queued
 * records go into the shared static array jarr, which AddToList caps at MAX_TABLES by dropping the
 * oldest entry. WriteToFile stores that array in a file and then resets it, and ReadFromFile loads
 * the default file back and blanks it. CheckFileReadAndSendLogs sends a file line by line, one
 * JSON array per line, and then blanks that file. Most builders return an empty object and record
 * nothing when Controls.instance.logAvailable is false, and many share AddDefaultFields and
 * AddUserIdAndSoft for the common device and user fields.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

public class LogTable
{
    /// <summary>
    /// Cap on queued records. When the array already holds 100, AddToList removes index 0 before
    /// adding, so the array keeps the 100 newest records.
    /// </summary>
    public const int MAX_TABLES = 100;

    /// <summary>
    /// Default file for WriteToFile, ReadFromFile and CleanupFile when they get no path. It is
    /// computed once, when the class is first used.
    /// </summary>
    private static string PATH = Application.persistentDataPath + "/LogTable.bin";

    /// <summary>
    /// Shared queue that AddToList fills and WriteToFile writes and replaces. ReadFromFile and
    /// CheckFileReadAndSendLogs declare locals with the same name, so they never read or change
    /// this field.
    /// </summary>
    public static JArray jarr = new JArray();
        
    /// <summary>
    /// Public static fields, not constants, so they can be reassigned at runtime. LogTable itself
    /// never reads any of them.
    /// </summary>
    public struct TransactionType
    {
        public static int CURRENCY2 = 2;
        public static int VIRALITY = 4;
        public static int BOOST = 55;
        public static int DAILY_BONUS = 63;
        public static int MARKET = 66;

        public static string LEVEL_LOSING = "fail";
        public static string LEVEL_START = "start";
        public static string LEVEL_COMPLETE = "complete";
    }

    public struct FreetopayStatus
    {
        public const string START = "start";
        public const string COMPLETE = "complete";
    }
    /// <summary>
    /// The check is &gt;= rather than ==, so one removal per add keeps the count at or below the
    /// cap. For example, 100 entries become 99 and then 100 again. Identical records are not
    /// merged.
    /// </summary>
    private static void AddToList(JObject table)
    {
        if (jarr.Count >= MAX_TABLES)
            jarr.RemoveAt(0);

        jarr.Add(table);
    }

    /// <summary>
    /// How it behaves depends on which arguments are given. With no arguments, it overwrites PATH
    /// with the queue. With text only, it overwrites PATH with that text. With path only, it
    /// overwrites that file with the queue. With both, it appends text to that file. Any exception
    /// is swallowed before the reset below, so a failed write keeps the queued records.
    /// </summary>
    public static void WriteToFile(string text = null, string path = null)
    {
        string pathNew = path ?? PATH;

        try
        {
            if (!File.Exists(pathNew))
            {
                // File.Create returns an open stream, and closing it at once releases the handle
                // before the write calls reopen the file.
                FileStream fs = File.Create(pathNew);
                fs.Close();
            }

            // Appending needs both arguments, so the default PATH is always overwritten and never
            // appended to.
            if (text != null && path != null)
            {
                File.AppendAllText(pathNew, text ?? jarr.ToString());
            }
            else
            {
                File.WriteAllText(pathNew, text ?? jarr.ToString());
            }

            // The buffer is emptied only after it was written itself; a caller's own text leaves
            // it for a later write or send.
            if (text == null)
                jarr = new JArray();
        }
        catch { }
    }

    /// <summary>
    /// Returns what was stored at PATH and blanks the file, so the same records are not read twice.
    /// A missing file gives an empty array. A parse or IO error also blanks the file and gives an
    /// empty array, so unreadable content is discarded.
    /// </summary>
    public static JArray ReadFromFile()
    {
        JArray jarr = new JArray();

        try
        {
            if (File.Exists(PATH))
            {
                jarr = JArray.Parse(File.ReadAllText(PATH));
                // After this call the records exist only in the returned array. The caller must
                // send them or store them again.
                LogTable.CleanupFile();
            }
        }
        catch
        {
            LogTable.CleanupFile();
        }

        return jarr;
    }

    /// <summary>
    /// Reads the file one line at a time and expects each line to be a complete JSON array. Every
    /// such array is passed to ActionsLogSend with true, where the other builders here pass false.
    /// Opening and reading the file are not inside a try, so an IO error there propagates to the
    /// caller.
    /// </summary>
    public static void CheckFileReadAndSendLogs(string path)
    {
        Debug.LogWarning("Checking file...");

        JArray jarr = new JArray();

        if (File.Exists(path))
        {
            using (StreamReader file = new StreamReader(path))
            {
                while (file.Peek() >= 0)
                {
                    var line = "";
                    line = file.ReadLine();

                    // An empty JArray serialises as "[]", which is exactly what CleanupFile
                    // writes, so a blanked file produces no send.
                    if (string.IsNullOrEmpty(line) || line == "[]")
                    {
                        continue;
                    }

                    try
                    {
                        // The catch also covers an exception thrown by ActionsLogSend, which is
                        // logged with the same wrong-format message, and the loop moves on to the
                        // next line.
                        jarr = JArray.Parse(line);
                        Main.instance.pfevents.ActionsLogSend(jarr, true);
                    }
                    catch (Exception)
                    {
                        Debug.LogWarning("Wrong json format. Current wrong string: " + line);
                    }
                }
            }

            // Runs after the using block has closed the reader, so the file is not held open when
            // it is overwritten. Lines that failed to parse are dropped along with the sent ones.
            CleanupFile(path);
        }
    }

    /// <summary>
    /// Overwrites the file with "[]" instead of deleting it, so later reads parse it as an empty
    /// array. A missing file stays missing, and any error is swallowed.
    /// </summary>
    public static void CleanupFile(string path = null)
    {
        string pathNew = path ?? PATH;

        try
        {
            if (File.Exists(pathNew))
            {
                File.WriteAllText(pathNew, new JArray().ToString());
            }
        }
        catch { }
    }

    /// <summary>
    /// A Delta of 0 is taken to mean there is no server offset, so local DateTime.Now is used.
    /// Otherwise the offset is added to the local timestamp, for example 1000 + 30 = 1030, and the
    /// sum is converted back to a date for the "date" and "creation" fields.
    /// </summary>
    private static System.DateTime GetCreationDate()
    {
        if (ServerTimestampHandler.Delta == 0)
            return System.DateTime.Now;

        var stamp = PFExtensions.PFExtension.GetTimestamp() + ServerTimestampHandler.Delta;
        var ret = PFExtensions.PFExtension.TimestampToDateTime(stamp);

        return ret;
    }

    /// <summary>
    /// Sent immediately through ActionsLogSend with false. It is neither queued nor returned.
    /// Fields are written as strings except level_id, which stays an int. objectType goes to
    /// transaction_id, objectID goes to shop_id, and type defaults to "market_buy".
    /// </summary>
    public static void AddTransactionBuy(int levelID, int objectType, int objectID, int amount, string type = null)
    {
        JObject jobj = new JObject();

        if (!Controls.instance.logAvailable) return;

        // Replace removes every occurrence of the prefix, not only a leading one. For example,
        // "iPhone OS 14.2" becomes "14.2". Strings with neither prefix pass through unchanged.
        string version = UnityEngine.SystemInfo.operatingSystem.Contains("iPhone OS ") ? UnityEngine.SystemInfo.operatingSystem.Replace("iPhone OS ", String.Empty) : 
                         UnityEngine.SystemInfo.operatingSystem.Contains("Android OS ") ? UnityEngine.SystemInfo.operatingSystem.Replace("Android OS ", String.Empty) : UnityEngine.SystemInfo.operatingSystem;

        CurrencyLibItem curSoft = CurrencyLibrary.instance.GetItem(2);

        List<string> boostTypes = new List<string>();
        List<string> boostAmount = new List<string>();
        
        int boostPriceTotal = 0;

        // Skips key 12. For every other key it adds the id and count to two parallel lists and
        // adds logPrice × count to the total. For example, {3:2, 12:5, 7:1} with logPrices 10 and
        // 40 gives ["3","7"], ["2","1"] and 60. Every other key needs a BoostLibrary item.
        foreach (KeyValuePair<int, int> kvp in UserData.instance.boosts)
        {
            if(kvp.Key.Equals(12))
            {
                continue;
            }
            boostTypes.Add(kvp.Key.ToString());
            boostAmount.Add(kvp.Value.ToString());

            BoostLibItem boostLibraryItem = BoostLibrary.instance.GetItem(kvp.Key);

            int boostPrice = boostLibraryItem.logPrice;
            boostPriceTotal += (boostPrice * kvp.Value);
        }

        jobj.Add("table", "actions");

        jobj.Add("level_id", levelID);


        jobj.Add("shop_id", objectID.ToString());
        jobj.Add("transaction_id", objectType.ToString());
        jobj.Add("amount", amount.ToString());
        jobj.Add("type", type ?? "market_buy");

        jobj.Add("paid", "server::user.paid");

        jobj.Add("platform_id", Garmerel.Native.Crossplatform.SharedPrefs.UniqueId);

        jobj.Add("social_id", UserData.instance.socialID);

        jobj.Add("session_id", UserData.instance.SessionID);
        jobj.Add("country", UserData.instance.country);

        jobj.Add("lang", Application.systemLanguage.ToString());
        jobj.Add("device", SystemInfo.deviceModel);
        jobj.Add("os_version", version);
        jobj.Add("client_version", UnityEngine.Application.version);

        jobj.Add("sex", UserData.instance.sex);
        jobj.Add("age", UserData.instance.age.ToString());
        // Multiplying by 1000L makes the product a long, so values such as 1,600,000,000 × 1000 do
        // not overflow int. The result is on the same ×1000 scale as the millisecond "stamp".
        jobj.Add("register_stamp", (UserData.instance.RegisterTime * 1000L).ToString());
        jobj.Add("city", UserData.instance.city);

        jobj.Add("stamp", PFExtensions.PFExtension.GetTimestampInMilliseconds().ToString());
        jobj.Add("duration", UserData.instance.SessionDuration);
        jobj.Add("soft", UserData.instance.money.GetCount(curSoft).ToString());

        jobj.Add("boost_count", new JArray(boostTypes));
        jobj.Add("boost_amount", new JArray(boostAmount));
        jobj.Add("boost_price", boostPriceTotal.ToString());

        Debug.Log("LOG: " + jobj["table"]);

        Main.instance.pfevents.ActionsLogSend(new JArray(jobj), false);
    }

    /// <summary>
    /// Queued through AddToList rather than sent, and also returned to the caller. objectID is
    /// written as boost_id.
    /// </summary>
    public static JObject AddTransactionGifts(int objectType, int objectID, int amount)
    {
        JObject jobj = new JObject();

        if (!Controls.instance.logAvailable) return jobj;

        jobj.Add("table", "actions");
        // JObject.Add throws on a duplicate key, so a caller must not add again any key that
        // AddDefaultFields or AddUserIdAndSoft has already written.
        AddDefaultFields(ref jobj);
        AddUserIdAndSoft(ref jobj);

        jobj.Add("level_id", UserData.instance.levelStatistics.currentLevel.ToString());
        jobj.Add("paid", "server::user.paid");
        jobj.Add("transaction_id", objectType.ToString());
        jobj.Add("boost_id", objectID.ToString());
        jobj.Add("amount", amount.ToString());
        jobj.Add("date", GetCreationDate().ToString("yyyy-MM-dd"));

        AddToList(jobj);

        Debug.Log("LOG: " + jobj["table"]);

        return jobj;
    }

    /// <summary>
    /// Queued and returned. It writes levelID, status, points, turns and stars, plus the level's
    /// dot_id from LevelLibrary, which must contain levelID.
    /// </summary>
    public static JObject AddTransactionLevel(int levelID, bool useBoost, bool useTurns, int turns, string status, int starsCount, int earnedPoints, int levelTime, Match3 matchSelf, Match3 matchAll)
    {
        JObject jobj = new JObject();

        if (!Controls.instance.logAvailable) return jobj;

        LevelLibItem levelObj = LevelLibrary.instance.GetItem(levelID);

        var orient = string.Empty;
        // Both portrait orientations map to "vertical". Every other value, including landscape and
        // auto rotation, maps to "horizontal".
        if(Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            orient = "vertical";
        }
        else
        {
            orient = "horizontal";
        }

        jobj.Add("table", "actions");
        AddDefaultFields(ref jobj);
        AddUserIdAndSoft(ref jobj);

        jobj.Add("type", "level");

        jobj.Add("level_id", levelID.ToString());
        jobj.Add("dot_id", levelObj.dotID.ToString());
        jobj.Add("status", status);
        jobj.Add("points", earnedPoints.ToString());
        jobj.Add("turns", turns.ToString());
        jobj.Add("stars", starsCount.ToString());

        jobj.Add("register_stamp", (UserData.instance.RegisterTime * 1000L).ToString());

        jobj.Add("paid", "server::user.paid");
        jobj.Add("date", GetCreationDate().ToString("yyyy-MM-dd"));

        jobj.Add("orient", orient);

        AddToList(jobj);

        Debug.Log("LOGLevel: " + jobj["table"]);
        return jobj;
    }

    /// <summary>
    /// Sent immediately like AddTransactionBuy. dot_id comes from the current level in
    /// levelStatistics while level_id comes from the argument, so the two can refer to different
    /// levels.
    /// </summary>
    public static void AddTransactionSpend(int levelID, int objectID)
    {
        var jobj = new JObject();

        if (!Controls.instance.logAvailable) return;

        string version = UnityEngine.SystemInfo.operatingSystem.Contains("iPhone OS ") ? UnityEngine.SystemInfo.operatingSystem.Replace("iPhone OS ", String.Empty) :
                         UnityEngine.SystemInfo.operatingSystem.Contains("Android OS ") ? UnityEngine.SystemInfo.operatingSystem.Replace("Android OS ", String.Empty) : UnityEngine.SystemInfo.operatingSystem;

        CurrencyLibItem curSoft = CurrencyLibrary.instance.GetItem(2);

        string soft = UserData.instance.money.GetCount(curSoft).ToString();

        List<string> boostTypes = new List<string>();
        List<string> boostAmount = new List<string>();

        int boostPriceTotal = 0;

        foreach (KeyValuePair<int, int> kvp in UserData.instance.boosts)
        {
            if (kvp.Key.Equals(12))
            {
                continue;
            }
            boostTypes.Add(kvp.Key.ToString());
            boostAmount.Add(kvp.Value.ToString());

            BoostLibItem boostLibraryItem = BoostLibrary.instance.GetItem(kvp.Key);

            int boostPrice = boostLibraryItem.logPrice;
            boostPriceTotal += (boostPrice * kvp.Value);
        }

        jobj.Add("table", "actions");
        jobj.Add("dot_id", LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID.ToString());
        jobj.Add("boost_id", objectID.ToString());
        jobj.Add("paid", "server::user.paid");
        jobj.Add("level_id", levelID);
        jobj.Add("type", "boost_spend");

        jobj.Add("platform_id", Garmerel.Native.Crossplatform.SharedPrefs.UniqueId);

        jobj.Add("social_id", UserData.instance.socialID);

        jobj.Add("session_id", UserData.instance.SessionID);
        jobj.Add("country", UserData.instance.country);

        jobj.Add("lang", Application.systemLanguage.ToString());
        jobj.Add("device", SystemInfo.deviceModel);
        jobj.Add("os_version", version);
        jobj.Add("client_version", UnityEngine.Application.version);

        jobj.Add("sex", UserData.instance.sex);
        jobj.Add("age", UserData.instance.age.ToString());
        jobj.Add("register_stamp", (UserData.instance.RegisterTime * 1000L).ToString());
        jobj.Add("city", UserData.instance.city);

        jobj.Add("stamp", PFExtensions.PFExtension.GetTimestampInMilliseconds().ToString());
        jobj.Add("duration", UserData.instance.SessionDuration);
        jobj.Add("soft", UserData.instance.money.GetCount(curSoft).ToString());

        jobj.Add("boost_count", new JArray(boostTypes));
        jobj.Add("boost_amount", new JArray(boostAmount));
        jobj.Add("boost_price", boostPriceTotal.ToString());

        Debug.Log("LOG: " + jobj["table"]);
        Main.instance.pfevents.ActionsLogSend(new JArray(jobj), false);
    }

    /// <summary>
    /// Queued as a "virality_click" record. objectType is written as virality_type, objectID as
    /// virality_id, and toPID as to_pid.
    /// </summary>
    public static JObject AddTransactionPlatformAction(int objectID, bool appUser, string fromPID, string toPID, string objectType)
    {
        JObject jobj = new JObject();

        if (!Controls.instance.logAvailable) return jobj;

        jobj.Add("table", "actions");
        AddDefaultFields(ref jobj);
        AddUserIdAndSoft(ref jobj);

        jobj.Add("level_id", UserData.instance.levelStatistics.currentLevel.ToString());
        jobj.Add("dot_id", LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID.ToString());

        jobj.Add("paid", "server::user.paid");

        jobj.Add("virality_type", objectType);
        jobj.Add("virality_id", objectID.ToString());

        jobj.Add("to_pid", toPID);

        jobj.Add("date", GetCreationDate().ToString("yyyy-MM-dd"));

        jobj.Add("type", "virality_click");

        AddToList(jobj);

        Debug.Log("LOG: " + jobj["table"] + " type: " + jobj["type"]);
        return jobj;
    }

    /// <summary>
    /// The only builder that also tolerates a null Controls.instance and returns an empty object in
    /// that case.
    /// </summary>
    public static JObject AddUser()
    {
        JObject jobj = new JObject();

        if (Controls.instance == null || !Controls.instance.logAvailable) return jobj;

        jobj.Add("table", "actions");
        AddDefaultFields(ref jobj);
        AddUserIdAndSoft(ref jobj);

        jobj.Add("level_id", UserData.instance.levelStatistics.currentLevel.ToString());
        jobj.Add("dot_id", LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID.ToString());

        jobj.Add("paid", "server::user.paid");

        int boostCount = 0;
        int boostPriceTotal = 0;
        // Writes keys boost1 to boost30 every time. An id with no library item, or one the user
        // does not own, gets "0".
        for (int i = 1; i <= 30; i++)
        {
            int count = 0;

            BoostLibItem boost = BoostLibrary.instance.GetItem(i);

            if (boost != null)
            {
                // TryGetValue sets count to 0 when the user has no entry for this boost.
                UserData.instance.boosts.TryGetValue(boost.id, out count);
                boostCount += count;

                MarketLibItem marketBoost = MarketLibrary.instance.GetItemByBoost(boost.id);

                if(marketBoost != null)
                    boostPriceTotal += marketBoost.price.count * count;
            }

            jobj.Add("boost" + i, count.ToString());
        }

        jobj.Add("register", "server::user.creation");

        jobj.Add("date", GetCreationDate().ToString("yyyy-MM-dd"));

        AddToList(jobj);

        Debug.Log("LOG: " + jobj["table"]);
        return jobj;
    }

    /// <summary>
    /// Writes to a separate table with only user_id, status and a creation time that includes
    /// hours, minutes and seconds. It skips AddDefaultFields.
    /// </summary>
    public static JObject AddFreetopay(string status)
    {
        JObject jobj = new JObject();

        if (!Controls.instance.logAvailable) return jobj;

        jobj.Add("table", "log_freetopay");

        jobj.Add("user_id", UserData.instance.outerId);

        jobj.Add("status", status);

        jobj.Add("creation", GetCreationDate().ToString("yyyy-MM-dd HH:mm:ss"));

        AddToList(jobj);

        Debug.Log("LOG: " + jobj["table"]);
        return jobj;
    }

    /// <summary>
    /// Adds the shared device, session and user fields. Here stamp is added as a number, while
    /// AddTransactionBuy, AddTransactionSpend and AddSessionData write their own stamp as a string.
    /// </summary>
    private static void AddDefaultFields(ref JObject jobj)
    {
        jobj.Add("stamp", PFExtensions.PFExtension.GetTimestampInMilliseconds());

        jobj.Add("project", "indikot");
        jobj.Add("platform", Garmerel.Native.Crossplatform.DeviceInfo.Platform);
        jobj.Add("platform_id", Garmerel.Native.Crossplatform.SharedPrefs.UniqueId);

        jobj.Add("session_id", UserData.instance.SessionID);

        jobj.Add("country", UserData.instance.country);

        jobj.Add("sex", UserData.instance.sex);

        jobj.Add("social_id", UserData.instance.socialID);
        jobj.Add("age", UserData.instance.age);
        jobj.Add("register_ref", string.Empty);

        jobj.Add("session_ref", string.Empty);
        jobj.Add("payments_amount", UserData.instance.PaymentsAmount);
        jobj.Add("payments_count", UserData.instance.PaymentsCount);
        jobj.Add("level", UserData.instance.levelStatistics.currentLevel.ToString());

        jobj.Add("lang", Garmerel.Native.Crossplatform.DeviceInfo.SystemLanguage);
        jobj.Add("device", UnityEngine.SystemInfo.deviceModel);
        // Reduces the OS name to its family: any string containing "iPhone" becomes "iPhone OS",
        // any containing "Android" becomes "Android OS", and anything else is kept whole.
        jobj.Add("os", UnityEngine.SystemInfo.operatingSystem.Contains("iPhone") ? "iPhone OS" : UnityEngine.SystemInfo.operatingSystem.Contains("Android") ? "Android OS" : UnityEngine.SystemInfo.operatingSystem);

        string version = UnityEngine.SystemInfo.operatingSystem.Contains("iPhone OS ") ? UnityEngine.SystemInfo.operatingSystem.Replace("iPhone OS ", String.Empty) : 
                         UnityEngine.SystemInfo.operatingSystem.Contains("Android OS ") ? UnityEngine.SystemInfo.operatingSystem.Replace("Android OS ", String.Empty) : 
                                                                                          UnityEngine.SystemInfo.operatingSystem;

        jobj.Add("os_version", version);
        jobj.Add("resolution", UnityEngine.Screen.currentResolution.width + "x" + UnityEngine.Screen.currentResolution.height);
        jobj.Add("runtime_version", UnityEngine.Application.unityVersion);
        jobj.Add("client_version", UnityEngine.Application.version);
    }

    /// <summary>
    /// Adds outerId as user_id and the balance of currency item 2 as the soft field, written as a
    /// string.
    /// </summary>
    private static void AddUserIdAndSoft(ref JObject jobj)
    {
        CurrencyLibItem curSoft = CurrencyLibrary.instance.GetItem(2);
        var softBalance = UserData.instance.money.GetCount(curSoft).ToString();

        jobj.Add("user_id", UserData.instance.outerId);
        jobj.Add("soft", softBalance);
    }

    /// <summary>
    /// Has no logAvailable check and neither queues nor sends the record. It returns a one-element
    /// array for the caller to send. Its level field is iLastLevelOpenedFromMap rather than the
    /// current level.
    /// </summary>
    public static JArray AddSessionData()
    {
        JObject jobj = new JObject();
        string version = UnityEngine.SystemInfo.operatingSystem.Contains("iPhone OS ") ? UnityEngine.SystemInfo.operatingSystem.Replace("iPhone OS ", String.Empty) :
                         UnityEngine.SystemInfo.operatingSystem.Contains("Android OS ") ? UnityEngine.SystemInfo.operatingSystem.Replace("Android OS ", String.Empty) : UnityEngine.SystemInfo.operatingSystem;

        CurrencyLibItem curSoft = CurrencyLibrary.instance.GetItem(2);

        List<string> boostTypes = new List<string>();
        List<string> boostAmount = new List<string>();

        int boostPriceTotal = 0;

        foreach (KeyValuePair<int, int> kvp in UserData.instance.boosts)
        {
            if (kvp.Key.Equals(12))
            {
                continue;
            }
            boostTypes.Add(kvp.Key.ToString());
            boostAmount.Add(kvp.Value.ToString());

            BoostLibItem boostLibraryItem = BoostLibrary.instance.GetItem(kvp.Key);

            int boostPrice = boostLibraryItem.logPrice;
            boostPriceTotal += (boostPrice * kvp.Value);
        }

        jobj.Add("table", "sessions");

        jobj.Add("platform_id", Garmerel.Native.Crossplatform.SharedPrefs.UniqueId);

        jobj.Add("social_id", UserData.instance.socialID);

        jobj.Add("session_id", UserData.instance.SessionID);
        jobj.Add("country", UserData.instance.country);

        jobj.Add("lang", UnityEngine.Application.systemLanguage.ToString());
        jobj.Add("device", UnityEngine.SystemInfo.deviceModel);
        jobj.Add("os_version", version);
        jobj.Add("client_version", UnityEngine.Application.version);

        jobj.Add("sex", UserData.instance.sex);
        jobj.Add("age", UserData.instance.age.ToString());
        jobj.Add("register_stamp", (UserData.instance.RegisterTime * 1000L).ToString());
        jobj.Add("city", UserData.instance.city);

        jobj.Add("stamp", PFExtensions.PFExtension.GetTimestampInMilliseconds().ToString());
        jobj.Add("duration", UserData.instance.SessionDuration);
        jobj.Add("soft", UserData.instance.money.GetCount(curSoft).ToString());

        jobj.Add("boost_count", new JArray(boostTypes));
        jobj.Add("boost_amount", new JArray(boostAmount));
        jobj.Add("boost_price", boostPriceTotal.ToString());

        jobj.Add("level", UserData.instance.iLastLevelOpenedFromMap);

        return new JArray(jobj);
    }

    /// <summary>
    /// Queued "shop_click_button" record with the same registration stamp, date and orientation
    /// fields as the level record.
    /// </summary>
    public static JObject AddTransactionMarketClick()
    {
        JObject jobj = new JObject();


        if (!Controls.instance.logAvailable) return jobj;

        var orient = string.Empty;
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            orient = "vertical";
        }
        else
        {
            orient = "horizontal";
        }

        jobj.Add("table", "actions");
        AddDefaultFields(ref jobj);
        AddUserIdAndSoft(ref jobj);

        jobj.Add("type", "shop_click_button");

        jobj.Add("register_stamp", (UserData.instance.RegisterTime * 1000L).ToString());

        jobj.Add("date", GetCreationDate().ToString("yyyy-MM-dd"));

        jobj.Add("orient", orient);

        AddToList(jobj);

        Debug.Log("LOGLevel: " + jobj["table"] + " type: " + jobj["type"]);
        return jobj;
    }

    /// <summary>
    /// The step builder below takes a plain int, so a value from this enum must be cast when passed
    /// in.
    /// </summary>
    public enum BulbulatorStepType
    {
        AUTHORISED = 1,
        GET = 2,
        SHARE_SUCCESS = 3,
        RATE_APP_LOW = 4
    }

    public static JObject AddTransactionBulbulatorStepClick(int step)
    {
        JObject jobj = new JObject();


        if (!Controls.instance.logAvailable) return jobj;

        var orient = string.Empty;
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            orient = "vertical";
        }
        else
        {
            orient = "horizontal";
        }

        jobj.Add("table", "actions");
        AddDefaultFields(ref jobj);
        AddUserIdAndSoft(ref jobj);

        jobj.Add("type", "bulb");
        // step_id is added as an int here, while AddTransactionTutorialStep writes its step_id as
        // a string.
        jobj.Add("step_id", step);

        jobj.Add("register_stamp", (UserData.instance.RegisterTime * 1000L).ToString());

        jobj.Add("date", GetCreationDate().ToString("yyyy-MM-dd"));

        jobj.Add("orient", orient);

        AddToList(jobj);

        Debug.Log("LOGLevel: " + jobj["table"] + " type: " + jobj["type"]);
        return jobj;
    }

    /// <summary>
    /// Queued "shown_ads" record. Unlike the click and tutorial builders, it adds no date,
    /// orientation or registration stamp.
    /// </summary>
    public static JObject AddTransactionVideoAdsStepDone(int step)
    {
        JObject jobj = new JObject();


        if (!Controls.instance.logAvailable) return jobj;

        jobj.Add("table", "actions");
        AddDefaultFields(ref jobj);
        AddUserIdAndSoft(ref jobj);

        jobj.Add("type", "shown_ads");
        jobj.Add("step_id", step);
        AddToList(jobj);

        Debug.Log("VideoAdsStep: " + jobj["table"] + " type: " + jobj["type"]);
        return jobj;
    }

    /// <summary>
    /// Queued "shown_ads_click_button" record with only the default and user fields plus type.
    /// </summary>
    public static JObject AddTransactionVideoAdsPlayClick()
    {
        JObject jobj = new JObject();


        if (!Controls.instance.logAvailable) return jobj;

        jobj.Add("table", "actions");
        AddDefaultFields(ref jobj);
        AddUserIdAndSoft(ref jobj);

        jobj.Add("type", "shown_ads_click_button");
        AddToList(jobj);

        Debug.Log("VideoAdsPlayClick: " + jobj["table"] + " type: " + jobj["type"]);
        return jobj;
    }

    /// <summary>
    /// Queued "tutorial" record. Both step numbers are stored as strings, along with the date and
    /// orientation.
    /// </summary>
    public static JObject AddTransactionTutorialStep(int step, int subStep)
    {
        JObject jobj = new JObject();


        if (!Controls.instance.logAvailable) return jobj;

        var orient = string.Empty;
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            orient = "vertical";
        }
        else
        {
            orient = "horizontal";
        }

        jobj.Add("table", "actions");
        AddDefaultFields(ref jobj);
        AddUserIdAndSoft(ref jobj);

        jobj.Add("type", "tutorial");
        jobj.Add("step_id", step.ToString());
        jobj.Add("substep_id", subStep.ToString());

        jobj.Add("register_stamp", (UserData.instance.RegisterTime * 1000L).ToString());

        jobj.Add("date", GetCreationDate().ToString("yyyy-MM-dd"));

        jobj.Add("orient", orient);

        AddToList(jobj);

        Debug.Log("LOGLevel: " + jobj["table"] + " type: " + jobj["type"]);
        return jobj;
    }
}

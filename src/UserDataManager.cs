using System;
using Newtonsoft.Json.Linq;
using PFExtensions;
using UnityEngine;

/// <summary>
/// The device store of UserData saves: one JSON string in PlayerPrefs per account, under the key
/// "platform_socialId" (for example "local_0"). The normal save, the cloud restore and the next
/// load all use the key of the current account.
/// </summary>
public static class UserDataManager
{
    public static string CurrentPlatform
    {
        get { return SettingsManager.GetPlatform() + "_" + SettingsManager.GetId(); }
    }

    public static bool HasLocalCopy
    {
        get { return PlayerPrefs.HasKey(CurrentPlatform); }
    }

    /// <summary>
    /// Null when this account has no save on the device.
    /// </summary>
    public static string GetUserData()
    {
        return HasLocalCopy ? PlayerPrefs.GetString(CurrentPlatform) : null;
    }

    public static void SetUserData(string json)
    {
        PlayerPrefs.SetString(CurrentPlatform, json);
        PlayerPrefs.Save();
    }

    public static int GetMoneyToAuthorizeFromJson(string platform, string socialId)
    {
        JObject save = GetSave(platform, socialId);
        if (save == null || save["money"] == null || save["money"]["currency2"] == null)
            return 0;
        return Convert.ToInt32(save["money"]["currency2"]);
    }

    /// <summary>
    /// The saved results of that account, plus this session's results not yet confirmed by the
    /// server when it is the current account (the save of a just-won level may land later).
    /// </summary>
    public static string GetLevelStatisticToAuthorizeFromJson(string platform, string socialId)
    {
        LevelStatisticsData statistics = GetLevelStatistics(platform, socialId);
        if (platform + "_" + socialId == CurrentPlatform)
        {
            foreach (var pending in UserData.instance.levelStatistics.levelsForSynchronize)
                statistics.dict[pending.Key] = pending.Value;
        }
        return statistics.ToAuthorizeJson();
    }

    public static string GetCurrentLevel(string platform, string socialId)
    {
        return GetLevelStatistics(platform, socialId).currentLevel.ToString();
    }

    /// <summary>
    /// Freebies (videos, asking friends, mail) open once the account is
    /// Controls.registerDateForFreebie days old.
    /// </summary>
    public static bool CheckFreebieRegisterDate()
    {
        long registered = UserData.instance.RegisterTime;
        // RegisterTime is in milliseconds when set on this device and in seconds from the server.
        if (registered > 100000000000L)
            registered /= 1000;
        return PFExtension.GetTimestamp() - registered >= Controls.instance.registerDateForFreebie * 86400L;
    }

    private static LevelStatisticsData GetLevelStatistics(string platform, string socialId)
    {
        LevelStatisticsData statistics = new LevelStatisticsData();
        JObject save = GetSave(platform, socialId);
        if (save != null)
            statistics.LoadFromSave(save["levelStatistics"]);
        return statistics;
    }

    private static JObject GetSave(string platform, string socialId)
    {
        string key = platform + "_" + socialId;
        if (!PlayerPrefs.HasKey(key))
            return null;
        try
        {
            return JObject.Parse(PlayerPrefs.GetString(key));
        }
        catch (Exception e)
        {
            Debug.LogWarning("UserDataManager: unreadable save " + key + ": " + e.Message);
            return null;
        }
    }
}

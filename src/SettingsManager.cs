/*
 * Stores app settings as a text block of "name value" lines ending in CRLF, kept under the
 * PlayerPrefs key "Settings". Each public setter writes its line through SetSettingValue and then
 * updates a static cache. Each getter returns its cache unless the cache holds its unset marker
 * (empty string or −1), and otherwise reads the block and parses the value. Reads try PlayerPrefs
 * first, then a file under the persistent data path; if neither exists, a default block is saved
 * to PlayerPrefs. Flags are stored as "true"/"false", music and sound as "1"/"0", and orientation
 * as the enum's integer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// The member names are the keys written into the block through ToString. Renaming a member
    /// changes its key, and lines already stored under the old name stop matching.
    /// </summary>
    public enum Settings
    {
        platform = 0,
        id = 1,
        uid = 2,
        synchronizedAccount = 3,
        isSynchronized = 4,
        lang = 5,
        musicEnabled = 6,
        soundEnabled = 7,
        libraryVersion = 8,
        firstRunCompleted = 9,
        moneyMultiplicationCompleted = 10,
        serverApplicationVersion = 11,
        screenOrientation = 12,
    }

    /// <summary>
    /// An empty string or −1 means a value has not been loaded yet. IsOrientationLocked treats
    /// ScreenOrientation.Unknown the same way.
    /// </summary>
    private static string _platform = string.Empty;
    private static string _id = string.Empty;
    private static string _uid = string.Empty;
    private static string _synchronizedAccount = string.Empty;
    private static int _isSynchronized = -1;
    private static string _language = string.Empty;
    private static int _musicEnabled = -1;
    private static int _soundEnabled = -1;
    private static string _libVer = string.Empty;
    private static int _firstRunCompleted = -1;
    private static int _moneyMultiplicationCompleted = -1;
    private static string _appVer = string.Empty;
    private static ScreenOrientation _screenOrientation;

    private static string GetSettingValue(Settings settingName)
    {
        // Worked example: the line "lang en" yields "en". A missing setting gives an empty line,
        // which splits into one part and yields an empty string.
        return ParseSettingValue(GetSettingData(settingName));
    }

    /// <summary>
    /// Replaces the first line whose name matches, or appends a new line. The whole block is then
    /// written back. If reading throws, the error is logged and the stored block is left as it is.
    /// </summary>
    private static void SetSettingValue(Settings settingName, string settingValue)
    {
        List<string> settings = new List<string>();
        try
        {
            settings = GetSettingsFileContentsSplit();
        }
        catch (Exception e)
        {
            // The public setter still assigns its cache after this early return.
            Debug.LogException(e);
            return;
        }

        int settingCount = settings.Count;
        int count = 0;
        // After the loop, count is the index of the first match, or the number of lines when
        // nothing matched. Worked example: the default block has 12 lines and no uid line, so the
        // first SetUid ends with count 12 and appends.
        foreach (var setting in settings)
        {
            var settingNameFromTest = ParseSettingName(setting);
            if (settingNameFromTest == settingName.ToString())
            {
                // The enum member concatenates through its name, giving lines such as "lang en".
                settings[count] = settingName + " " + settingValue;
                break;
            }
            count++;
        }
        if (count == settingCount)
        {
            settings.Add(settingName + " " + settingValue);
        }

        //Concat to string
        string newSettings = ConcatSettings(settings);
        SetSettingsFileContents(newSettings);
    }

    private static string GetSettingsFilePath()
    {
        return FileManager.GetPersistentDataPath() + "/Settings";
    }

    private static string GetSettingsFileContents()
    {
        string settingsFileContents;

        // Once the PlayerPrefs key exists, the file is no longer read; writes only ever go to
        // PlayerPrefs.
        if (PlayerPrefs.HasKey("Settings"))
        {
            settingsFileContents = PlayerPrefs.GetString("Settings");
        }
        else if (FileManager.GetFileExists(GetSettingsFilePath()))
        {
            settingsFileContents = FileManager.GetFileContents(GetSettingsFilePath());
        }
        else
        {
            // The default block has no uid line, and orientation is stored as 0.
            List<string> settings = new List<string>()
            {
                Settings.platform + " local",
                Settings.id + " 0",
                Settings.synchronizedAccount + " local_0",
                Settings.isSynchronized + " false",
                Settings.lang + " " + Main.GetApplicationSystemLanguage(),
                Settings.musicEnabled + " 1",
                Settings.soundEnabled + " 1",
                Settings.libraryVersion + " 0",
                Settings.firstRunCompleted + " false",
                Settings.moneyMultiplicationCompleted + " false",
                Settings.serverApplicationVersion + " 0",
                Settings.screenOrientation + " " + 0
            };
            PlayerPrefs.SetString("Settings" , ConcatSettings(settings));
            PlayerPrefs.Save();
            // The recursive call now takes the PlayerPrefs branch and returns the block that was
            // just saved.
            return GetSettingsFileContents();
        }

        return settingsFileContents;
    }

    private static void SetSettingsFileContents(string settingsFileContents)
    {
        PlayerPrefs.SetString("Settings", settingsFileContents);
        PlayerPrefs.Save();
    }

    private static string GetSettingData(Settings settingName)
    {
        // Returns the whole first line whose name matches, or an empty string when none does.
        List<string> settings = GetSettingsFileContentsSplit();

        foreach (string setting in settings)
        {
            var settingNameFromTest = ParseSettingName(setting);
            if (settingNameFromTest == settingName.ToString())
            {
                return setting;
            }
        }

        return string.Empty;
    }

    private static List<string> GetSettingsFileContentsSplit()
    {
        string fileContents = GetSettingsFileContents();
        // Splitting on both CR and LF leaves empty entries between them, which the loop drops.
        // Worked example: "a 1\r\nb 2\r\n" becomes "a 1" and "b 2".
        string[] splitString = fileContents.Split(new char[] { '\r', '\n' });
        List<string> settings = new List<string>(splitString);
        List<string> newSettings = new List<string>();

        foreach (string setting in settings)
        {
            if(setting != string.Empty)
                newSettings.Add(setting);
        }

        return newSettings;
    }

    private static List<string> SplitSettingData(string settingData)
    {
        // The line is split on single spaces, so a value containing a space yields more than two
        // parts.
        string[] splitSettingData = settingData.Split(' ');
        List<string> settinList = new List<string>(splitSettingData);
        return settinList;
    }

    private static string ParseSettingName(string settingData)
    {
        var settingParams = SplitSettingData(settingData);
        return settingParams[0];
    }

    private static string ParseSettingValue(string settingData)
    {
        var settinList = SplitSettingData(settingData);
        // Only a line with exactly two parts has a value. "lang" on its own, or "x a b", yields an
        // empty string.
        return settinList.Count == 2 ? settinList[1] : String.Empty;
    }

    private static string ConcatSettings(List<string> settings)
    {
        string result = string.Empty;
        foreach (string setting in settings)
        {
            // Every line, the last one included, ends with CRLF.
            result += setting + "\r\n";
        }
        return result;
    }

    //Methods
    public static void SetPlatform(string platformName)
    {
        SetSettingValue(Settings.platform, platformName);
        _platform = platformName;
    }

    public static void SetId(string idName)
    {
        SetSettingValue(Settings.id, idName);
        _id = idName;
    }

    public static void SetUid(string uidName)
    {
        SetSettingValue(Settings.uid, uidName);
        _uid = uidName;
    }

    public static void SetSynchronizedAccount(string account)
    {
        SetSettingValue(Settings.synchronizedAccount, account);
        _synchronizedAccount = account;
    }

    public static void SetSynchronized(bool isAuth)
    {
        SetSettingValue(Settings.isSynchronized, isAuth ? "true" : "false");
        _isSynchronized = isAuth ? 1 : 0;
    }

    public static void SetLanguage(string language)
    {
        SetSettingValue(Settings.lang, language);
        _language = language;
    }

    public static void SetSound(bool isOn)
    {
        SetSettingValue(Settings.soundEnabled, isOn ? "1" : "0");
        _soundEnabled = isOn ? 1 : 0;
    }

    public static void SetMusic(bool isOn)
    {
        SetSettingValue(Settings.musicEnabled, isOn ? "1" : "0");
        _musicEnabled = isOn ? 1 : 0;
    }

    public static void SetScreenOrientation(ScreenOrientation screenOrientation)
    {
        SetSettingValue(Settings.screenOrientation, ((int) screenOrientation).ToString());
        // The enum is stored as its integer, which GetScreenOrientationFromSave parses back.
        _screenOrientation = screenOrientation;
    }

    public static void SetLibraryVersion(string version)
    {
        SetSettingValue(Settings.libraryVersion, version);
        _libVer = version;
    }

    public static void SetFirstRunCompleted(bool isComplete)
    {
        SetSettingValue(Settings.firstRunCompleted, isComplete ? "true" : "false");
        _firstRunCompleted = isComplete ? 1 : 0;
    }

    public static void SetMoneyMultiplicationCompleted(bool isComplete)
    {
        SetSettingValue(Settings.moneyMultiplicationCompleted, isComplete ? "true" : "false");
        _moneyMultiplicationCompleted = isComplete ? 1 : 0;
    }

    public static void SetServerAppVersion(string version)
    {
        SetSettingValue(Settings.serverApplicationVersion, version);
        _appVer = version;
    }

    public static string GetPlatform()
    {
        if (_platform != string.Empty)
        {
            return _platform;
        }
        string value = GetSettingValue(Settings.platform);
        _platform = value;
        return _platform;
    }

    public static string GetId()
    {
        if (_id != string.Empty)
        {
            return _id;
        }
        string value = GetSettingValue(Settings.id);
        _id = value;
        return _id;
    }

    public static string GetUid()
    {
        if (_uid != string.Empty)
        {
            return _uid;
        }
        string value = GetSettingValue(Settings.uid);
        _uid = value;
        return _uid;
    }

    public static string GetSynchronizedAccount()
    {
        if (_synchronizedAccount != string.Empty)
        {
            return _synchronizedAccount;
        }
        string value = GetSettingValue(Settings.synchronizedAccount);
        _synchronizedAccount = value;
        return _synchronizedAccount;
    }

    public static bool IsSynchronized()
    {
        if (_isSynchronized != -1)
        {
            return _isSynchronized == 1;
        }
        string value = GetSettingValue(Settings.isSynchronized);
        // Only the exact text "true" reads as true. Any other value, including a missing line, is
        // cached as 0, so later calls do not read storage again.
        _isSynchronized = value == "true" ? 1 : 0;
        return _isSynchronized == 1;
    }

    public static string GetLanguage()
    {
        if (_language != string.Empty)
        {
            return _language;
        }
        string value = GetSettingValue(Settings.lang);
        _language = value;
        return _language;
    }

    public static bool IsMusicEnable()
    {
        if (_musicEnabled != -1)
        {
            return _musicEnabled == 1;
        }
        string value = GetSettingValue(Settings.musicEnabled); 
        // Only "1" counts as enabled. IsSoundEnable below follows the same rule.
        _musicEnabled = value == "1" ? 1 : 0;
        return _musicEnabled == 1;
    }

    public static bool IsSoundEnable()
    {
        if (_soundEnabled != -1)
        {
            return _soundEnabled == 1;
        }
        string value = GetSettingValue(Settings.soundEnabled);
        _soundEnabled = value == "1" ? 1 : 0;
        return _soundEnabled == 1;
    }

    public static bool IsOrientationLocked()
    {
        // A cached orientation counts as locked unless it is AutoRotation.
        if (_screenOrientation != ScreenOrientation.Unknown)
        {
            return _screenOrientation != ScreenOrientation.AutoRotation;
        }

        // The first call fills the cache, and writes AutoRotation to storage when no value is
        // saved. The result is true only when the saved orientation is neither AutoRotation nor
        // Unknown.
        bool isAutorotationMode = GetScreenOrientationFromSave() != ScreenOrientation.AutoRotation && GetScreenOrientationFromSave() != ScreenOrientation.Unknown;
        return isAutorotationMode;
    }

    public static ScreenOrientation GetScreenOrientationFromSave()
    {
        string value = GetSettingValue(Settings.screenOrientation);
        // A missing or empty value is replaced in storage and in the cache by AutoRotation. A
        // non-numeric value makes int.Parse throw FormatException.
        if (String.IsNullOrEmpty(value))
        {
            SetScreenOrientation(ScreenOrientation.AutoRotation);
        }
        else
        {
            _screenOrientation = (ScreenOrientation) int.Parse(value);
        }
        return _screenOrientation;
    }

    public static void UnlockOrientation()
    {
        // When a locked orientation is saved, Screen.orientation is left as it is.
        if (!IsOrientationLocked())
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
    }

    public static string GetLibraryVersion()
    {
        if (_libVer != string.Empty)
        {
            return _libVer;
        }
        string value = GetSettingValue(Settings.libraryVersion);
        _libVer = value;
        return _libVer;
    }

    public static bool IsFirstRunCompleted()
    {
        if (_firstRunCompleted != -1)
        {
            return _firstRunCompleted == 1;
        }
        string value = GetSettingValue(Settings.firstRunCompleted);
        _firstRunCompleted = value == "true" ? 1 : 0;
        return _firstRunCompleted == 1;
    }

    public static bool IsMoneyMultiplicationCompleted()
    {
        if (_moneyMultiplicationCompleted != -1)
        {
            return _moneyMultiplicationCompleted == 1;
        }
        string value = GetSettingValue(Settings.moneyMultiplicationCompleted);
        _moneyMultiplicationCompleted = value == "true" ? 1 : 0;
        return _moneyMultiplicationCompleted == 1;
    }

    public static string GetServerAppVersion()
    {
        if(_appVer != string.Empty)
        {
            return _appVer;
        }
        string value = GetSettingValue(Settings.serverApplicationVersion);
        _appVer = value;
        return _appVer;
    }

    public static bool IsPlatform(string platform)
    {
        // The comparison uses the cached or loaded platform string; the default block stores
        // "local".
        return GetPlatform() == platform;
    }
}

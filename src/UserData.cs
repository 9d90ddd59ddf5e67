/*
 * Holds the player's whole profile in one shared instance: currencies, lives, boosts, buffs, level
 * progress, tutorial, notification and rating flags, session timing, daily-bonus stamps and
 * friend-invite bookkeeping. Load applies an account record from the server and otherwise falls
 * back to LoadFromSave, which reads the stored JSON from PlayerPrefs or UserDataManager and hands
 * it to ParseData and its Parse helpers. Save builds one JSON object with MakeJsonData, stores it
 * through UserDataManager, and may upload it through a CloudDelegate found in the scene. Gameplay
 * code changes the state through AddBoost, AddBuff, ApplyDrop and the daily-bonus and virality
 * helpers. Many members read the data through the static instance rather than this, so they assume
 * they run on that instance.
 */
using Newtonsoft.Json.Linq;
using TALTETRA;
using PFExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garmerel.Native.Crossplatform;
using Garmerel.Native.Crossplatform.Cloud;
using UnityEngine;

public class UserData
{
    /// <summary>
    /// Raised by AddBoost and DecrementBoost after the boosts dictionary changes. It carries no
    /// arguments, so listeners read the new counts from boosts themselves.
    /// </summary>
    public delegate void BoostCountChangeDelegate();

    public BoostCountChangeDelegate onBoostCountChange;
    public Action<int> onBoostBuy;
    
    /// <summary>
    /// Raised by the viralityCount setter on every assignment, including the reset to zero in Clean
    /// and the value read by ParseVirality.
    /// </summary>
    public delegate void MessageCountChangeDelegate();

    public MessageCountChangeDelegate onMessageCountChange;

    //Cloud save
    public bool isCloudChainInited = false;
    /// <summary>
    /// Loaded by ParseData and written back by MakeJsonData. On non-local platforms SaveInCloud
    /// uploads when this is true, or when the currency2 balance is at least cloudMoneyTmp.
    /// </summary>
    public bool isCloudAuthSynced = false; //if cloudMoneyTmp < account.money - we should request for this flag
    /// <summary>
    /// Threshold for the balance check in SaveInCloud. At 0 any non-negative balance passes, so the
    /// upload is not held back.
    /// </summary>
    public int cloudMoneyTmp = 0; //ignore request money, when save cloud = 0;

    /// <summary>
    /// Backing value for viralityCount. Write it through that property so onMessageCountChange
    /// fires.
    /// </summary>
    private int messageCount = 0;
    /// <summary>
    /// Backing value for socialID. It starts as "0", and the setter turns null back into "0", so it
    /// is never null.
    /// </summary>
    private string _socialID = "0";
    
    /// <summary>
    /// Social ids already handed out by GetViralityFriend. It is saved as a comma-joined string and
    /// emptied whenever PopulateViralityFriends refills the queue, so every friend can be offered
    /// again after a refill.
    /// </summary>
    public List<string> notAppInvites = new List<string>();
    /// <summary>
    /// Saved as a comma-joined string. When ParseData finds no stored "integrations" key, it also
    /// forces showNotificationWindow to false.
    /// </summary>
    public List<string> integrations = new List<string>();
    /// <summary>
    /// Starting money for a newly registered profile on the local platform. Load grants it once and
    /// guards it with isFirstStarted.
    /// </summary>
    private int MONEY_FOR_FIRST_START = 300;
    /// <summary>
    /// Starting money for a first login on other platforms. Load replaces it with
    /// Controls.instance.moneyForFirstLogin when that value is positive.
    /// </summary>
    private int MONEY_FOR_FIRST_LOGIN = 200;

    /// <summary>
    /// Set to DateTime.Now.ToString() when the virality queue is refilled and read back with
    /// DateTime.Parse. An empty or null value means the queue has never been filled, which makes
    /// the next InitializeViralityFriends fill it.
    /// </summary>
    private string viralityFriendsUpdateTime;
    /// <summary>
    /// Server record stored by DataForLoad; Load uses it when called with no argument.
    /// </summary>
    private JToken dataForLoad;
    /// <summary>
    /// Maps a friend id to the timestamp, as a string, of that friend's last life request. It is
    /// saved as a JSON array of id/time pairs built by Concat and merged back by
    /// ParseViralityFriends.
    /// </summary>
    public Dictionary<string, string> FriendsRequestLife = new Dictionary<string, string>();
    /// <summary>
    /// When false, ParseData leaves socialID and the personal fields (name parts, birth date, sex,
    /// age, country, city, avatar) untouched instead of restoring them from the save.
    /// </summary>
    public bool localSave = true;
    public IntegrationStatistics integrationStatistics = new IntegrationStatistics();
    /// <summary>
    /// Session count, taken from "session_count" in the server record or the save (0 when absent)
    /// and written back under the same key.
    /// </summary>
    public int session;
    public bool isAuthDeclined;
    public bool isAuthenticated;
    /// <summary>
    /// Created once when the type initializes; the constructor runs Init, so every entity below
    /// exists before any load.
    /// </summary>
    public static readonly UserData instance = new UserData();

    #region ENTITIES

    /// <summary>
    /// Boost id mapped to the number held. ParseBoosts overwrites entries by id, and
    /// SerializeBoosts writes the counts as strings.
    /// </summary>
    public Dictionary<int, int> boosts { get; set; }
    /// <summary>
    /// Buff id mapped to its timing data. AddBuff stores only the infinite-life and max-life kinds.
    /// </summary>
    public Dictionary<int, UserBuffData> buffs { get; set; }

    /// <summary>
    /// This and the entities below can only be replaced by Init; loads fill the existing objects
    /// through their LoadFromSave methods.
    /// </summary>
    public PlayerLifeData life { get; private set; }

    public PlayerMoneyData money { get; private set; }

    public LevelStatisticsData levelStatistics { get; private set; }

    public PlayerTutorialData tutorial { get; private set; }

    public UserStatuesData statues { get; private set; }

    #endregion

    #region FIELDS
    /// <summary>
    /// Set from the "name" field of the server record or the save, with a default from Init.
    /// </summary>
    public string name
    {
        get;
        private set;
    }

    public int buffTurnsBonus
    {
        get;
        private set;
    }

    public bool bulbulyatorActive
    {
        get;
        set;
    }

    public bool appRateDone
    {
        get;
        set;
    }

    public bool isBulbulyatorForceShowed
    {
        get;
        set;
    }

    public bool likeGroupDone
    {
        get;
        set;
    }

    public bool shareFriendsDone
    {
        get;
        set;
    }

    public bool notificationAllowDone
    {
        get;
        set;
    }

    public bool mainNotification
    {
        get;
        set;
    }

    public bool liveNotification
    {
        get;
        set;
    }

    public bool newsNotification
    {
        get;
        set;
    }

    public bool specialNotification
    {
        get;
        set;
    }

    public bool postsNotification
    {
        get;
        set;
    }

    public bool specialBoostPurchased
    {
        get;
        set;
    }

    public string uid
    {
        get;
        private set;
    }

    public string socialUID
    {
        get;
        private set;
    }

    public string outerId
    {
        get;
        private set;
    }

    public bool justRegister
    {
        get;
        private set;
    }

    public bool isFirstRunVK
    {
        get;
        set;
    }

    public string firstName
    {
        get;
        set;
    }
    public string lastName
    {
        get;
        set;
    }
    /// <summary>
    /// Joins the two parts with one space. String concatenation treats null as empty, so with
    /// neither part set the result is a single space.
    /// </summary>
    public string fullName
    {
        get
        {
            return firstName + " " + lastName;
        }
    }
    public string bdate
    {
        get;
        set;
    }
    public int age
    {
        get;
        set;
    }
    public string sex
    {
        get;
        set;
    }
    public string country
    {
        get;
        set;
    }
    public string city
    {
        get;
        set;
    }
    public string avatar
    {
        get;
        set;
    }
    
    /// <summary>
    /// Midnight-aligned start of the current daily window, maintained by CheckLocalTimestamp to
    /// reset sendRequestCount. 0 means not set yet. It is saved under "localTimestamp".
    /// </summary>
    public int initTimestamp // start day, message count
    {
        get;
        set;
    }

    public int sendRequestCount
    {
        get;
        set;
    }

    /// <summary>
    /// Saved under "secondaryPanel_reqCount"; ParseData reads 0 when the key is absent.
    /// </summary>
    public int secondaryPanel_requestCount // рассылки по "гляни этих друзей" секонд панель
    {
        get;
        set;
    }

    /// <summary>
    /// Stored as DateTime.Ticks under "secondaryPanelLastReq". DateTime(0) stands for no request
    /// when the key is absent.
    /// </summary>
    public DateTime secondaryPanel_lastRequest
    {
        get;
        set;
    }

    /// <summary>
    /// Queue of social ids for invitations. GetViralityFriend takes from the front, and
    /// PopulateViralityFriends refills it in shuffled order.
    /// </summary>
    private List<string> viralityFriends {
        get;
        set;
    }

    /// <summary>
    /// Current step of the daily bonus. CalcDailyBonus puts it back to 1 when it is above 5, below
    /// 0, or more than one day has passed since the bonus was last taken.
    /// </summary>
    public int dailyBonusGrade
    {
        get;
        set;
    }

    /// <summary>
    /// Timestamp of the last bonus taken. ParseData also accepts an older form stored as DateTime
    /// ticks and converts it.
    /// </summary>
    public int dailyBonusLastTaken
    {
        get;
        set;
    }

    /// <summary>
    /// Offset in DateTime ticks added to DateTime.Now.Ticks in place of server time while the
    /// network is unavailable.
    /// </summary>
    public long dailyBonusDelta
    {
        get;
        set;
    }

    public int dailyBonusLastInc
    {
        get;
        set;
    }

    public bool paid
    {
        get;
        set;
    }

    public int paidSum
    {
        get;
        set;
    }

    /// <summary>
    /// Init and ParseData set this to the current time when there is no stored value, so offer
    /// timing starts from the moment the profile is created or loaded.
    /// </summary>
    public int lastSpecialOfferTimestamp
    {
        get;
        set;
    }

    public SpecialOfferState lastSpecialOfferState
    {
        get;
        set;
    }

    public bool isShowAds
    {
        get;
        set;
    }

    public bool showNotificationWindow
    {
        get;
        set;
    }

    public int lastShowNotification
    {
        get;
        set;
    }

    public bool showRateApp
    {
        get;
        set;
    }

    public int lastShowRateApp
    {
        get;
        set;
    }

    /// <summary>
    /// Saved under "LastLevelOpenedOnMap"; Init starts it at 1.
    /// </summary>
    public int iLastLevelOpenedFromMap
    {
        get;
        set;
    }

    /// <summary>
    /// Set once Load has granted the local-platform starting money, or when it sees an existing
    /// account, so the grant cannot repeat while the flag is saved.
    /// </summary>
    public bool isFirstStarted
    {
        get;
        set;
    }

    /// <summary>
    /// Same guard as isFirstStarted, for the first-login money on non-local platforms.
    /// </summary>
    public bool isFirstLoggedin
    {
        get;
        set;
    }

    public MapLastPosition lastCamPosition
    {
        get;
        set;
    }

    /// <summary>
    /// Incremented by BeginNewSession unless justRegister is set. ParseData may replace it with a
    /// pending id from Main.instance.pfevents.
    /// </summary>
    public int SessionID
    {
        get;
        set;
    }

    /// <summary>
    /// This and the session times below are millisecond values from
    /// PFExtension.GetTimestampInMilliseconds; BeginNewSession and CalculateTimeOfPrevSession
    /// derive them from one another.
    /// </summary>
    public long SessionEndTime
    {
        get;
        set;
    }

    public long SessionBeginTime
    {
        get;
        set;
    }

    public long SessionDuration
    {
        get;
        set;
    }

    public long SessionInactivity
    {
        get;
        set;
    }

    /// <summary>
    /// Taken from the server "creation" field when it is positive, or stamped when local starting
    /// money is granted.
    /// </summary>
    public long RegisterTime
    {
        get;
        set;
    }

    public int PaymentsCount
    {
        get;
        set;
    }

    public int PaymentsAmount
    {
        get;
        set;
    }

    /// <summary>
    /// Stamped by TryBlockVirality when ViralitySendCount reaches the limit in Controls; saved as
    /// "lastViralitySendTime".
    /// </summary>
    public int ViralityLastSend
    {
        get;
        set;
    }

    public int ViralitySendCount
    {
        get;
        set;
    }

    /// <summary>
    /// Set to true by Load for an account that is neither just registered nor already marked as
    /// logged in. This class never sets it back to false.
    /// </summary>
    public bool NeedChangedSession
    {
        get;
        set;
    }

    public int lastTimeBank
    {
        get;
        set;
    }

    public int lastTimeLife
    {
        get;
        set;
    }

    public bool supersaleRewardGiven
    {
        get;
        set;
    }

    public int lastHyperAdXShow
    {
        get;
        set;
    }

    public UserCatchMeData catchMe
    {
        get;
        set;
    }

    public UserVideoAdsData userVideoAds
    {
        get;
        set;
    }

    public bool feedbackSended
    {
        get;
        set;
    }

    public int showPromotionTime
    {
        get;
        set;
    }

    #endregion

    /// <summary>
    /// Looks up the library entry for levelStatistics.currentLevel. Any exception from the lookup
    /// is logged as a warning and turned into null, so callers must handle null; Save reads it with
    /// the null-conditional operator.
    /// </summary>
    public LevelLibItem CurrentUnlockedLevel
    {
        get
        {
            try
            {                
                return LevelLibrary.instance.GetItem(levelStatistics.currentLevel);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Current Unlocked Level: " + e);
                return null;
            }
        }
    }

    /// <summary>
    /// Returns the level statistics in the form produced by ToAuthorizeJson, which is separate from
    /// the save format written by MakeJsonData.
    /// </summary>
    public string GetLevelStatistics()
    {
        return levelStatistics.ToAuthorizeJson();
    }

    public UserData()
    {
        Init();
    }

    /// <summary>
    /// Null is replaced by "0". The value also forms part of the cloud save file name on non-local
    /// platforms.
    /// </summary>
    public string socialID
    {
        get { return _socialID; }
        set
        {
            if (value != null)
            {
                _socialID = value;
            }
            else
            {
                _socialID = "0";
            }
            Debug.Log("=== Setting up social id to: " + _socialID);
        }
    }


    /// <summary>
    /// Replaces every entity with a fresh object and resets the listed flags and counters to
    /// defaults. It also clears the static Main.dailyBonusShown and Main.feedBackShow. Fields it
    /// does not list, such as notAppInvites, integrations, isFirstStarted, isFirstLoggedin and
    /// paid, keep whatever value they had.
    /// </summary>
    public void Init()
    {
        life = new PlayerLifeData();
        money = new PlayerMoneyData();
        boosts = new Dictionary<int, int>();
        buffs = new Dictionary<int, UserBuffData>();
        levelStatistics = new LevelStatisticsData();
        tutorial = new PlayerTutorialData();
        catchMe = new UserCatchMeData();
        userVideoAds = new UserVideoAdsData();
        statues = new UserStatuesData();

        name = "GarmeRel";
        bulbulyatorActive = true;
        appRateDone = false;
        likeGroupDone = false;
        shareFriendsDone = false;
        isBulbulyatorForceShowed = false;
        initTimestamp = 0;
        sendRequestCount = 0;
        secondaryPanel_requestCount = 0;
        FriendsRequestLife = new Dictionary<string, string>();
        viralityFriends = new List<string>();
        viralityFriendsUpdateTime = String.Empty;
        // The daily bonus starts at step 1, the same value CalcDailyBonus falls back to.
        dailyBonusGrade = 1;
        Debug.Log("-== db day set to " + dailyBonusGrade);

        dailyBonusLastTaken = 0;
        Main.dailyBonusShown = false;
        Main.feedBackShow = false;
        showRateApp = true;
        lastShowRateApp = 0;
        iLastLevelOpenedFromMap = 1;

        lastTimeBank = 0;
        lastTimeLife = 0;

        lastSpecialOfferTimestamp = PFExtension.GetTimestamp();
        lastSpecialOfferState = SpecialOfferState.show;

        mainNotification = true;

        supersaleRewardGiven = false;
        lastHyperAdXShow = 0;

        SessionID = 0;
        RegisterTime = 0;
        PaymentsCount = 0;
        PaymentsAmount = 0;
        SessionDuration = 0;
        SessionBeginTime = 0;
        SessionEndTime = 0;
        SessionInactivity = 0;

        ViralityLastSend = 0;
        feedbackSended = false;

        isAuthDeclined = false;
        isAuthenticated = false;
        showPromotionTime = 0;

        showNotificationWindow = false;
        newsNotification = true;
        liveNotification = true;
        specialNotification = true;
        postsNotification = true;
        lastShowNotification = 0;
    }

    /// <summary>
    /// Stores a server record for a later Load() with no argument; it does not parse anything
    /// itself.
    /// </summary>
    public void DataForLoad(JToken source)
    {
        dataForLoad = source;
    }

    /// <summary>
    /// Reads the raw save through UserDataManager. A null string yields null, and ParseData is then
    /// skipped by the caller. A string that is not valid JSON makes JObject.Parse throw.
    /// </summary>
    protected static JObject LoadData()
    {
        string rawCloudData = UserDataManager.GetUserData();
        JObject dataDict = null;
        if (rawCloudData != null)
        {
            dataDict = JObject.Parse(rawCloudData);
        }
        return dataDict;
    }

    /// <summary>
    /// Applies a server record. Without one it loads the local save and returns. On non-local
    /// platforms it first replaces level statistics with the server copy merged with the device
    /// copy. It then copies account fields, grants one-time starting money, reads settings and adds
    /// any currency the server credits.
    /// </summary>
    public void Load(JToken source = null)
    {
        if (source == null) source = dataForLoad;
        // Runs before the null check because it ignores a null record itself; with a record
        // present, a positive "creation" value becomes RegisterTime.
        CheckRegisterStamp(source);
        
        // No record was passed or stored, so the profile comes entirely from the local save.
        if (source == null)
        {
            LoadFromSave();
            return;
        }

        // Если есть изменения в конфиге контролов, то перезаписываем старые значения
        if (Controls.instance.moneyForFirstLogin > 0)
        {
            MONEY_FOR_FIRST_LOGIN = Controls.instance.moneyForFirstLogin;
        }
        // Order matters: Clean resets viralityCount, LoadLevelStatistics fills from the server,
        // MergeLevelStatistics lays better device scores over it, and only then are the last
        // passed and current levels recomputed from the merged table.
        if (!SettingsManager.IsPlatform(PlatformLocal.name))
        {
            Clean();
            LoadLevelStatistics(source);
            MergeLevelStatistics(source, SettingsManager.GetPlatform(), SettingsManager.GetId());
            
            levelStatistics.LoadLastPassedAndCurrentLevels();

        }

        // appRateDone - не загружаем, так как не показываем, если не открыто больше уровней восстановленных
        uid = (string) source["uid"];
        // Pushes the uid to SettingsManager as soon as it is read from the record.
        SettingsManager.SetUid(uid);
        socialUID = (string) source["social_uid"];
        outerId = (string) source["outer_id"];

        // Only the exact string "yes" counts as paid.
        paid = (string) source["paid"] == "yes";
        paidSum = (int) source["paid_sum"];

        Debug.Log("UID: " + uid);
        Debug.Log("outerId: " + outerId);

        if (paid || paidSum > 0)
        {
            Debug.Log("YOU'RE PAYER! paid sum = " + paidSum);
        }
        name = (string) source["name"];

        // A missing "just_registered" field counts as false.
        justRegister = source["just_registered"] != null && (bool) source["just_registered"];
        Debug.Log("justRegister = " + justRegister + "; isFirstStarted = " + isFirstStarted + "; isFirstLoggedin = " +
                  isFirstLoggedin);
        // Uses isFirstStarted as it stands before this method updates it below.
        TutorialController.CanToShowCat = isFirstStarted;
        Debug.Log("isFirstStarted = "+isFirstStarted+"  isFirstLoggedin = "+isFirstLoggedin+" justRegister = "+justRegister);
        // An account that is neither newly registered nor already marked as logged in needs its
        // session switched. This only sets a flag; nothing here acts on it.
        if ((isFirstLoggedin != true) && (! justRegister))
        {
            Debug.Log("need change session isFirstLoggedin");
            NeedChangedSession = true;
            

        }
        // New account: grant the starting money once. On the local platform with isFirstStarted
        // false, 300 of currency item 2 is added, isFirstStarted is set and RegisterTime is
        // stamped. Elsewhere, with isFirstLoggedin false, MONEY_FOR_FIRST_LOGIN is added (200, or
        // for example 500 if Controls sets 500). The flag set with each grant stops a repeat once
        // it is saved.
        if (justRegister) // Если еще нет старого аккаунта
        {
            CurrencyLibItem moneyLibItem = CurrencyLibrary.instance.GetItem(2);

            if (SettingsManager.IsPlatform(PlatformLocal.name))
            {
                if (!isFirstStarted)
                {
                    Debug.Log(string.Format("ADD {0} MONEY FOR FIRST START", MONEY_FOR_FIRST_START));
                    money.AddCount(moneyLibItem.name, MONEY_FOR_FIRST_START);
                    isFirstStarted = true;
                    RegisterTime = PFExtension.GetTimestampInMilliseconds();
                }
            }
            else
            {
                if (!isFirstLoggedin)
                {
                    Debug.Log(string.Format("ADD {0} MONEY FOR FIRST LOGIN", MONEY_FOR_FIRST_LOGIN));
                    money.AddCount(moneyLibItem.name, MONEY_FOR_FIRST_LOGIN);
                    isFirstLoggedin = true;
                }
            }
        }
        else // Если мы получили аккаунт со старыми параметрами
        {
            // Existing account: set the first-run flag without granting money, so a later
            // just_registered record cannot pay out again.
            if (SettingsManager.IsPlatform(PlatformLocal.name))
            {
                isFirstStarted = true;
            }
            else
            {
                isFirstLoggedin = true;
            }
        }

        if (source["settings"] != null)
        {
            // A prompt_referal_level of "0" turns bulbulyatorActive on; any other value turns it
            // off. Without the setting the current value stays.
            if (source["settings"]["prompt_referal_level"] != null)
                bulbulyatorActive = source["settings"]["prompt_referal_level"].ToString() == "0";
        }


        // A missing "session_count" resets the count to 0.
        session = source["session_count"] != null ? (int) source["session_count"] : 0;

        // Credit the server sends with the record is added to currency item 2 on top of the
        // balance.
        if (source["user"] != null && source["user"]["add_currency"] != null)
        {
            money.AddCount(CurrencyLibrary.instance.GetItem(2).name, (int) source["user"]["add_currency"]);
        }
    }

    /// <summary>
    /// Closes the previous session and starts a new one. With prevEndedNow the previous end is now
    /// minus the paused time; otherwise it keeps the end stored earlier, for example by
    /// CalculateTimeOfPrevSession. Example: begin 1000, now 10000, difOnPause 3000 gives end 7000,
    /// duration 6000, new begin 10000 and inactivity 3000.
    /// </summary>
    public void BeginNewSession(bool prevEndedNow = false, long difOnPause = 0, bool needSave = true, string from="")
    {
        var curTime = PFExtension.GetTimestampInMilliseconds();
        Debug.LogWarning("DIFONPAUSE: " + difOnPause);
        Debug.LogWarning("OldSesEndTime: " + SessionEndTime);
        Debug.LogWarning("OldSesBeginTime: " + SessionBeginTime);
        if (prevEndedNow)
        {
            SessionEndTime = curTime-difOnPause;
            Debug.LogWarning("NewSessionEndTime: " + SessionEndTime);
        }
        // Must run before SessionBeginTime is overwritten, because the duration is measured from
        // the old begin time.
        SessionDuration = SessionEndTime - SessionBeginTime;
        SessionBeginTime = curTime;
        SessionInactivity = SessionBeginTime - SessionEndTime;
        Debug.LogWarning("SessionInactivity: " + SessionInactivity);
        Debug.LogWarning("NewSesBeginTime: " + SessionBeginTime);
        Debug.LogWarning("SessopnDuration: " + SessionDuration);

        if (from.Length > 0)
        { Debug.LogWarning("from :" + from);}

        // While the account is marked just registered, the id is not advanced and nothing is
        // saved; otherwise the new id is saved unless needSave is false.
        if (!justRegister)
        {
            SessionID ++;
            if (needSave) Save();
            Debug.Log("!JUSTREGISTER ses = " + SessionID);
        }
    }
    /// <summary>
    /// Records the end and duration of the running session without starting a new one. The begin
    /// time stays, so a following BeginNewSession(false) measures inactivity from this end.
    /// </summary>
    public void CalculateTimeOfPrevSession(long difOnPause=0)
    {
        SessionEndTime = PFExtension.GetTimestampInMilliseconds()-difOnPause;
        SessionDuration = SessionEndTime - SessionBeginTime;
    }

    #region PARSERS

    /// <summary>
    /// Fills level statistics from the server's "level_statistics" array.
    /// </summary>
    private void LoadLevelStatistics(JToken source)
    {
        levelStatistics.Load(source["level_statistics"]);
    }

    /// <summary>
    /// Overlays device scores onto the level table just loaded from the server. The device copy is
    /// read from PlayerPrefs under a "platform_socialId" key. A device level is taken when the
    /// server lacks it or the device score is higher. Taken levels replace entries in
    /// levelStatistics.dict and are queued in levelStatistics.levels. The profile is then saved and
    /// the queue sent with RequestSync.Levels. Any exception ends the merge with a warning and
    /// leaves the server data as loaded.
    /// </summary>
    private void MergeLevelStatistics(JToken source, string platformId, string socialId)
    {
        Debug.LogWarning("##### Merge : ");
        string synchronizedAccountPlatformId;
        string synchronizedAccountSocialId;
        string synchronizedAccount = SettingsManager.GetSynchronizedAccount();
        // A missing, empty or underscore-free record counts as the local account "local_0".
        // Otherwise only the first two parts of the split are used.
        if (synchronizedAccount == null || synchronizedAccount.Length == 0 || !synchronizedAccount.Contains("_"))
        {
            synchronizedAccountPlatformId = "local";
            synchronizedAccountSocialId = "0";
        }
        else
        {
           var array = synchronizedAccount.Split('_');
            synchronizedAccountPlatformId = array[0];
            synchronizedAccountSocialId= array[1];
        }
        // A recorded non-local account that differs from the current platform or id is replaced by
        // the current one for the key below; SettingsManager is not updated in that case.
        if (synchronizedAccountPlatformId != "local")
        {
            if (synchronizedAccountPlatformId != platformId || synchronizedAccountSocialId != socialId)
            {
                synchronizedAccountPlatformId = platformId;
                synchronizedAccountSocialId = socialId;
            }
        }
        else
        {
            // When the recorded account is local, the current platform and id are recorded for
            // next time, but this call still reads the device data under the local key.
            SettingsManager.SetSynchronizedAccount(platformId + "_" + socialId);
        }

        string keyName = synchronizedAccountPlatformId + "_" + synchronizedAccountSocialId;
        Debug.Log("#### KEYNAME : " + keyName);
        // If the key holds no parseable JSON, parsing throws and the catch below ends the merge.
        string data = PlayerPrefs.GetString(keyName);
        try
        {
            var sourceData = JObject.Parse(data);
            // The device table is the "lastData" object inside "levelStatistics". Each property
            // value must carry "level" and "bestScore".
            var levelData = sourceData["levelStatistics"]["lastData"];
            var levelJson = JObject.Parse(levelData.ToString());
            List<string[]> myLevelListFromDevice = new List<string[]>();
            foreach (var level in levelJson)
            {
                string[] arrays = {level.Value["level"].ToString(), level.Value["bestScore"].ToString()};
                myLevelListFromDevice.Add(arrays);
            }
            // Server entries carry "id" and "point"; both tables are turned into string pairs so
            // ids can be compared as text.
            var serverLevelListData = source["level_statistics"];
            List<string[]> serverLevelListString = new List<string[]>();
            foreach (var serverLevel in serverLevelListData)
            {
                string[] arrays = {serverLevel["id"].ToString(), serverLevel["point"].ToString()};
                serverLevelListString.Add(arrays);
            }
            Debug.LogWarning("##### current levels count : " + myLevelListFromDevice.Count);
            Debug.LogWarning("##### Server levels count : " + serverLevelListString.Count);

            //----- STEP 1
            List<int[]> listForMerging = new List<int[]>();
            // Example: device {3: 1200, 4: 800} and server {3: 1500} give one merged entry, level
            // 4 with 800. Level 3 is skipped because the server score is higher, and level 4 is
            // taken because the server lacks it.
            for (int i = 0; i < myLevelListFromDevice.Count; i++)
            {
                int j;
                for (j = 0; j < serverLevelListString.Count; j++)
                {
                    if(myLevelListFromDevice[i][0] == serverLevelListString[j][0])
                    {
                        if (Convert.ToInt32(myLevelListFromDevice[i][1]) > Convert.ToInt32(serverLevelListString[j][1]))
                        {
                            //if mydevice has id we need, and score2 from device > score2 from server, add id to mergelist
                            listForMerging.Add(new int[] { Convert.ToInt32(myLevelListFromDevice[i][0]), Convert.ToInt32(myLevelListFromDevice[i][1]) });
                        }
                        // Stops at the first matching id, so j stays below the count exactly when
                        // the server has this level.
                        break;
                    }
                }
                if(j == serverLevelListString.Count)
                { 
                    //level id from device is absent on the server, 
                    
                        listForMerging.Add(new int[] { Convert.ToInt32(myLevelListFromDevice[i][0]), Convert.ToInt32(myLevelListFromDevice[i][1]) });
                }
            }
            Debug.Log("##### Merged levels count: " + listForMerging.Count);

            for (int i = 0; i < listForMerging.Count; i++)
            {
                CompletedLevelStatisticsStruct sourceLevel = CompletedLevelStatisticsStruct.CreateNew(listForMerging[i][0], listForMerging[i][1]);
                // Remove then Add replaces an existing entry with the device score.
                if (levelStatistics.dict.ContainsKey(listForMerging[i][0]))
                { 
                    levelStatistics.dict.Remove(listForMerging[i][0]);
                }
                levelStatistics.dict.Add(listForMerging[i][0], sourceLevel);
                // A copy of each taken level goes into levels, the set sent to the server below.
                levelStatistics.levels.Add(listForMerging[i][0], sourceLevel.Clone());
            }

            // Persists the merged table before the sync request; the save is skipped if the table
            // is still empty.
            Save();
                string platform = SettingsManager.GetPlatform();
                string id = SettingsManager.GetId();

                // Clears the pending levels once RequestSync.Levels calls back.
                System.Action callback = delegate
                {
                    levelStatistics.levels.Clear();
                };

            Debug.Log("merged level list count = " + listForMerging.Count);
                // The server is contacted only when the device supplied at least one level.
                if (listForMerging.Count > 0) {
                    RequestSync.Levels(platform, id, true, callback);
                }
            }
            catch
            {
                Debug.LogWarning("### MERGE catch error: first start for this account on device (or smth else)");
        }
    }

    /// <summary>
    /// Rebuilds the profile from the local save. It resets viralityCount, empties boosts and buffs
    /// so the parse rebuilds them, and prefers PlayerPrefs under UserDataManager.CurrentPlatform
    /// over UserDataManager's stored data. With no data at all, the current values stay.
    /// </summary>
    public void LoadFromSave()
    {
        Clean();

        boosts.Clear();
        buffs.Clear();

        JObject saveData = !PlayerPrefs.HasKey(UserDataManager.CurrentPlatform) ? LoadData()
            : JObject.Parse(PlayerPrefs.GetString(UserDataManager.CurrentPlatform));

        if (saveData != null)
            ParseData(saveData);
    }

    /// <summary>
    /// Reads a save produced by MakeJsonData. Entity parsers run first, then the scalar fields.
    /// Most absent keys either keep the current value or get a listed default, so older saves that
    /// lack newer keys still load. Key names must match those in MakeJsonData.
    /// </summary>
    protected void ParseData(JObject data)
    {
        ParseBoosts(data);
        ParseBuff(data);
        ParseLife(data);
        ParseMoney(data);
        ParseLevelStatistics(data);
        ParseVirality(data);
        ParseTutorial(data);
        ParseViralityFriends(data);
        ParseCatchMe(data);
        ParseVideoAds(data);
        statues.LoadFromSave(data["statues"]);

        if (data.GetValue("uid") != null) uid = (string) data.GetValue("uid");

        if (data.GetValue("socialUID") != null) socialUID = (string) data.GetValue("socialUID");
        // socialID and the personal fields below are restored only when localSave is true.
        if (data.GetValue("socialID") != null && localSave) socialID = (string) data.GetValue("socialID");
        if (data.GetValue("outer_id") != null) outerId = (string) data.GetValue("outer_id");
        if (data.GetValue("isFirstRunVK") == null) isFirstRunVK = false;
        else isFirstRunVK = (bool) data["isFirstRunVK"];
        Debug.Log("outerId = " + outerId);
        name = (string) data["name"];
        if (data.GetValue("bulbulyator") == null) bulbulyatorActive = true;
        else bulbulyatorActive = (bool) data["bulbulyator"];

        if (data.GetValue("appRate") == null) appRateDone = false;
        else appRateDone = (bool) data["appRate"];

        if (data.GetValue("isBulbulyatorForceShowed") == null) isBulbulyatorForceShowed = false;
        else isBulbulyatorForceShowed = (bool)data["isBulbulyatorForceShowed"];

        if (data.GetValue("notificationIOS") == null) notificationAllowDone = false;
        else notificationAllowDone = (bool)data["notificationIOS"];

        if (data.GetValue("likeGroup") == null) likeGroupDone = false;
        else likeGroupDone = (bool) data["likeGroup"];

        if (data.GetValue("shareFriends") == null) shareFriendsDone = false;
        else shareFriendsDone = (bool) data["shareFriends"];

        if (data.GetValue("firstName") != null && localSave) firstName = (string) data.GetValue("firstName");
        if (data.GetValue("lastName") != null && localSave) lastName = (string) data.GetValue("lastName");
        if (data.GetValue("bdate") != null && localSave) bdate = (string) data.GetValue("bdate");
        if (data.GetValue("sex") != null && localSave) sex = (string) data.GetValue("sex");
        if (data.GetValue("age") != null && localSave) age = (int) data.GetValue("age");
        if (data.GetValue("country") != null && localSave) country = (string) data.GetValue("country");
        if (data.GetValue("city") != null && localSave) city = (string) data.GetValue("city");
        if (data.GetValue("avatar") != null && localSave) avatar = (string) data.GetValue("avatar");
        // Stored as a comma-joined string. An empty stored string splits into a list holding one
        // empty entry.
        viralityFriends = new List<string>();
        if (data.GetValue("viralityFriends") != null)
        {
            string friends = data.GetValue("viralityFriends").ToString();
            viralityFriends = friends.Split(',').ToList();
        }
        notAppInvites = new List<string>();
        if (data.GetValue("notAppInvites") != null)
        {
            string friends = data.GetValue("notAppInvites").ToString();
            notAppInvites = friends.Split(',').ToList();
        }
        if (data.GetValue("viralityFriendsUpdateTime") != null)
            viralityFriendsUpdateTime = (string) data.GetValue("viralityFriendsUpdateTime");
        if (data.GetValue("localTimestamp") == null) initTimestamp = 0;
        else initTimestamp = (int) data.GetValue("localTimestamp");
        if (data.GetValue("sendRequestCount") == null) sendRequestCount = 0;
        else sendRequestCount = (int) data.GetValue("sendRequestCount");
        if (data.GetValue("secondaryPanel_reqCount") == null) secondaryPanel_requestCount = 0;
        else secondaryPanel_requestCount = (int) data.GetValue("secondaryPanel_reqCount");

        // Accepts both stored forms. A value that fits an int is used as a timestamp; a value too
        // large for int, such as a DateTime tick count, fails TryParse and is converted from ticks
        // to a timestamp.
        int dailyBonusLastTakenValue;
        if (!int.TryParse(data.GetValue("dailyBonusLastTaken").ToString(), out dailyBonusLastTakenValue)) {
            var timeInDate = new DateTime((long) data.GetValue("dailyBonusLastTaken"));
            dailyBonusLastTakenValue = PFExtension.GetTimestamp (timeInDate);
        }
        dailyBonusLastTaken = dailyBonusLastTakenValue;
        if (data.GetValue("dailyBonusDelta") == null) dailyBonusDelta = 0;
        else dailyBonusDelta = (long) data.GetValue("dailyBonusDelta");


        // Same two-form handling as dailyBonusLastTaken.
        int dailyBonusLastIncValue;
        if (!int.TryParse(data.GetValue("dailyBonusLastInc").ToString(), out dailyBonusLastIncValue)) {
            var timeInDate = new DateTime((long) data.GetValue("dailyBonusLastInc"));
            dailyBonusLastIncValue = PFExtension.GetTimestamp (timeInDate);
        }
        dailyBonusLastInc = dailyBonusLastIncValue;

        if (data.GetValue("secondaryPanelLastReq") == null) secondaryPanel_lastRequest = new DateTime(0);
        else secondaryPanel_lastRequest = new DateTime((long) data.GetValue("secondaryPanelLastReq"));

        if (data.GetValue("dailyBonusGrade") == null) 
        {
            dailyBonusGrade = 1;
            Debug.Log("-== db day set to " + dailyBonusGrade);
        }
        else
        {
            dailyBonusGrade = (int) data.GetValue("dailyBonusGrade");
            Debug.Log("-== db day set to " + dailyBonusGrade);
        }

        if (data.GetValue("showNotificationWindow") != null)
            showNotificationWindow = (bool) data.GetValue("showNotificationWindow");

        // When the save has no "integrations" key, showNotificationWindow is forced back to false
        // even if it was just read as true.
        if (data.GetValue("integrations") != null)
        {
            string integrationList = data.GetValue("integrations").ToString();
            integrations = integrationList.Split(',').ToList();
        }
        else
            showNotificationWindow = false;

        // The last notification time is read only while the window is enabled; otherwise it keeps
        // its current value.
        if (showNotificationWindow && data.GetValue("lastShowNotification") != null)
            lastShowNotification = (int)data.GetValue("lastShowNotification");

        // showRateApp defaults to true when absent, and lastShowRateApp is then read only while it
        // is true.
        if (data.GetValue("showRateApp") != null)
            showRateApp = (bool)data.GetValue("showRateApp");
        else
            showRateApp = true;

        if (showRateApp && data.GetValue("lastShowRateApp") != null)
            lastShowRateApp = (int)data.GetValue("lastShowRateApp");

        if (data.GetValue("MainNotification") != null) mainNotification = (bool)data.GetValue("MainNotification");
        if (data.GetValue("LiveNotification") != null) liveNotification = (bool)data.GetValue("LiveNotification");
        if (data.GetValue("NewsNotification") != null) newsNotification = (bool)data.GetValue("NewsNotification");
        if (data.GetValue("SpecialNotification") != null) specialNotification = (bool)data.GetValue("SpecialNotification");
        if (data.GetValue("PostsNotification") != null) postsNotification = (bool)data.GetValue("PostsNotification");

        if (data.GetValue("LastLevelOpenedOnMap") != null)
            iLastLevelOpenedFromMap = (int) data.GetValue("LastLevelOpenedOnMap");

        if (data.GetValue("specialBoostPurchased") != null)
            specialBoostPurchased = (bool) data.GetValue("specialBoostPurchased");

        if (data.GetValue("isFirstStarted") != null)
            isFirstStarted = (bool) data.GetValue("isFirstStarted");

        if (data.GetValue("isFirstLoggedin") != null)
            isFirstLoggedin = (bool) data.GetValue("isFirstLoggedin");

        if (data.GetValue("isCloudAuthSynced") != null)
            isCloudAuthSynced = (bool) data.GetValue("isCloudAuthSynced");

        if (data.GetValue("lastTimeBank") != null)
            lastTimeBank = (int) data.GetValue("lastTimeBank");
        if (data.GetValue("lastTimeLife") != null)
            lastTimeLife = (int) data.GetValue("lastTimeLife");

        if (data.GetValue("lastSpecialOfferTimestamp") != null)
            lastSpecialOfferTimestamp = (int) data.GetValue("lastSpecialOfferTimestamp");
        else
            lastSpecialOfferTimestamp = PFExtension.GetTimestamp();

        // Stored as the enum's integer value, as written by MakeJsonData.
        if (data.GetValue("specialOfferState") != null)
            lastSpecialOfferState = (SpecialOfferState) ((int) data.GetValue("specialOfferState"));
        else
            lastSpecialOfferState = SpecialOfferState.show;

        if (data.GetValue("SupersaleRewardGiven") != null)
            supersaleRewardGiven = (bool) data.GetValue("SupersaleRewardGiven");

        if (data.GetValue("lastHyperAdXShow") != null)
            lastHyperAdXShow = (int) data.GetValue("lastHyperAdXShow");

        if (data.GetValue("lastViralitySendTime") != null)
            ViralityLastSend = (int) data.GetValue("lastViralitySendTime");

        if (data.GetValue("viralitySendCount") != null)
            ViralitySendCount = (int) data.GetValue("viralitySendCount");

        if (data.GetValue("feedbackSended") != null)
            feedbackSended = (bool) data.GetValue("feedbackSended");

        if (data.GetValue("isAuthDeclined") != null)
            isAuthDeclined = (bool) data.GetValue("isAuthDeclined");

        if (data.GetValue("isAuthenticated") != null)
            isAuthenticated = (bool) data.GetValue("isAuthenticated");


        session = data.GetValue("session_count") != null ? (int) data.GetValue("session_count") : 0;

        integrationStatistics.LoadFromSave(data.GetValue("integrationStatistics"));
        // Read here and possibly replaced just below.
        SessionID = data.GetValue("sessionID") != null ? (int) data.GetValue("sessionID") : 1;
        SessionEndTime = data.GetValue("sessionEndTime") != null ? (long) data.GetValue("sessionEndTime") : 0;
        SessionBeginTime = data.GetValue("sessionBeginTime") != null ? (long) data.GetValue("sessionBeginTime") : 0;
        RegisterTime = data.GetValue("registerTime") != null ? (long) data.GetValue("registerTime") : 0;
        PaymentsCount = data.GetValue("paymentsCount") != null ? (int) data.GetValue("paymentsCount") : 0;
        PaymentsAmount = data.GetValue("paymentsAmount") != null ? (int) data.GetValue("paymentsAmount") : 0;
        showPromotionTime = data.GetValue("showPromotionTime") != null ? (int) data.GetValue("showPromotionTime") : 0;
        // A session id waiting in Main.instance.pfevents takes priority. It is adopted, the begin
        // time is set to now, and the pending id is zeroed so it is used only once.
        if (Main.instance.pfevents.sessionID > 0)
        {
            Debug.Log("save new sessionID " + Main.instance.pfevents.sessionID + " from ParseData ");
            SessionBeginTime = PFExtension.GetTimestampInMilliseconds();
            SessionID = Main.instance.pfevents.sessionID;
            Main.instance.pfevents.sessionID = 0;
        }
        else
        {
            SessionID = data.GetValue("sessionID") != null ? (int)data.GetValue("sessionID") : 1;
        }
    }

    /// <summary>
    /// Reads boost counts by id. With raw set, data is the boosts object itself rather than a whole
    /// save. Keys and values go through Convert.ToInt32 because SerializeBoosts writes them as
    /// strings. Ids present overwrite existing counts; ids absent keep theirs.
    /// </summary>
    public void ParseBoosts(JObject data, bool raw = false)
    {
        JToken jBoosts = data["boosts"];
        if (raw)
            jBoosts = data;

        JObject itemsDict = JObject.Parse(jBoosts.ToString());
        foreach (var boost in itemsDict)
        {
            int id = Convert.ToInt32(boost.Key);
            int count = Convert.ToInt32(boost.Value);
            boosts [id] = count;
        }
    }

    /// <summary>
    /// With raw set, data is the buff object itself, and existing buffs are cleared first; a
    /// whole-save parse relies on LoadFromSave having cleared them. A missing "buffs" key leaves
    /// the buffs untouched.
    /// </summary>
    public void ParseBuff(JObject data, bool raw = false)
    {
        JToken jBuff = data["buffs"];
        if (raw)
        {
            UserData.instance.buffs.Clear();
            jBuff = data;
        }
        if (jBuff == null)
            return;

        JObject jObject = JObject.Parse(jBuff.ToString());
        foreach (var buff in jObject)
        {
            UserBuffData buffData = new UserBuffData();
            int buffId = Convert.ToInt32(buff.Key);
            // The max-life buff keeps default data because AddBuff rebuilds it with zero time
            // anyway.
            if (buffId != BuffLibrary.ID_MAX_LIFE)
            {
                try
                {
                    buffData.LoadFromSave(buff.Value);
                }
                catch (Exception e)
                {
                    Debug.LogError("Вот и ошибочка - buff.Value " + buff.Value + " buff.ID " + buffId + " " + e.Message +
                                   " " + e.StackTrace);
                }
            }
            
            
            // Runs even when LoadFromSave failed, so the buff is added with whatever data it has.
            // AddBuff keeps only the infinite-life and max-life kinds.
            AddBuff(buffId, buffData);
        }
    }

    protected void ParseLife(JObject data)
    {
        JToken jLife = data["life"];
        life.LoadFromSave(jLife);
    }

    /// <summary>
    /// With raw set, data is the catch-me object itself rather than a whole save.
    /// </summary>
    public void ParseCatchMe(JObject data, bool raw = false)
    {
        JToken jUserCatchMeData = data["catchMe"];
        if (raw)
            jUserCatchMeData = data;
        catchMe.LoadFromSave(jUserCatchMeData);
    }

    /// <summary>
    /// With raw set, data is the video-ads object itself rather than a whole save.
    /// </summary>
    public void ParseVideoAds(JObject data, bool raw = false)
    {
        JToken jUserVideoAdsData = data["userVideoAds"];
        if (raw)
            jUserVideoAdsData = data;

        userVideoAds.LoadFromSave(jUserVideoAdsData);
    }

    /// <summary>
    /// With raw set, data is the money object itself rather than a whole save.
    /// </summary>
    public void ParseMoney(JObject data, bool raw = false)
    {
        JToken jMoney = data["money"];
        if (raw)
            jMoney = data;
        UserData.instance.money.LoadFromSave(jMoney);
    }

    protected void ParseLevelStatistics(JObject data)
    {
        JToken jLevelStatistics = data["levelStatistics"];
        UserData.instance.levelStatistics.LoadFromSave(jLevelStatistics);
    }

    protected void ParseVirality(JObject data)
    {
        // Goes through the viralityCount setter, so onMessageCountChange fires.
        UserData.instance.viralityCount = Convert.ToInt32(data["virality"]);
    }

    private void ParseTutorial(JObject data)
    {
        JToken tutorialToken = data["tutorial"];
        tutorial.LoadFromSave(tutorialToken);
    }

    private void ParseViralityFriends(JObject data)
    {
        // The value is JSON array text made by Concat. Entries overwrite times for ids already
        // present; ids missing from the save stay in the dictionary.
        if (data["friendsRequestLife"] == null)
            return;
        JToken jFriends = data["friendsRequestLife"]; //вся анкета с сервера
        JArray jObject = JArray.Parse(jFriends.ToString());
        foreach (var friend in jObject)
        {
            if (!FriendsRequestLife.ContainsKey(friend["id"].ToString()))
                FriendsRequestLife.Add(friend["id"].ToString(), friend["time"].ToString());
            else
                FriendsRequestLife[friend["id"].ToString()] = friend["time"].ToString();
        }
    }

    #endregion

    #region SAVE METHODS

    /// <summary>
    /// Writes the local save and then, unless saveToCloud is false, tries a cloud upload. Nothing
    /// is written while the level table is empty.
    /// </summary>
    public void Save(bool saveToCloud = true)
    {
        Debug.Log("=== Saving game, save to cloud: " + saveToCloud);
        // An empty level table means the profile has not been loaded yet. Saving now would
        // overwrite real progress with an empty profile, so the save is skipped.
        if (levelStatistics.dict.Count == 0)
        {            
            Debug.LogWarning(string.Format("=== UserData.Save: UnlockedLevel {0} levelStatistics {1} isLoad {2}", CurrentUnlockedLevel?.dotID, levelStatistics.dict.Count, GlobalSceneManager.instance.isLoad));
            return;
        }
        // The full profile is serialized on every save, not only the changed fields.
        string JSON = MakeJsonData();
        SaveData(JSON);
        if (!saveToCloud) return;
        SaveInCloud();
    }

    /// <summary>
    /// Uploads only when a CloudDelegate exists in the scene and isCloudChainInited is set. The
    /// local platform uses a fixed file name. Other platforms append socialID and upload only if
    /// isCloudAuthSynced is set or the currency2 balance is at least cloudMoneyTmp; for example,
    /// with cloudMoneyTmp 500, a balance of 300 and no sync, nothing is uploaded.
    /// </summary>
    private void SaveInCloud()
    {
        Debug.Log("=== Trying to save in cloud");
        CloudDelegate cloudDelegate =
            UnityEngine.Object.FindObjectOfType<Garmerel.Native.Crossplatform.Cloud.CloudDelegate>();
        if (cloudDelegate == null) return;
        if (!isCloudChainInited)
        {
            Debug.Log("=== Cloud save failed: isCloudChainInited is false");
            return;
        }
        if (SettingsManager.IsPlatform(PlatformLocal.name))
        {
            cloudDelegate.SaveToCloud("indikot_vk");
        }
        else
        {
            if (isCloudAuthSynced || money.GetCount("currency2") >= cloudMoneyTmp)
                cloudDelegate.SaveToCloud("indikot_vk" + socialID);
        }
    }

    /// <summary>
    /// Deletes the cloud file under the same name SaveInCloud uses, with socialID appended on
    /// non-local platforms. It does nothing when no CloudDelegate is in the scene.
    /// </summary>
    public void DeleteCloudSave()
    {
        Debug.Log("=== Trying to delete cloud save");
        CloudDelegate cloudDelegate =
            UnityEngine.Object.FindObjectOfType<Garmerel.Native.Crossplatform.Cloud.CloudDelegate>();
        if (cloudDelegate == null) return;
        string fileName = "indikot_vk";
        if (!SettingsManager.IsPlatform(PlatformLocal.name)) fileName = fileName + instance.socialID;
        if (string.IsNullOrEmpty(fileName)) return;
        cloudDelegate.DeleteSave(fileName);
    }

    /// <summary>
    /// Builds the save as one JSON object and returns its text. Keys must stay in step with
    /// ParseData, or the value is lost on the next load. Some values are nested objects, others are
    /// strings holding JSON (tutorial, friendsRequestLife) or comma-joined lists (viralityFriends,
    /// notAppInvites, integrations).
    /// </summary>
    public string MakeJsonData()
    {
        var data = new JObject
        {
            {"session_count", session},
            {"boosts", SerializeBoosts()},
            {"buffs", SerializeBuffs()},
            {"life", SerializeLife()},
            {"catchMe", SerializeCatchMe()},
            {"userVideoAds", SerializeVideoAds()},
            {"statues", statues.ToJson()},
            {"money", SerializeMoney()},
            {"levelStatistics", SerializeLevelStatistics()},
            {"virality", SerializeViralityCount()},
            {"tutorial", SerializeTutorial()},
            {"uid", uid},
            {"socialID", socialID},
            {"socialUID", socialUID},
            {"outer_id", outerId},
            {"isFirstRunVK", isFirstRunVK},
            {"name", name},
            {"bulbulyator", bulbulyatorActive},
            {"appRate", appRateDone},
            {"isBulbulyatorForceShowed", isBulbulyatorForceShowed},
            {"notificationIOS", notificationAllowDone},
            {"likeGroup", likeGroupDone},
            {"shareFriends", shareFriendsDone},

            {"firstName", firstName},
            {"lastName", lastName},
            {"bdate", bdate},
            {"sex", sex},
            {"age", age},
            {"country", country},
            {"city", city},
            {"avatar", avatar},
            {"localTimestamp", initTimestamp},
            {"sendRequestCount", sendRequestCount},
            {"secondaryPanel_reqCount", secondaryPanel_requestCount},
            {"viralityFriends", SerializeFriends()},
            {"notAppInvites", Concat(notAppInvites)},
            {"viralityFriendsUpdateTime", viralityFriendsUpdateTime},
            {"dailyBonusLastTaken", dailyBonusLastTaken},
            {"dailyBonusDelta", dailyBonusDelta},
            {"dailyBonusLastInc", dailyBonusLastInc},
            {"dailyBonusGrade", dailyBonusGrade},
            {"secondaryPanelLastReq", secondaryPanel_lastRequest.Ticks},
            {"showNotificationWindow", showNotificationWindow},
            {"showRateApp", showRateApp},
            {"lastShowRateApp", lastShowRateApp},
            {"MainNotification", mainNotification},
            {"LiveNotification", liveNotification},
            {"NewsNotification", newsNotification},
            {"SpecialNotification", specialNotification},
            {"PostsNotification", postsNotification},
            {"LastLevelOpenedOnMap", iLastLevelOpenedFromMap},
            {"specialBoostPurchased", specialBoostPurchased},
            {"isFirstLoggedin", isFirstLoggedin},
            {"isFirstStarted", isFirstStarted},
            {"friendsRequestLife", SerializeFriendsRequestLife()},
            {"integrations", Concat(integrations)},
            {"integrationStatistics",integrationStatistics.GetStatisticsJson()},
            {"isCloudAuthSynced", isCloudAuthSynced},

            {"lastTimeBank", lastTimeBank},
            {"lastTimeLife", lastTimeLife},

            {"lastSpecialOfferTimestamp", lastSpecialOfferTimestamp},
            {"specialOfferState", (int) lastSpecialOfferState},
            {"SupersaleRewardGiven", supersaleRewardGiven},
            {"lastHyperAdXShow", lastHyperAdXShow},

            {"lastViralitySendTime", ViralityLastSend},
            {"viralitySendCount", ViralitySendCount},
            {"sessionID", SessionID},
            {"sessionEndTime", SessionEndTime},
            {"sessionBeginTime", SessionBeginTime},
            {"registerTime", RegisterTime},
            {"paymentsAmount", PaymentsAmount},
            {"paymentsCount", PaymentsCount},
            {"feedbackSended", feedbackSended},
            {"isAuthDeclined", isAuthDeclined},
            {"isAuthenticated", isAuthenticated},
            {"showPromotionTime", showPromotionTime}
        };
        return data.ToString();
    }

    /// <summary>
    /// Only a positive "creation" value replaces RegisterTime; zero, negative or absent values
    /// leave it as it is.
    /// </summary>
    private void CheckRegisterStamp(JToken source)
    {
        if (source == null) return;
        if ((source["creation"] != null) && ((long) source["creation"] > 0))
        {
            RegisterTime = (long) source["creation"];
        }
    }

    /// <summary>
    /// Counts are written as strings; ParseBoosts converts them back with Convert.ToInt32.
    /// </summary>
    public JObject SerializeBoosts()
    {
        JObject boosts = new JObject();

        foreach (var boost in UserData.instance.boosts)
        {
            string key = boost.Key.ToString();
            string value = boost.Value.ToString();

            boosts.Add(key, value);
        }

        return boosts;
    }

    /// <summary>
    /// Each buff is written under its id as text with the object from its ToJson.
    /// </summary>
    public JObject SerializeBuffs()
    {
        JObject buffs = new JObject();

        foreach (var buff in UserData.instance.buffs)
        {
            string key = buff.Key.ToString();
            JObject value = buff.Value.ToJson();

            buffs.Add(key, value);
        }
        return buffs;
    }

    public JObject SerializeLife()
    {
        return UserData.instance.life.ToJson();
    }

    public JObject SerializeCatchMe()
    {
        return UserData.instance.catchMe.ToJson();
    }

    public JObject SerializeVideoAds()
    {
        return UserData.instance.userVideoAds.ToJson();
    }

    public JObject SerializeMoney()
    {
        return UserData.instance.money.ToJson();
    }

    public JObject SerializeLevelStatistics()
    {
        return UserData.instance.levelStatistics.ToJson();
    }

    protected int SerializeViralityCount()
    {
        return UserData.instance.viralityCount;
    }

    private string SerializeTutorial()
    {
        return UserData.instance.tutorial.ToJson();
    }

    private string SerializeFriendsRequestLife()
    {
        return Concat(FriendsRequestLife);
    }

    private string SerializeFriends()
    {
        return Concat(UserData.instance.viralityFriends);
    }

    #endregion

    #region OTHER METHODS

    /// <summary>
    /// Turns the dictionary into JSON array text. For example {"12": "1700"} becomes an array
    /// holding {"id": "12", "time": "1700"}. ParseViralityFriends reads this form back.
    /// </summary>
    public static string Concat(Dictionary<string, string> array)
    {
        JArray retJArray = new JArray();
        foreach (var key in array.Keys)
        {
            JObject currentArray = new JObject();
            currentArray.Add("id", key);
            currentArray.Add("time", array[key]);
            retJArray.Add(currentArray);
        }

        return retJArray.ToString();
    }

    /// <summary>
    /// Joins items with commas and drops the trailing one: ["a", "b"] gives "a,b", and an empty
    /// list gives an empty string. An item that contains a comma becomes two entries when split on
    /// load.
    /// </summary>
    public static string Concat(IEnumerable<string> array)
    {
        StringBuilder sb = new StringBuilder();
        foreach (string item in array)
            sb.Append(item + ",");

        if (sb.Length > 0)
            sb.Remove(sb.Length - 1, 1);

        return sb.ToString();
    }

    protected void SaveData(string data)
    {
        UserDataManager.SetUserData(data);
    }

    #endregion

    #region VK METHODS

    /// <summary>
    /// Applies only when the build name equals PFEvents.VK_AND. Each call counts one send and
    /// saves. When the count reaches Controls.instance.viralitySendMaxCount, the send time is
    /// stamped and the count returns to 0; with a limit of 3, the third call stamps and resets.
    /// </summary>
    public void TryBlockVirality()
    {
        if (Main.instance.pfevents.BuildName() == PFEvents.VK_AND)
        {
            ViralitySendCount++;
            if (ViralitySendCount >= Controls.instance.viralitySendMaxCount)
            {
                UserData.instance.ViralityLastSend = PFExtension.GetTimestamp();
                ViralitySendCount = 0;
            }
            UserData.instance.Save();
        }
    }

    #endregion

    #region SHORT BOOST AND BUFFS SEGMENT

    /// <summary>
    /// Adds to a positive count; otherwise the stored value becomes count itself. Example: 3 held
    /// plus 2 gives 5, while a stored -1 plus 2 gives 2.
    /// </summary>
    public void AddBoost(int id, int count)
    {
        int currentCount = boosts.ContainsKey(id) ? boosts[id] : 0;

        boosts[id] = currentCount > 0 ? currentCount + count : count;
        if (onBoostCountChange != null) onBoostCountChange();

    }

    /// <summary>
    /// Infinite-life buffs extend an existing entry by the library time or store the given data
    /// (new data starting now if none), then restore lives fully. The max-life buff raises the
    /// temporary life cap. Any other kind of buff is not stored.
    /// </summary>
    public void AddBuff(int id, UserBuffData buffData = null)
    {
        BuffLibItem buffLibItem = BuffLibrary.instance.GetItem(id);
        if (buffLibItem.isInfinityLifeOneHour || buffLibItem.isInfinityLifeThreeHours)
        {
            if (UserData.instance.buffs.ContainsKey(id))
                // Если бафф - инфинити и он уже есть - то мы тупо увеличиваем время действия этого баффа
                UserData.instance.buffs[id].BuffDuration += buffLibItem.time;
            else
            {
                // Если бафф - инфинити, но нет ни одного бафа - то просто добавляем его в словарь баффов
                if (buffData == null)
                {
                    buffData = new UserBuffData(PFExtension.GetTimestamp(), buffLibItem.time);
                }
                UserData.instance.buffs.Add(id, buffData);
            }
            UserData.instance.life.RestoreFully();
        }
        else if (buffLibItem.isMaxLife)
        {
            // The max-life buff raises the temporary life cap and is stored with zero time; one
            // already held is stored over.
            UserData.instance.life.ChangeTempMaxCount(buffLibItem.bonus.maxLiving);
            buffData = new UserBuffData(0, 0);
            UserData.instance.buffs[id] = buffData;
        }
    }


    /// <summary>
    /// Id 12 always ends at 0 without reading the dictionary. Any other id must already be a key,
    /// or the indexer throws KeyNotFoundException. Counts never go below 0: 1 becomes 0, and 0
    /// stays 0.
    /// </summary>
    public void DecrementBoost(int boost)
    {
        var currentBoostCount = boost == 12 ? 0 : boosts[boost];

        boosts[boost] = currentBoostCount > 0 ? currentBoostCount - 1 : 0;
        if (onBoostCountChange != null) onBoostCountChange();
    }

    #endregion

    #region DROP WORK

    /// <summary>
    /// Applies each item in order through ApplyDrop.
    /// </summary>
    public void ApplyDrops(Drops drops)
    {
        foreach (var dropItem in drops.items)
        {
            ApplyDrop(dropItem);
        }
    }

    /// <summary>
    /// Dispatches on the drop type; a drop of any other type changes nothing.
    /// </summary>
    public void ApplyDrop(BaseDropItem drop)
    {
        if (drop is MoneyDropItem)
        {
            MoneyDropItem moneyDropItem = drop as MoneyDropItem;
            money.AddCount(moneyDropItem.currency, moneyDropItem.count);
        }
        else if (drop is LifeDropItem)
        {
            LifeDropItem lifeDropItem = drop as LifeDropItem;
            life.ChangeCount(lifeDropItem.count);
            // A life drop also moves the auto-increment time, so the refill timer starts again
            // from this grant.
            UserData.instance.life.UpdateLastAutoIncrementTime();
        }
        else if (drop is BoostDropItem)
        {
            BoostDropItem boostDropItem = drop as BoostDropItem;
            AddBoost(boostDropItem.libItem, boostDropItem.count);
        }
        else if (drop is BuffDropItem)
        {
            BuffDropItem buffDropItem = drop as BuffDropItem;
            // No buff data is passed, so AddBuff creates it with the current time.
            AddBuff(buffDropItem.id);
        }
    }

    #endregion

    #region TEST METHODS

    /// <summary>
    /// Returns false only when the buff is present with no time left, and removes it then. In every
    /// other case, including an id that is not held, it returns true.
    /// </summary>
    public bool IsInfinityLifeBuffActive(int buffId)
    {
        if (UserData.instance.buffs.ContainsKey(buffId) && UserData.instance.buffs[buffId].GetTimeLeft() == 0)
        {
            UserData.instance.buffs.Remove(buffId);
            return false;
        }
        else
            return true;
    }

    #endregion

    #region DAILY BONUS INFO

    /// <summary>
    /// Online, returns the server date truncated to midnight. Offline, returns the device time plus
    /// dailyBonusDelta ticks, not truncated.
    /// </summary>
    public DateTime GetServerTime()
    {
        DateTime currenTime = ServerTimestampHandler.ServerTime.Date;
        if (!DeviceInfo.IsNetworkAvailable())
        {
            currenTime = new DateTime(DateTime.Now.Ticks + dailyBonusDelta);
        }
        return currenTime;
    }

    /// <summary>
    /// Works out days since the bonus was last taken, from server date online or device time plus
    /// dailyBonusDelta offline, and restarts the bonus when needed. Example: taken one day ago
    /// gives dayPassed 1 and no reset; taken two days ago gives 2, so the grade goes back to 1 and
    /// dailyBonusLastInc becomes the current time. A grade of 6 or -1 also resets. lastIncTotalDays
    /// is only logged.
    /// </summary>
    public DateTime CalcDailyBonus()
    {
        DateTime currenTime = ServerTimestampHandler.ServerTime.Date;

        Debug.Log(string.Format("-== dailyBonusLastTaken = {0}; DateTime = {1}", dailyBonusLastTaken, dailyBonusLastTaken.TimestampToDateTimeUtc()));

        double dayPassed = (currenTime.Date - dailyBonusLastTaken.TimestampToDateTime().Date).TotalDays;

        if (!DeviceInfo.IsNetworkAvailable())
        {
            Debug.Log("-== NON INTERNET Date + delta: " + new DateTime(DateTime.Now.Ticks + dailyBonusDelta).Date);
            currenTime = new DateTime(DateTime.Now.Ticks + dailyBonusDelta);
            dayPassed = (currenTime.Date - dailyBonusLastTaken.TimestampToDateTimeUtc().Date).TotalDays;
        }

        Debug.Log(string.Format("-== UserData.CalcDailyBonus : currenDate {0} dailyBonusLastTaken {1} dayPassed {2}",
            currenTime, dailyBonusLastTaken, dayPassed));

        int lastIncTotalDays =
            (int) (currenTime.Date - dailyBonusLastInc.TimestampToDateTimeUtc().Date).TotalDays;
        Debug.Log("-== PFExtension.TimestampToDate(dailyBonusLastInc).Date: " + dailyBonusLastInc.TimestampToDateTimeUtc().Date);
        Debug.Log("-== lastIncTotalDays: " + lastIncTotalDays);

        if (dayPassed > 1 || dailyBonusGrade > 5 || dailyBonusGrade < 0)
        {
            dailyBonusGrade = 1;
            Debug.Log("-== db day set to " + dailyBonusGrade);
            dailyBonusLastInc = currenTime.GetTimestamp();
        }

        return currenTime;
    }

    /// <summary>
    /// Clears the offline offset and moves both bonus stamps back by 86400, one day in these
    /// timestamps, so the next calculation treats the bonus as last taken a day ago.
    /// </summary>
    public void UseDailyBonusHack()
    {
        dailyBonusDelta = 0;

        dailyBonusLastInc = DateTime.Now.GetTimestamp() - 86400;
        dailyBonusLastTaken = DateTime.Now.GetTimestamp() - 86400;
    }

    #endregion

    #region VIRALITY

    /// <summary>
    /// Removes from both passed lists every friend whose life request in FriendsRequestLife was
    /// made today; the callers' lists are changed in place.
    /// </summary>
    public void InitializeViralityFriends(List<BaseFriendData> appNotFriends, List<BaseFriendData> appFriends)
    {
        var friends = FriendsRequestLife;
        foreach (string friendId in friends.Keys)
        {
            InitializeViralityFriend(appFriends, friendId);
            InitializeViralityFriend(appNotFriends, friendId);
        }
    }

    /// <summary>
    /// A friend is dropped only when the request date and the current date, both from local
    /// timestamps, are the same calendar day. The stored time must parse as int, or int.Parse
    /// throws.
    /// </summary>
    private void InitializeViralityFriend(List<BaseFriendData> friends, string friendId)
    {
        BaseFriendData oldFriend = FindFriend(friends, friendId);
        if (oldFriend == null)
            return;

        int invitationTimestamp = int.Parse(FriendsRequestLife[friendId]);
        int currentTimestamp = PFExtension.GetLocalTimestamp ();
        DateTime invitationTime = invitationTimestamp.TimestampToDate().Date;
        DateTime currentTime = currentTimestamp.TimestampToDate().Date;
        if (invitationTime == currentTime)
        {
            friends.Remove(oldFriend);
        }
    }

    /// <summary>
    /// Returns the first friend whose id matches. On "vk" and "ok" the social id is compared;
    /// elsewhere the id is first and last name joined with no separator, so "Ann" and "Lee" match
    /// "AnnLee".
    /// </summary>
    private static BaseFriendData FindFriend(List<BaseFriendData> friends, string friendId)
    {
        foreach (BaseFriendData tmpFriend in friends)
        {
            if (SettingsManager.IsPlatform("vk") || SettingsManager.IsPlatform("ok"))
            {
                string convertedFriendId = tmpFriend.SocialId;
                if (convertedFriendId == friendId)
                    return tmpFriend;
            }
            else
            {
                string convertedFriendId = string.Format("{0}{1}", tmpFriend.FirstName, tmpFriend.LastName);
                if (convertedFriendId == friendId)
                    return tmpFriend;
            }
        }

        return null;
    }

    /// <summary>
    /// Records or refreshes the request time for the friend as the current timestamp.
    /// </summary>
    public void AddFriendsRequestLife(string friendId)
    {
        if (!FriendsRequestLife.ContainsKey(friendId))
            FriendsRequestLife.Add(friendId, PFExtension.GetTimestamp().ToString());
        else
            FriendsRequestLife[friendId] = PFExtension.GetTimestamp().ToString();
    }

    #endregion

    #region TIMESTAMP

    /// <summary>
    /// Resets only viralityCount, which also fires onMessageCountChange.
    /// </summary>
    private void Clean()
    {
        viralityCount = 0;
    }

    /// <summary>
    /// The setter notifies listeners on every assignment, even when the value does not change.
    /// </summary>
    public int viralityCount
    {
        get { return messageCount; }
        set
        {
            messageCount = value;
            if (onMessageCountChange != null) onMessageCountChange();
        }
    }

    /// <summary>
    /// Keeps a daily window starting at midnight and zeroes sendRequestCount once more than a day
    /// has passed. Timestamps here are in seconds (3600 per hour, 86400 per day). Example: with the
    /// window at midnight M and now M+90000, the difference 90000 exceeds 86400, so the window
    /// moves to today's midnight. Exactly 86400 does not reset.
    /// </summary>
    public void CheckLocalTimestamp()
    {
        int timestamp = PFExtension.GetLocalTimestamp ();
        // Проверяем, есть ли первоначальное значение.
        if (initTimestamp == 0)
        {
            // В противном случае запоминаем timestamp
            initTimestamp = PFExtension.Get12amTimestamp (timestamp);
        }
        int difference = timestamp - initTimestamp;
        // The clock is behind the stored start, so the window restarts at the current day's
        // midnight.
        if (difference < 0)
        {
            initTimestamp = PFExtension.Get12amTimestamp(timestamp);
            difference = timestamp - initTimestamp;
        }
        float differenceInHours = difference/3600.0f;

        Debug.Log(string.Format("-== current timestamp = {0}, previous timestamp = {1}, delta in hours = {2}",
            timestamp, initTimestamp, differenceInHours));
        // Если время (12 часов ночи) прошло - сбрасываем значения
        if (difference > 86400)
        {
            initTimestamp = PFExtension.Get12amTimestamp (timestamp);
            sendRequestCount = 0;
        }
    }

    #endregion

    #region VIRALITY

    /// <summary>
    /// Refills the invitation queue with a shuffled copy of FriendsManager.nonAppFriendsList, so
    /// the manager's list itself is not reordered. It empties notAppInvites and stamps the refill
    /// time for the 24-hour check.
    /// </summary>
    private void PopulateViralityFriends()
    {
        List<BaseFriendData> tmpNonAppFriends = new List<BaseFriendData>(FriendsManager.nonAppFriendsList);
        ArrayHelper.Shuffle(tmpNonAppFriends);
        viralityFriends = new List<string>();
        notAppInvites.Clear();
        foreach (BaseFriendData viralityFriend in tmpNonAppFriends)
        {
            viralityFriends.Add(viralityFriend.SocialId);
        }
        viralityFriendsUpdateTime = DateTime.Now.ToString();
    }

    /// <summary>
    /// Refills the queue when it was never filled or at least 24 hours have passed since the stored
    /// refill time; otherwise the current queue stays.
    /// </summary>
    public void InitializeViralityFriends()
    {
        if (string.IsNullOrEmpty(viralityFriendsUpdateTime))
        {
            PopulateViralityFriends();
        }
        else
        {
            DateTime currentTime = DateTime.Now;
            DateTime oldTime = DateTime.Parse(viralityFriendsUpdateTime);
            if (currentTime.Subtract(oldTime) >= new TimeSpan(24, 0, 0))
            {
                PopulateViralityFriends();
            }
        }
    }

    public bool HasViralityFriends()
    {
        // An empty entry left by splitting an empty saved string still counts as a friend here.
        bool hasFriends = viralityFriends.Count > 0;

        return hasFriends;
    }

    /// <summary>
    /// Pops from the front and skips ids already in notAppInvites by calling itself again. Example:
    /// queue [a, b] with a already invited drops a and returns b, recording b. Returns an empty
    /// string once the queue runs out; each skip removes an entry, so the calls end.
    /// </summary>
    public string GetViralityFriend()
    {
        if (viralityFriends.Count > 0)
        {
            string friend = viralityFriends[0];
            viralityFriends.RemoveAt(0);
            
            if(notAppInvites.IndexOf(friend) >= 0)
            {
                return GetViralityFriend();
            }
            notAppInvites.Add(friend);
            
            return friend;
        }
        else
            return string.Empty;
    }

    #endregion

    /// <summary>
    /// Runs succes when Controls.instance.isOnVirality is set. Otherwise it hides the loading
    /// window and shows the virality info window, passing fail to it rather than calling it here.
    /// </summary>
    public static void IsOnVirality(Action succes, Action fail = null)
    {
        if (Controls.instance.isOnVirality)
        {
            if (succes != null) succes();
        }
        else
        {
            WindowsManager.instance.HideLoading();
            WindowsManager.instance.ShowInfoVirality(fail);
        }
    }
}

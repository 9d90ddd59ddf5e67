/*
 * Persistent application root, kept as a static instance across scene loads. Awake initialises
 * native services, notifications, the social platforms and Google Play Games, and Start loads
 * saved friend invitations and authenticates. Pause and resume are routed to the level or map
 * scene, and user data is saved on quit and destroy unless a load is in progress. Update raises
 * onEscapeClick for the Escape key unless a tutorial scenario blocks it. Static helpers map the
 * system language to a locale code, open the support page in a web view and classify orientations.
 */
using UnityEngine;
using System.Collections;
using TALTETRA;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Garmerel.Native.Crossplatform;
using Garmerel.Native.ThirdParty.Crossplatform;
using Assets.Game.Scripts.SocialNetworking.VK;
using Assets.Game.Scripts.SocialNetworking.OK;
using Assets.Game.Scripts.SocialNetworking;
using System;

public class Main : MonoBehaviour
{
    public const string DEFAULT_LANGUAGE = "ru";
    public const string FBPermissions = "email, public_profile, publish_actions, user_birthday, user_friends, user_games_activity";

    /// <summary>
    /// Set in Awake; other scripts such as MarketScene reach the app root through it.
    /// </summary>
    public static Main instance { get; private set; }

    public PFEvents pfevents;

    public delegate void EscapeHandler();
    /// <summary>
    /// Raised from Update on Escape; scene and UI scripts subscribe to it to handle the back
    /// action.
    /// </summary>
    public event EscapeHandler onEscapeClick;
    public IServer server = new Server();

    public static string googleLeaderbordID = "YOUR_GOOGLE_LEADERBOARD_ID";
    public static string iosLeaderbordID = "12345";
    public static string appStoreLink = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
    public static string playStoreLink = "market://details?id=com.garmerel.indianacat";

    public static int messageShowCount = 0;
    public static bool dailyBonusShown = false;
    public static bool feedBackShow = false;
    public static bool integrationNewsShown = false;

    public bool saveBlock = false;
    public bool isRooted = false;

    bool shownQuitConfirm = false;

    public int prevMessageCount = 0;
    public static ScreenOrientation screenOrientation;

    public bool isAmazonBuild = false;

    public static bool showDefaultAds = false;

    private static Action<bool> pendingResultCallback = null;
    private static Action pendingCallback = null;

    //-----INIT-----
    void Awake()
    {
        // Assigned before any other setup, so code run from the calls below can already use
        // Main.instance.
        instance = this;

        pfevents = gameObject.AddComponent<PFEvents>();

        MobileNotification.Init();
        MobileNotification.CancelAll();

        DeviceInfo.Init();
        SharedPrefs.Init();
        AndroidUI.EnableFullScreen();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;
        Application.backgroundLoadingPriority = ThreadPriority.High;
        // Keeps this object, and so instance, alive across scene loads.
        DontDestroyOnLoad(gameObject);
        isRooted = DeviceInfo.IsRooted;
        SocialInit();

        // Configures Google Play Games with saved games and activates it as the Social platform
        // that Start then authenticates.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
                .Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
    }

    void SocialInit()
    {
        Assets.Game.Scripts.SocialNetworking.VK.PlatformVK.Instance.Init(null);
        PlatformOK.Instance.Init(null);
    }

    void OnApplicationPause(bool pause)
    {
        // pause true means the app went to the background; in a level the game is paused before
        // tracking stops.
        if (pause)//свернули
        {
            if (GlobalSceneManager.instance.IsLevelScene())
            {
                PlayPanel.instance.Pause();
            }

            DebugLogger.PauseTracking();
        }
        else//развернули
        {
            // On resume with auto or unknown orientation, ResetOrientation sets auto-rotation
            // again after a one-second delay.
            if (Screen.orientation == ScreenOrientation.AutoRotation || Screen.orientation == ScreenOrientation.Unknown)
            {
                StartCoroutine(ResetOrientation(ScreenOrientation.AutoRotation));
            }

            DeviceInfo.Init();
            AndroidUI.EnableFullScreen();

            if (GlobalSceneManager.instance.IsLevelScene())
            {
                // Gameplay resumes only when no window is open, so a dialog that was showing stays
                // modal.
                if (WindowsManager.instance.GetOpenWindowsCount() == 0)
                    PlayPanel.instance.Resume();
            }
            else if (GlobalSceneManager.instance.IsMapScene())
            {
                prevMessageCount = UserData.instance.viralityCount;
                // Subscribes for a single change, because OnMessageCountChange unsubscribes itself
                // on its first call; each map-scene resume adds one subscription.
                UserData.instance.onMessageCountChange += OnMessageCountChange;

                PresentsUI.GetPresentsCount();
            }

            // Life auto-increment is checked only when no scene load is in progress.
            if (!GlobalSceneManager.instance.isLoad)
            {
                UserData.instance.life.CheckAutoIncrement();
            }
        }
    }

    IEnumerator ResetOrientation(ScreenOrientation orientation = ScreenOrientation.AutoRotation)
    {
        yield return new WaitForSeconds(1f);
        Screen.orientation = orientation;
    }

    void OnMessageCountChange()
    {
        UserData.instance.onMessageCountChange -= OnMessageCountChange;

        // Presents show only when the count rose, e.g. 3 at resume and 5 now; an equal or lower
        // count only unsubscribes.
        if (UserData.instance.viralityCount > prevMessageCount)
        {
            messageShowCount++;
            GlobalSceneManager.instance.ShowPresents();
        }
    }

    /// <summary>
    /// Initialises content, preloads gems and fetches friends; callback, which may be null, is
    /// invoked from the friends request's completion, and the notification component is added here
    /// too.
    /// </summary>
    public void PostLoad(System.Action callback)
    {
        Debug.Log("POST LOAD");
        ContentHelper.instance.Init();
        ContentHelper.instance.PreloadGems(30);
        FriendsManager.Get(false, () =>
        {
            if (callback != null)
                callback();
        });

        AddNotificationDelegate();
        Debug.Log("POST LOAD END");
    }

    void Start()
    {
        AppNotification.Init();

        // When the saved invite file exists it is loaded, then DeleteExpiredFriendLim is called
        // with a 7-day span.
        if (FileManager.GetFileExists(FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/invite.dat"))
        {
            FriendsManager.ReadDicFromFile(FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/invite.dat");
            FriendsManager.DeleteExpiredFriendLim(7d);
        }

        // Authentication is attempted only with network, and a failure is only logged.
        if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            Social.localUser.Authenticate((bool success) =>
            {
                if (!success)
                    Debug.Log("Social error");
            });
        }
    }

    void OnApplicationQuit()
    {
        TutorialController.instance.Clear();

        // Saving is skipped during a scene load, matching OnDestroy.
        if (!GlobalSceneManager.instance.isLoad)
        {
            UserData.instance.Save(false);
        }

        AppNotification.Clear();
    }

    void Update()
    {
        // Called every frame so the navigation bar is hidden again whenever it reappears.
        AndroidUI.HideNavigationBar();

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape is ignored on the map while an unfinished tutorial scenario exists, and
            // anywhere while a scenario is active; otherwise the onEscapeClick subscribers run.
            if (TutorialController.instance.NotEndedScenario > 0 && GlobalSceneManager.instance.IsMapScene()) // если сценарий не закончен
            {
                return; // нельзя нажимать на кнопку escape на карте
            }

            if (TutorialController.currentScenario > 0) // если активен сценарий активности
            {
                return;
            }

            if (onEscapeClick != null)
            {
                onEscapeClick();
            }
        }
    }

    void OnDestroy()
    {
        if (!GlobalSceneManager.instance.isLoad)
        {
            UserData.instance.Save(false);
        }
    }

    //-----PFTIMER-----
    public void PFInvoke(float delay, System.Action callback)
    {
        this.Invoke(delay, callback);
    }

    /// <summary>
    /// Russian, Ukrainian and Belarusian give DEFAULT_LANGUAGE, six other languages get their own
    /// codes, and every other language falls back to en.
    /// </summary>
    public static string GetApplicationSystemLanguage()
    {
        string DEFAULT_LOCALE_SHORT = "en";

        switch (Application.systemLanguage)
        {
            case SystemLanguage.Russian:
            case SystemLanguage.Ukrainian:
            case SystemLanguage.Belarusian:
                DEFAULT_LOCALE_SHORT = DEFAULT_LANGUAGE;
                break;
            case SystemLanguage.French:
                DEFAULT_LOCALE_SHORT = "fr";
                break;
            case SystemLanguage.German:
                DEFAULT_LOCALE_SHORT = "de";
                break;
            case SystemLanguage.Italian:
                DEFAULT_LOCALE_SHORT = "it";
                break;
            case SystemLanguage.Spanish:
                DEFAULT_LOCALE_SHORT = "es";
                break;
            case SystemLanguage.Norwegian:
                DEFAULT_LOCALE_SHORT = "no";
                break;
            case SystemLanguage.Portuguese:
                DEFAULT_LOCALE_SHORT = "por_br";
                break;
        }

        return DEFAULT_LOCALE_SHORT;
    }

    public static void OpenSupportWebView()
    {
        // Generates the unique id first and opens the support page from its completion callback,
        // because the page reads SharedPrefs.UniqueId.
        SharedPrefs.GenerateUniqueId(string.Empty, InitOmnidesk);
    }

    static void InitOmnidesk()
    {
        // Platform tag starts from the default, switches when SettingsManager reports ok, and gets
        // the social id appended once synchronized.
        string platform = "andVK";
        if (SettingsManager.IsPlatform("ok"))
        {
            platform = "andOK";
        }

        if (SettingsManager.IsSynchronized())
        {
            platform += UserData.instance.socialID;
        }

        OmnideskBuilder omnideskBuilder = new OmnideskBuilder();
        string locale = GetApplicationSystemLanguage();
        // Only en and DEFAULT_LANGUAGE are passed on; any other code, e.g. de, becomes en.
        if (locale != "en" && locale != DEFAULT_LANGUAGE)
            locale = "en";

        Omnidesk omnidesk = (Omnidesk)omnideskBuilder.SetLocale(locale)
            .SetPlatform(platform)
            .SetPlatformID(SharedPrefs.UniqueId)
            .SetProjectName("indikot")
            .SetDevice(SystemInfo.deviceModel)
            .SetBuild(DeviceInfo.BundleVersion);

        Debug.Log("Omni desk url : " + omnidesk.GetRequestURL());
        WebView.Instance.OpenUrl(omnidesk.GetRequestURL());
    }

    #region NotificationDelegates
    public void AddNotificationDelegate()
    {
        gameObject.AddComponent<NotificationDelegate>();
    }
    #endregion

    /// <summary>
    /// Unknown counts as landscape along with both landscape sides; every other value gives false.
    /// </summary>
    public static bool IsOrientationLandscape(ScreenOrientation orientation)
    {
        switch (orientation)
        {
            case ScreenOrientation.Unknown:
            case ScreenOrientation.LandscapeLeft:
            case ScreenOrientation.LandscapeRight:
                return true;

            default:
                return false;
        }
    }

    public void LoadImage(string url, System.Action<Texture2D> callback)
    {
        StartCoroutine(LoadImageCoroutine(url, callback));
    }

    /// <summary>
    /// Waits for the download to finish, then passes its texture to callback.
    /// </summary>
    IEnumerator LoadImageCoroutine(string url, System.Action<Texture2D> callback)
    {
        WWW www = new WWW(url);
        yield return www;
        callback(www.texture);
    }
}

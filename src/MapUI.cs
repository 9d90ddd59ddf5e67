/*
 * Drives the map screen's HUD and the popups that greet the player on arrival. Awake wires the
 * buttons, and Start fills the counters from UserData, keeping them current through event handlers
 * that OnDestroy removes. Unless tutorial scenario 100500 still needs running, Start queues popup
 * steps on a CallChain; each step hands control back by calling callChain.ChainComplete, either at
 * once or from the close callback of the window it opens. Public static flags such as
 * NeedShowRateApp and NeedShowBulbulyator are set by the public static checks or by outside code,
 * then read and cleared by the matching step. The class also tracks whether neighbouring maps can
 * be opened offline, and runs the tutorial cat through a second chain.
 */
using UnityEngine;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using static TALTETRA.Request;
using TALTETRA;
using System.Collections;
using Timer = PFExtensions.Timer;
using PFExtensions;

/// <summary>
/// Screen-level MonoBehaviour built on BaseUI, which supplies Awake, Start, OnDestroy and the
/// orientation callbacks that are overridden here.
/// </summary>
public class MapUI : BaseUI
{
    /// <summary>
    /// Awake assigns this, so the property points at the most recently awakened MapUI.
    /// </summary>
    public static MapUI instance { get; private set; }

    /// <summary>
    /// This button has two roles: CheckBulbylator binds it to the bulbulyator window, and
    /// ShowReturnFriendWindow may later bind it to the return-friend window instead.
    /// </summary>
    [SerializeField] GameObject bulbulyatorBtn = null;
    [SerializeField] UILabel bulbulyatorCounter = null;
    [SerializeField] GameObject settingsBtn = null;
    [SerializeField] GameObject marketBtn = null;
    [SerializeField] GameObject moneyBtn = null;
    [SerializeField] GameObject livesBtn = null;
    [SerializeField] GameObject authBtn = null;
    [SerializeField] GameObject mailBtn = null;
    /// <summary>
    /// Hidden in Awake; OnMessageCountChange shows it whenever viralityCount is above zero.
    /// </summary>
    [SerializeField] GameObject mailBtnIndicator = null;
    [SerializeField] GameObject homeBtn = null;
    [SerializeField] GameObject dailyBtn = null;
    [SerializeField] GameObject navigatorBtn = null;
    /// <summary>
    /// Holds the countdown to the next life; UpdateLifeTime shows it only while lives are not full
    /// and no infinite-life buff is running.
    /// </summary>
    [SerializeField] GameObject lifeTimerPanel = null;
    [SerializeField] Navigator navigator;
    [SerializeField] GameObject friendsBtn = null;

    [SerializeField] UILabel starsCountLabel = null;
    [SerializeField] UILabel moneyCountLabel = null;
    [SerializeField] UILabel lifeCountLabel = null;
    [SerializeField] UILabel lifeTimeLabel = null;

    /// <summary>
    /// Starts in its scene state; the supersale availability callback from Awake shows or hides it.
    /// </summary>
    [SerializeField] GameObject _supersaleButton;

    //Integrations
    [SerializeField] IntegrationButtonsGridController _integrationButtonGridController;
    [SerializeField] GameObject _bookPrefab;
    [SerializeField] GameObject _integrationRewardPrefab;
    [SerializeField] GameObject _catchMeRewardPrefab;
    /// <summary>
    /// Set true by CheckNeedShowRateApp or by outside code; TryShowRateApp reads it and then always
    /// sets it back to false.
    /// </summary>
    public static bool NeedShowRateApp { get; set; }
    /// <summary>
    /// Only CheckNeedShowBulbulyator can set this; TryShowBulbulator clears it after its step,
    /// whether or not the window opened.
    /// </summary>
    public static bool NeedShowBulbulyator { get; private set; } // bit hack show Bulbulyator from map
    /// <summary>
    /// Filled in Start with the book and map integration controllers, and each one is asked to
    /// ShowIntegrations.
    /// </summary>
    private List<IIntegrationBase> integrations = new List<IIntegrationBase>();
    /// <summary>
    /// TryShowCatchMeRewardPopup reads this flag and resets it to false every time that step runs.
    /// </summary>
    public static bool NeedShowCatchMeRewardPopup { get; set; }
    /// <summary>
    /// TryShowIntegrationReward reads this flag and resets it after completing its step.
    /// </summary>
    public static bool NeedShowIntegrationReward { get; set; }

    [SerializeField]
    UISprite _heartIcon = null;
    [SerializeField]
    GameObject _noLivesPrefabWindow = null;

    UILabel messageCountLabel;

    [SerializeField] GameObject previousMapBtn;
    [SerializeField] UILabel previousMapLabel;
    [SerializeField] GameObject nextMapBtn;
    [SerializeField] UILabel nextMapLabel;

    //Integration
    [SerializeField] GameObject _integrationNewsPrefab;

    [SerializeField] GameObject videoAdvBtn;

    /// <summary>
    /// Target level for the next-map button, stored by TryShowChangeMapBtn and passed to ShowMap on
    /// click; NeededPreviousLevel does the same for the previous-map button.
    /// </summary>
    private int NeededLevel { get; set; }
    private int NeededPreviousLevel { get; set; }

    /// <summary>
    /// Null when no popup sequence is running, because the completion action of each chain sets it
    /// back to null; TryShowCatTutorial builds a new chain only in that case.
    /// </summary>
    public CallChain callChain;
    private bool alreadyLoad = false;    // немного костыль, так как OrientationChanger вызывает событие в Awake а не в Start
    /// <summary>
    /// Parent of the tutorial cat, found in Awake by fixed child indices, so reordering the prefab
    /// hierarchy changes which object is used.
    /// </summary>
    private GameObject rightGO;
    [NonSerialized]
    public GameObject TutorialCat;
    /// <summary>
    /// Both availability flags start false, are only ever set to true by
    /// SetNextAndPreviousMapsAvailability, and let the map-change buttons work without a network.
    /// </summary>
    private bool isNextMapAvailable = false;
    private bool isPreviousMapAvailable = false;

    /// <summary>
    /// Static, so the value outlives this object; the daily bonus window callbacks set it, and
    /// TryShowDailyBonusButton applies it to dailyBtn.
    /// </summary>
    private static bool needShowDailyBonusButton = false;

    /// <summary>
    /// Loaded in Start before the popup chain starts, because TryShowIntegrationNews reads its
    /// first entry.
    /// </summary>
    private List<IntegrationLibItem> _activeMapIntegrations;

    protected override void Awake()
    {
        // Assigned first, so MapUI.instance already refers to this object while base.Awake and the
        // rest of setup run.
        instance = this;

        WindowsManager.instance.HideLoading();

        base.Awake();

        // Runs before the handlers are wired, so bulbulyatorBtn already has its role and
        // visibility when the screen first draws.
        CheckBulbylator();

        UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;
        UIEventListener.Get(marketBtn).onClick += OnMarketClick;
        // Money, lives and navigator react to onPress; their handlers act only when isPressed is
        // true, which means on touch-down rather than on release.
        UIEventListener.Get(moneyBtn).onPress += OnMoneyClick;
        UIEventListener.Get(livesBtn).onPress += OnLivesClick;
        UIEventListener.Get(homeBtn).onClick += OnHomeClick;
        // The video ad button is optional in the scene, so a missing reference simply skips its
        // handler.
        if (videoAdvBtn != null)
            UIEventListener.Get(videoAdvBtn).onClick += OnVideoAdvClick;
        UIEventListener.Get(navigatorBtn).onPress += OnNavigatorClick;
        UIEventListener.Get(friendsBtn).onClick += OnFriendsClick;

        if (dailyBtn != null)
        {
            UIEventListener.Get(dailyBtn).onClick += OnDailyBonusClick;
        }

        UIEventListener.Get(nextMapBtn).onClick += this.OnNextMapChangeClick;
        UIEventListener.Get(previousMapBtn).onClick += this.OnPreviousMapChangeClick;
        // Lets a new day re-evaluate the video button; OnDestroy removes this subscription.
        VideoAdsManager.Instance.onDayChanged += this.TryShowVideoAdsBtn;

        // Unsynchronized players get the auth button. Synchronized players get the mail button
        // only if CheckFreebieRegisterDate passes, and otherwise neither button is touched here.
        if (!SettingsManager.IsSynchronized())
        {
            authBtn.SetActive(true);
            UIEventListener.Get(authBtn).onClick += OnAuthClick;
        }
        else if (UserDataManager.CheckFreebieRegisterDate())
        {
            mailBtn.SetActive(true);
            UIEventListener.Get(mailBtn).onClick += OnMailClick;
        }

        // Progress gate: a dotID of 8 or more shows market and daily buttons, and 7 or less hides
        // them. TryShowDailyBonusButton may later override dailyBtn.
        if (UserData.instance.CurrentUnlockedLevel.dotID > 7)
        {
            marketBtn.SetActive(true);
            dailyBtn.SetActive(true);
        }
        else
        {
            marketBtn.SetActive(false);
            dailyBtn.SetActive(false);
        }

        mailBtnIndicator.SetActive(false);

        // Started on Main.instance rather than on this object, so the wait for the ad mediator is
        // tied to Main's lifetime.
        Main.instance.StartCoroutine(this.CheckShowVideoAdsBtn());

        SupersaleManager.Instance.CheckSupersaleAvailability(isAvailable => {
            // The callback can arrive after this UI is gone; Unity's overloaded null comparison
            // catches a destroyed MapUI before any field is touched.
            if (this == null)
            {
                return;
            }
            if (_supersaleButton == null)
            {
                Debug.LogWarning("SuperSale button is not attached");
                return;
            }
            _supersaleButton.SetActive(isAvailable);
            // Assigning with = replaces any earlier click handler, so a repeated callback does not
            // stack offers. Closing the offer hides the button once RewardGiven is true.
            UIEventListener.Get(_supersaleButton).onClick = btn => WindowsManager.instance.ShowSupersaleOffer(() => _supersaleButton.SetActive(!SupersaleManager.Instance.RewardGiven));
        });
        rightGO = this.transform.GetChild(0).GetChild(5).gameObject;

        // The local action log file is only read and sent when a network is reported available.
        if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            LogTable.CheckFileReadAndSendLogs(Application.persistentDataPath + "/ActionLogsTable.bin");
        }

    }

    /// <summary>
    /// Hides the video button, then checks whether the ad mediator is ready up to four times with
    /// one-second pauses between checks. If it becomes ready at 1.5 s, the checks at 0 s and 1 s
    /// fail, the check at 2 s passes, and the button is offered at about 2 s. If it is still not
    /// ready after about 3 s, the button stays hidden.
    /// </summary>
    private IEnumerator CheckShowVideoAdsBtn()
    {
        if (videoAdvBtn == null)
            yield break;
        videoAdvBtn.SetActive(false);

        if (!this.HasMediator())
        {
            yield return new WaitForSeconds(1f);
        }
        if (!this.HasMediator())
        {
            yield return new WaitForSeconds(1f);
        }
        if (!this.HasMediator())
        {
            yield return new WaitForSeconds(1f);
        }
        if (!this.HasMediator())
        {
            yield break;
        }
        this.TryShowVideoAdsBtn();
    }

    /// <summary>
    /// Called after the mediator wait and on every day change. It restarts the video ads timer,
    /// then shows the button with its prize only when video ads are allowed and the doNotShowVideo
    /// control is off.
    /// </summary>
    private void TryShowVideoAdsBtn()
    {
        if (videoAdvBtn == null)
            return;
        VideoAdsManager.Instance.StartTimer();
        if (!VideoAdsManager.Instance.CanShowVideoAds() || Controls.instance.doNotShowVideo)
        {
            videoAdvBtn.SetActive(false);
            return;
        }
        videoAdvBtn.SetActive(true);
        videoAdvBtn.GetComponent<VideoAdsButtonController>().SetPrize();

        
    }

    /// <summary>
    /// Two build names use AdvertisementManager.CheckReady, and every other build uses
    /// CheckReadyFlag.
    /// </summary>
    private bool HasMediator() {
        bool isReady = true;
        if(Main.instance.pfevents.BuildName()==PFEvents.VK_AND || Main.instance.pfevents.BuildName() == PFEvents.FB_AND)
        {
            isReady = AdvertisementManager.Instance.CheckReady();
        }
        else
        {
            isReady = AdvertisementManager.Instance.CheckReadyFlag();
        }
        return isReady;
    }

    private void OnVideoAdvClick(GameObject go)
    {
        GlobalSceneManager.instance.ShowVideoAdv();
    }

    private void OnNextMapChangeClick(GameObject go)
    {
        // Switching is blocked only when the next map is not known to be available offline and
        // there is also no network; either one is enough to proceed to ShowMap.
        if (!isNextMapAvailable && !Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"),
           LocaleManager.instance.GetItem("internet-alert"), null);
            return;
        }
        GlobalSceneManager.instance.ShowMap(NeededLevel);
    }

    private void OnPreviousMapChangeClick(GameObject go)
    {
        // Same rule as the next-map button, applied to the previous map and NeededPreviousLevel.
        if (!isPreviousMapAvailable && !Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"),
           LocaleManager.instance.GetItem("internet-alert"), null);
            return;
        }
        GlobalSceneManager.instance.ShowMap(NeededPreviousLevel);
    }

    protected override void Start()
    {
        base.Start();

        SettingsManager.SetFirstRunCompleted(true);

        // Level music is dropped, and the map theme starts only if no "map" track is registered,
        // so coming back to the map keeps an already playing theme instead of restarting it.
        AudioManager.instance.RemoveMusic("level");
        if (!AudioManager.instance.HasMusic("map"))
        {
            var musicObject = AudioManager.instance.PlayLooped("map_theme_1_1", true, AudioManager.instance.gameObject);
            AudioManager.instance.AddMusic("map", musicObject);
        }

        // The star total is written once here; nothing subscribes to star changes.
        starsCountLabel.text = UserData.instance.levelStatistics.GetTotalStarCount().ToString();
        UserData.instance.money.onMoneyChange += OnMoneyChange;
        // Subscribing does not fill the label, so the handler is called once by hand for the
        // initial value.
        OnMoneyChange();

        UserData.instance.life.onLifesChange += OnLifesChange;
        lifeCountLabel.text = FormLifeCountText();
        UpdateLifeTime();

        UserData.instance.onMessageCountChange += OnMessageCountChange;

        PresentsUI.GetPresentsCount();

        // Must run before the chain starts, because TryShowIntegrationNews indexes this list.
        _activeMapIntegrations = IntegrationLibrary.instance.GetCurrentLiveIntegrations("map");

        // When scenario 100500 is not pending, the full popup sequence runs; otherwise only the
        // tutorial input lock may apply.
        if (!TutorialController.instance.OnlyCheckNeedTutorial(100500))
        {

            callChain = new CallChain(() =>
            {
                callChain = null;
            });

            // One alert step is queued per alert counted at this moment, and each step pulls the
            // next alert through GetAlert.
            for (int i = 0; i < MapAlerts.instance.Count; i++)
            {
                callChain.AddChain(TryShowAlert);
            }
            callChain.AddChain(TryShowIntegrationNews);
            // The daily bonus step must come before TryShowDailyBonusButton, because the button
            // step reads the flag set by the bonus window's callback.
            callChain.AddChain(TryShowDailyBonus);
            callChain.AddChain(TryShowDailyBonusButton);
            callChain.AddChain(TryShowMessage);
            callChain.AddChain(TryShowBulbulator);
            callChain.AddChain(TryShowNews);
            callChain.AddChain(TryShowRateApp);
            callChain.AddChain(TryShowIntegrationButtons);
            callChain.AddChain(TryShowIntegrationReward);
            callChain.AddChain(TryShowIntegrationBook);
            callChain.AddChain(TryShowCatchMeRewardPopup);
            callChain.AddChain(TryShowFeedback);
            callChain.Start();
        }
        else
        {
            // Input is locked only when scenario 1 is done and the unlocked level id is from 2 to
            // 8. For example, id 5 locks, while id 1 or id 9 does not.
            if (!TutorialController.instance.OnlyCheckNeedTutorial(1) && UserData.instance.CurrentUnlockedLevel.id > 1
                && UserData.instance.CurrentUnlockedLevel.id <= 8)
            {
                Debug.Log("SetLockUI: Tutorial on map");
                HiderWithHighlightedAreaManager.Instance.IsLock = true;
                HiderWithHighlightedAreaManager.Instance.SetInputRestrictions();
            }
        }


        // Diagnostic logging of session, device and account values; nothing below it changes
        // state.
        Debug.LogWarning("session id: " + UserData.instance.SessionID);

        Debug.Log("level " + UserData.instance.levelStatistics.currentLevel);
        Debug.Log("device " + SystemInfo.deviceModel);
        Debug.Log("os " + (SystemInfo.operatingSystem.Contains("iPhone") ? "iPhone OS" :
                  SystemInfo.operatingSystem.Contains("Android") ? "Android OS" : SystemInfo.operatingSystem));
        // Removes the "iPhone OS " or "Android OS " text wherever it appears in the system string,
        // so only the version part is logged; any other system string is logged unchanged.
        string osv = SystemInfo.operatingSystem.Contains("iPhone OS ") ? SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty) : 
            SystemInfo.operatingSystem.Contains("Android OS ") ? SystemInfo.operatingSystem.Replace("Android OS ", string.Empty) : SystemInfo.operatingSystem;
        
        Debug.Log("os ver: " + osv);
        Debug.Log("resolution " + Screen.currentResolution.width + "x" + Screen.currentResolution.height);
        Debug.Log("unityVer " + Application.unityVersion);
        Debug.Log("ver " + Application.version);
        // Balance of currency item 2, the same item shown in moneyCountLabel.
        var curr = CurrencyLibrary.instance.GetItem(2);
        var soft = UserData.instance.money.GetCount(curr).ToString();
        Debug.Log("soft: " + soft);
        Debug.Log("age: " + UserData.instance.age);
        Debug.Log("sex: " + UserData.instance.sex);

        Debug.LogWarning("birthday: " + UserData.instance.bdate);

        Debug.LogWarning("SessionEndTime: " + UserData.instance.SessionEndTime);
        Debug.LogWarning("SessionInactivity: " + UserData.instance.SessionInactivity);
        Debug.LogWarning("SesBeginTime: " + UserData.instance.SessionBeginTime);
        Debug.LogWarning("SessopnDuration: " + UserData.instance.SessionDuration);

        // show all integrations
        integrations.Add(BookIntegrationsController.Instance);
        integrations.Add(MapIntegrationsController.Instance);

        foreach (var i in integrations)
        {
            i.ShowIntegrations();
        }
    }

    /// <summary>
    /// All conditions must hold: network, first win on the level, bulbulyatorActive, not yet
    /// force-shown, both control switches on, and currentLevel at least bongTriggerLevel. With a
    /// trigger level of 10, level 10 passes and level 9 fails.
    /// </summary>
    public static void CheckNeedShowBulbulyator(int currentLevel)
    {
        NeedShowBulbulyator = Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable()
            && LevelScene.IsItFirstWinForCurrentLevel    // if first win
            && UserData.instance.bulbulyatorActive      // and trigger showed
            && !UserData.instance.isBulbulyatorForceShowed // and not shown this session
            && Controls.instance.bongTriggerEnabled     // and gameplay trigger showed
            && Controls.instance.bulbEnabled            // and level enabled on server
            && currentLevel >= Controls.instance.bongTriggerLevel;
    }

    /// <summary>
    /// The gap since the last rate prompt must strictly exceed Controls.showRateApp, in the units
    /// of PFExtension.GetTimestamp. With last = 1000, now = 1500 and an interval of 400, 500 &gt;
    /// 400 passes; a gap of exactly 400 fails.
    /// </summary>
    public static void CheckNeedShowRateApp(int currentLevel)
    {
        NeedShowRateApp = Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable()
            && UserData.instance.showRateApp
            && Controls.instance.rateTriggerEnabled
            && PFExtension.GetTimestamp() - UserData.instance.lastShowRateApp > Controls.instance.showRateApp
            && currentLevel >= Controls.instance.rateTriggerLevel;
    }

    /// <summary>
    /// Opens the book only for a current integration that is not of type "map" and is not already
    /// in the user's integrations. The step completes straight away and does not wait for the book
    /// to close.
    /// </summary>
    private void TryShowIntegrationBook()
    {
        var integration = IntegrationsManager.Instance.currentIntegration;
        if (integration != null && !UserData.instance.integrations.Contains(integration.integrationId))
        {
            if (integration.type != "map")
            {
                ShowIntegrationBook(integration.integrationId);
            }
        }
        callChain.ChainComplete();
    }
    /// <summary>
    /// Offers the daily bonus once per run, via static Main.dailyBonusShown, when the last take
    /// falls on a different date than today and dotID is above 7. The flag is set before the window
    /// opens, and the chain continues from the window's callback, which also records whether the
    /// button should stay visible.
    /// </summary>
    private void TryShowDailyBonus()
    {

        Debug.Log("-== dailyBonusLastTaken: " + UserData.instance.dailyBonusLastTaken + "   " + UserData.instance.dailyBonusLastTaken.TimestampToDate());
        Debug.Log("-== ServerTime: " + ServerTimestampHandler.ServerTime);
        Debug.Log("-== dailyBonusShow: " + !Main.dailyBonusShown);
        Debug.Log("-== UserData.instance.dailyBonusDelta: " + UserData.instance.dailyBonusDelta + "   " + new DateTime(Math.Abs(UserData.instance.dailyBonusDelta)));
        var curDate = ServerTimestampHandler.ServerTime.Date;
        // Offline, today is estimated as the local clock shifted by dailyBonusDelta ticks instead
        // of the server date.
        if(!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
            curDate = new DateTime(DateTime.Now.Ticks + UserData.instance.dailyBonusDelta);
        if (!Main.dailyBonusShown && UserData.instance.dailyBonusLastTaken.TimestampToDate().Date != curDate.Date && UserData.instance.CurrentUnlockedLevel.dotID > 7)
        {
            Main.dailyBonusShown = true;
            WindowsManager.instance.ShowDailyBonus((activeDaily) =>
            {
                needShowDailyBonusButton = activeDaily;
                callChain.ChainComplete();
            });
        }
        else
        {
            
            callChain.ChainComplete();
        }
    }

    /// <summary>
    /// When the bonus window did not open in this run, the static flag keeps its last value, which
    /// is false until some bonus window callback sets it.
    /// </summary>
    private void TryShowDailyBonusButton()
    {
        dailyBtn.SetActive(needShowDailyBonusButton);
        callChain.ChainComplete();
    }

    /// <summary>
    /// Creates the cat once under rightGO, at local x equal to twice its UIPanel width; a 400-wide
    /// panel gives x = 800. Unlocked level 2 to 8 allows the cat, above 8 marks scenario 100500
    /// passed and disallows it, and level 1 leaves CanToShowCat unchanged. When allowed and the
    /// tutorial is needed, the steps are queued on the running chain if there is one, or on a new
    /// chain.
    /// </summary>
    public void TryShowCatTutorial()
    {
        if (TutorialCat == null)
        {
            
            TutorialCat = Instantiate(Resources.Load<GameObject>("Tutorial/Cat/Tutor_cat_mirror")) as GameObject;
            TutorialCat.transform.SetParent(rightGO.transform);
            TutorialCat.transform.localScale = Vector3.one;
            // x is first reset to 0, so the next line's offset is measured from 0 and not from any
            // earlier position.
            TutorialCat.transform.localPosition = new Vector3(0f, 0f, -1f);
            TutorialCat.transform.localPosition = new Vector3(TutorialCat.transform.localPosition.x + TutorialCat.transform.GetComponent<UIPanel>().width * 2f, 0f, -1f);
            TutorialCat.transform.GetChild(0).GetComponent<TutorialHelpWindowController>().Load(100500, null);
        }

        if (UserData.instance.CurrentUnlockedLevel.id > 1 && UserData.instance.CurrentUnlockedLevel.id <= 8)
            TutorialController.CanToShowCat = true;
        else if (UserData.instance.CurrentUnlockedLevel.id > 8)
        {
            if (TutorialController.instance.OnlyCheckNeedTutorial(100500))
                UserData.instance.tutorial.PassScenario(100500);
            TutorialController.CanToShowCat = false;
        }

        if (TutorialController.CanToShowCat && TutorialController.instance.CheckNeedTutorial(100500))
        {
            if (callChain == null)
                callChain = new CallChain(() => { callChain = null; });

            callChain.AddChain(TryShowIntegrationNews);

            // Either the sale offer or the bank goes before the cat slides up, never both from
            // this branch.
            if (SaleManager.Instance.NeedShow())
            {
                Debug.Log("try show salemanager");
                callChain.AddChain(TryShowOffer);
            }
            else
                callChain.AddChain(TryShowBank);

            callChain.AddChain(TryShowCatLater);
            callChain.Start();
        }

        if (TutorialCatAnimationSlide.catOpened)
        {
            HiderWithHighlightedAreaManager.Instance.Show(MapScene.instance.GetPillowWorldPosition(UserData.instance.CurrentUnlockedLevel.id));
        }

        // Runs on every call, reactivating the cat and the highlight that TryHideCatOnAWhile may
        // have hidden.
        TryShowCatHided();
    }

    /// <summary>
    /// Repeats the placement done at creation, then slides the cat up and highlights the pillow of
    /// the current unlocked level before completing the step.
    /// </summary>
    private void TryShowCatLater()
    {
        if (TutorialCat != null)
        {
            TutorialCat.transform.localScale = Vector3.one;
            TutorialCat.transform.localPosition = new Vector3(0f, 0f, -1f);
            TutorialCat.transform.localPosition = new Vector3(TutorialCat.transform.localPosition.x + TutorialCat.transform.GetComponent<UIPanel>().width * 2f, 0f, -1f);
            TutorialCat.transform.GetChild(0).GetComponent<TutorialHelpWindowController>().Load(100500, null);
        }
        TutorialCat.transform.GetComponent<TutorialCatAnimationSlide>().SlideCatOnMapUp();
        HiderWithHighlightedAreaManager.Instance.Show(MapScene.instance.GetPillowWorldPosition(UserData.instance.CurrentUnlockedLevel.id));
        callChain.ChainComplete();
    }

    private void TryShowOffer()
    {
        StartCoroutine(TryShowOfferLater());
    }

    /// <summary>
    /// Waits 0.2 s so the offer object can appear. With no MapSpecialOffer the step completes.
    /// Otherwise it tries to open the offer with ChainComplete as its close callback, retries once
    /// after 0.5 s, and then falls back to the bank, so at most about 0.7 s passes before some
    /// window owns the step.
    /// </summary>
    private IEnumerator TryShowOfferLater()
    {
        yield return new WaitForSeconds(0.2f);
        Debug.Log("Try show offer later");
        if (MapSpecialOffer.instance == null)
        {
            callChain.ChainComplete();
        }
        else if (!MapSpecialOffer.instance.OpenOfferWithoutClick(callChain.ChainComplete))
        {
            Debug.Log("Try show offer later again");
            yield return new WaitForSeconds(0.5f);
            if (!MapSpecialOffer.instance.OpenOfferWithoutClick(callChain.ChainComplete))
            {
                TryShowBank();
            }
        }
    }

    /// <summary>
    /// The bank window's close callback completes the chain step.
    /// </summary>
    private void TryShowBank()
    {
        Debug.Log("TryShowBank");
        WindowsManager.instance.ShowBank(callChain.ChainComplete);
    }

    /// <summary>
    /// Pairs with TryShowCatHided: the cat and the highlight overlay are hidden together and
    /// restored together.
    /// </summary>
    public void TryHideCatOnAWhile()
    {
        if (TutorialCat != null)
            TutorialCat.SetActive(false);


        HiderWithHighlightedAreaManager.Instance.HideOnAWhile();
    }

    public void TryShowCatHided()
    {
        if (TutorialCat != null)
            TutorialCat.SetActive(true);
        HiderWithHighlightedAreaManager.Instance.ShowAfterHide();
    }

    private void TryShowMessage()
    {
        Debug.Log("TryShowMessage");
        if (UserData.instance.viralityCount > Main.instance.prevMessageCount)
        {
            callChain.ChainComplete();
        }
        else
        {
            callChain.ChainComplete();
        }
    }

    /// <summary>
    /// The window's close callback continues the chain. isBulbulyatorForceShowed is set and saved
    /// at once, so later CheckNeedShowBulbulyator calls fail while that flag stays set.
    /// </summary>
    private void TryShowBulbulator()
    {
        Debug.Log("TryShowBulbulator");
        if (NeedShowBulbulyator)
        {
            WindowsManager.instance.ShowBulbulyator(callChain.ChainComplete);
            UserData.instance.isBulbulyatorForceShowed = true;
            UserData.instance.Save(false);
        }
        else
        {
            callChain.ChainComplete();
        }
        NeedShowBulbulyator = false;
    }

    /// <summary>
    /// Always handed to NewsManager, which must invoke the callback for the chain to continue.
    /// </summary>
    private void TryShowNews()
    {
        Debug.Log("TryShowNews");
        NewsManager.instance.ShowNews(() =>
        {
            callChain.ChainComplete();
        });
    }

    /// <summary>
    /// The prompt's close callback continues the chain, and the flag is cleared in both branches.
    /// </summary>
    private void TryShowRateApp()
    {
        Debug.Log("TryShowRateApp");
        if (NeedShowRateApp)
        {
            WindowsManager.instance.ShowRateApp(callChain.ChainComplete);
        }
        else
        {
            callChain.ChainComplete();
        }
        NeedShowRateApp = false;
    }

    /// <summary>
    /// A null alert completes the step immediately; otherwise the info window's close callback
    /// does.
    /// </summary>
    private void TryShowAlert()
    {
        Debug.Log("TryShowAlert");
        var alert = MapAlerts.instance.GetAlert();
        if (alert == null)
        {
            callChain.ChainComplete();
            return;
        }
        WindowsManager.instance.ShowInfo(alert.title, alert.message, () =>
        {
            callChain.ChainComplete();
        });
    }

    private void TryShowIntegrationButtons()
    {
        Debug.Log("TryShowIntegrationButtons");
        callChain.ChainComplete();
    }

    /// <summary>
    /// Only toggles the indicator; the count itself is not displayed here.
    /// </summary>
    private void OnMessageCountChange()
    {
        mailBtnIndicator.SetActive(UserData.instance.viralityCount > 0);
    }

    /// <summary>
    /// Removes each handler this object added to UserData and VideoAdsManager events, so they no
    /// longer call into a destroyed map UI.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        UserData.instance.money.onMoneyChange -= OnMoneyChange;
        UserData.instance.life.onLifesChange -= OnLifesChange;
        UserData.instance.onMessageCountChange -= OnMessageCountChange;
        VideoAdsManager.Instance.onDayChanged -= this.TryShowVideoAdsBtn;
    }

    protected override void OnChangeOrientationToLandscape(object sender, EventArgs e)
    {
        base.OnChangeOrientationToLandscape(sender, e);
        // The first orientation event only sets alreadyLoad; every later one covers the relayout
        // with the splash coroutine.
        if (alreadyLoad)
        {
            StartCoroutine(ChangeOrientationCoroutine());
        }
        else
        {
            alreadyLoad = true;
        }
    }

    protected override void OnChangeOrientationToPortrait(object sender, EventArgs e)
    {
        base.OnChangeOrientationToPortrait(sender, e);
        if (alreadyLoad)
        {
            StartCoroutine(ChangeOrientationCoroutine());
        }
        else
        {
            alreadyLoad = true;
        }
    }

    /// <summary>
    /// Re-runs itself once a second through Invoke while an infinite-life buff is active or lives
    /// are not full, and stops rescheduling once lives are full. During the buff, the life count
    /// label shows the remaining time instead of count/max, the timer panel is hidden, and the
    /// heart uses the buff sprite.
    /// </summary>
    public void UpdateLifeTime()
    {
        
        if (UserData.instance.buffs.ContainsKey(BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR) && UserData.instance.IsInfinityLifeBuffActive(BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR))
        {
            int secondsLeft = UserData.instance.buffs[BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR].GetTimeLeft();
            lifeCountLabel.text = secondsLeft.SecondsToTime(true);
            lifeTimerPanel.SetActive(false);
            _heartIcon.spriteName = "item_22_80x80";

            this.Invoke(1.0f, UpdateLifeTime);
        }
        else if (!UserData.instance.life.isFull)
        {
            int seconds = UserData.instance.life.GetTimeToNextAutoIncrement();
            lifeTimerPanel.SetActive(true);
            lifeTimeLabel.text = seconds.SecondsToTime(false);
            this.Invoke(1.0f, UpdateLifeTime);
            _heartIcon.spriteName = "ico_life_82x82";
        }
        else
        {
            lifeTimerPanel.SetActive(false);
            lifeCountLabel.text = FormLifeCountText();
            _heartIcon.spriteName = "ico_life_82x82";
        }
    }

    /// <summary>
    /// Waits until the end of three frames before refreshing the presents count.
    /// </summary>
    public IEnumerator UpdateVirality()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        PresentsUI.GetPresentsCount();
    }

    public void CheckBulbylator()
    {
        // The bulbulyator role needs the server switch, the user flag and a network. Its click
        // handler is assigned with =, so calling this again does not add duplicates.
        if (Controls.instance.bulbEnabled && UserData.instance.bulbulyatorActive && Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            bulbulyatorBtn.SetActive(true);
            UpdateBulbulyatorCounter();
            UIEventListener.Get(bulbulyatorBtn).onClick = OnBulbulyatorClick;
        }
        else
        {
            bulbulyatorBtn.SetActive(false);
            // Without the bulbulyator the same button may offer to bring back an inactive friend.
            ShowReturnFriendWindow();
        }
    }

    /// <summary>
    /// Counts three completed actions: account sync, app rating and sharing with friends. With sync
    /// and rating done, the text becomes "2[FEDE59]/3[-]", NGUI markup that colors the "/3" part.
    /// Nothing is written while the button is missing or inactive.
    /// </summary>
    public void UpdateBulbulyatorCounter()
    {
        if (bulbulyatorBtn != null && bulbulyatorBtn.activeSelf)
        {
            int count = 0;
            if (SettingsManager.IsSynchronized())
            {
                count++;
            }
            if (UserData.instance.appRateDone)
            {
                count++;
            }
            if (UserData.instance.shareFriendsDone)
            {
                count++;
            }
            bulbulyatorCounter.text = count + "[FEDE59]/3[-]";
        }
    }

    /// <summary>
    /// Refreshes the count and restarts the timer check, so gaining or losing a life updates both
    /// labels.
    /// </summary>
    private void OnLifesChange()
    {
        lifeCountLabel.text = FormLifeCountText();
        UpdateLifeTime();
    }

    /// <summary>
    /// With 3 lives of 5, this gives "3[FEDE59]/5[-]", where NGUI colors the "/5" part.
    /// </summary>
    private string FormLifeCountText()
    {
        return UserData.instance.life.count + "[FEDE59]/" + UserData.instance.life.maxCount + "[-]";
    }

    /// <summary>
    /// Shows the balance of currency item 2 only.
    /// </summary>
    private void OnMoneyChange()
    {
        CurrencyLibItem curr = CurrencyLibrary.instance.GetItem(2);
        moneyCountLabel.text = UserData.instance.money.GetCount(curr).ToString();
    }

    /// <summary>
    /// The window opens only if NetworkChecker's connection check succeeds; nothing happens on
    /// failure.
    /// </summary>
    private void OnBulbulyatorClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(() =>
        {
            WindowsManager.instance.ShowBulbulyator(null);
        }, null);
    }

    private void OnSettingsClick(GameObject btn)
    {
        WindowsManager.instance.ShowSettings();
    }

    private void OnMarketClick(GameObject btn)
    {
        // The market click is logged and sent before the scene changes.
        LogTable.AddTransactionMarketClick();
        Main.instance.pfevents.LogSend();
        GlobalSceneManager.instance.ShowMarket();
    }

    private void OnMoneyClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            WindowsManager.instance.ShowBank();
        }
    }

    private void OnLivesClick(GameObject btn, bool isPressed)
    {
        if(isPressed)
        {
            // The no-lives window is placed under the first object named "Panel" that
            // GameObject.Find returns.
            PrefabHelper.InstantiatePrefab(this._noLivesPrefabWindow,GameObject.Find("Panel"),false);
        }
    }

    private void OnHomeClick(GameObject btn)
    {
        GlobalSceneManager.instance.ShowMap(0);
    }

    private void OnNavigatorClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            navigator.ToggleState();
        }
    }

    /// <summary>
    /// Unlike the chain step, the button's callback applies the new visibility to dailyBtn at once.
    /// </summary>
    private void OnDailyBonusClick(GameObject btn)
    {
        if (dailyBtn == null)
        {
            return;
        }
        var db = new Action<bool>((activeDailyBonus) =>
            {
                needShowDailyBonusButton = activeDailyBonus;
                dailyBtn.SetActive(needShowDailyBonusButton);
            });
        WindowsManager.instance.ShowDailyBonus(db);
    }

    /// <summary>
    /// Only for players without an active bulbulyator, and only online. A non-empty response.data
    /// array shows the button and rebinds its onPress to the return-friend window; an empty array,
    /// a missing one or a failed request leaves the button hidden.
    /// </summary>
    private void ShowReturnFriendWindow()
    {
        if (!UserData.instance.bulbulyatorActive && Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            RequestVirality.GetFilter(FilterType.RETANTION, 1, (ResponseStatus status, string friendsId) =>
            {
                // The body is parsed only when the status is SUCCESS.
                var data = status == ResponseStatus.SUCCESS ? JToken.Parse(friendsId)["response"]["data"] as JArray : null;
                if (data != null && data.Count > 0)
                {
                    bulbulyatorBtn.SetActive(true);
                    UIEventListener.Get(bulbulyatorBtn).onPress = OnSecondBulbulyatorClick;
                }
            });
        }
    }

    private void OnSecondBulbulyatorClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            WindowsManager.instance.ShowReturnFriend();
        }
    }

    /// <summary>
    /// The splash covers the screen for splashDuration plus three more frames while the layout
    /// switches orientation.
    /// </summary>
    private IEnumerator ChangeOrientationCoroutine()
    {
        GlobalSceneManager.instance.ShowSplash();
        yield return new WaitForSeconds(GlobalSceneManager.splashDuration);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        GlobalSceneManager.instance.HideSplash();
    }

    /// <summary>
    /// The popup is created without a close callback, so the step completes immediately, and the
    /// flag is cleared even when no popup was shown.
    /// </summary>
    private void TryShowCatchMeRewardPopup()
    {
        if (NeedShowCatchMeRewardPopup)
        {
            var go = PrefabHelper.InstantiatePrefab(this._catchMeRewardPrefab, GameObject.Find("Panel"),false);
            CatchMeRewardController crtl = go.GetComponent<CatchMeRewardController>();
            go.transform.localScale = (UnityEngine.Vector3.one);
            crtl.Init();
        }
        NeedShowCatchMeRewardPopup = false;
        callChain.ChainComplete();
    }

    /// <summary>
    /// Passes the ids straight to the grid controller, which builds the buttons.
    /// </summary>
    public void ShowIntegrationButtons(List<string> integrationIds)
    {
        _integrationButtonGridController.Initialize(integrationIds);
    }

    /// <summary>
    /// The book view is created under the "Panel" object at unit scale and then loads the given
    /// integration.
    /// </summary>
    public void ShowIntegrationBook(string integrationTextId)
    {
        Debug.Log("Try to show book id: " + integrationTextId);
        var go = PrefabHelper.InstantiatePrefab(this._bookPrefab, GameObject.Find("Panel"), false);
        BookViewController crtl = go.GetComponent<BookViewController>();
        go.transform.localScale = (UnityEngine.Vector3.one);
        crtl.Load(integrationTextId);
    }

    //INTEGRATION_REWARD
    private void TryShowIntegrationReward()
    {
        if (NeedShowIntegrationReward)
        {
            var go = PrefabHelper.InstantiatePrefab(this._integrationRewardPrefab, GameObject.Find("Panel"), false);
            IntegrationRewardController crtl = go.GetComponent<IntegrationRewardController>();
            go.transform.localScale = (UnityEngine.Vector3.one);
            crtl.Init(IntegrationsManager.Instance.currentIntegration);
        }
        callChain.ChainComplete();
        NeedShowIntegrationReward = false;
    }

    /// <summary>
    /// Does nothing in zones flagged isAdvertasing. The levelID is stored only when showing a
    /// button, so TryShowChangeMapBtn(true, true, 45) sets NeededLevel to 45, while hiding keeps
    /// the old value.
    /// </summary>
    public void TryShowChangeMapBtn(bool nextMap, bool show = false, int levelID = 0)
    {
        if(MapScene.instance.currentZone.isAdvertasing)
        {
            return;
        }
        if (nextMap == true)
        {
            if (show == false)
            {
                nextMapLabel.gameObject.SetActive(false);
                nextMapBtn.SetActive(false);
            }
            else
            {
                nextMapLabel.gameObject.SetActive(true);
                nextMapBtn.SetActive(true);
                NeededLevel = levelID;
            }
        }
        else
        {
            if (show == false)
            {
                previousMapLabel.gameObject.SetActive(false);
                previousMapBtn.SetActive(false);
            }
            else
            {
                previousMapLabel.gameObject.SetActive(true);
                previousMapBtn.SetActive(true);
                NeededPreviousLevel = levelID;
            }
        }
    }

    /// <summary>
    /// activeSelf reports the button's own flag even when a parent object is inactive.
    /// </summary>
    public bool checkNextMapBtnActive()
    {
        return nextMapBtn.activeSelf;
    }
    public bool checkPreviousMapBtnActive()
    {
        return previousMapBtn.activeSelf;
    }

    /// <summary>
    /// Map order 1 only marks the next map available and returns. Orders 2 and 3 mark the previous
    /// map available. Otherwise a neighbour counts as available when its bundle url is in Unity's
    /// cache. For order 4, the bundles for orders 5 and 3 are checked.
    /// </summary>
    public void SetNextAndPreviousMapsAvailability(int curMapOrder)
    {
        int nextMapOrder = curMapOrder + 1;
        int previousMapOrder = curMapOrder - 1;

        if (curMapOrder == 1)
        {
            isNextMapAvailable = true;
            return;
        }

        if (curMapOrder == 3 || curMapOrder == 2)
        {
            isPreviousMapAvailable = true;
        }

        GameObject check = Resources.Load<GameObject>("Maps/map_" + previousMapOrder + "/map");
            

        MapLibItem nextMap = MapLibrary.instance.GetByOrder(nextMapOrder);
        MapLibItem previousMap = MapLibrary.instance.GetByOrder(previousMapOrder);

        if (nextMap != null)
        {
            BundleLibItem nextMapBundle = BundleLibrary.instance.GetItemByMap(nextMap.id);
            if (nextMapBundle != null && !string.IsNullOrEmpty(nextMapBundle.url))
            {
                if (Caching.IsVersionCached(nextMapBundle.url, Hash128.Parse(0.ToString())))
                {
                    isNextMapAvailable = true;
                }
            }
        }
       if (previousMap != null)
        {
            BundleLibItem previousMapBundle = BundleLibrary.instance.GetItemByMap(previousMap.id);
            if (previousMapBundle != null && !string.IsNullOrEmpty(previousMapBundle.url))
            {
                if (Caching.IsVersionCached(previousMapBundle.url, Hash128.Parse(0.ToString())))
                {
                    isPreviousMapAvailable = true;
                }
            }
        }
    }

    //INTEGRATION
    private void TryShowIntegrationNews()
    {
        if (!Main.integrationNewsShown && _activeMapIntegrations.Count > 0 && !IntegrationsManager.Instance.HasRewardAlreadyGiven(_activeMapIntegrations[0].integrationId) && UserData.instance.CurrentUnlockedLevel.dotID > 6)
        {
            var go = PrefabHelper.InstantiatePrefab(this._integrationNewsPrefab, GameObject.Find("Panel"), false);
            IntegrationNewsViewController crtl = go.GetComponent<IntegrationNewsViewController>();
            go.transform.localScale = (UnityEngine.Vector3.one);
            crtl.Load(_activeMapIntegrations[0].integrationId, () => {
                callChain.ChainComplete();
            });
            Main.integrationNewsShown = true;
        }
        else
        {
            callChain.ChainComplete();
        }
    }

    //from book
    public void ShowIntegrationNews(string integrationId)
    {
        var go = PrefabHelper.InstantiatePrefab(this._integrationNewsPrefab, GameObject.Find("Panel"), false);
        IntegrationNewsViewController crtl = go.GetComponent<IntegrationNewsViewController>();
        go.transform.localScale = (UnityEngine.Vector3.one);
        crtl.Load(integrationId,null);
    }

    /// <summary>
    /// An unknown zone gives false. Map orders 1 and 2 are always available, and any other map
    /// needs its bundle url cached.
    /// </summary>
    public bool CheckMapAvailability(int zoneID)
    {
        ZoneLibItem curZone = ZoneLibrary.instance.GetItem(zoneID);
        if (curZone == null)
        {
            return false;
        }

        MapLibItem curMap = MapLibrary.instance.GetByZone(zoneID);
        int mapOrder = MapLibrary.instance.GetByZone(zoneID).order;
        if(mapOrder==1 || mapOrder == 2)
        {
            return true;
        }

        BundleLibItem mapBundle = BundleLibrary.instance.GetItemByMap(curMap.id);
        if (mapBundle != null && !string.IsNullOrEmpty(mapBundle.url))
        {
            if (Caching.IsVersionCached(mapBundle.url, Hash128.Parse(0.ToString())))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only paying users get the feedback check, at most once per run; everyone else completes the
    /// step at once.
    /// </summary>
    private void TryShowFeedback()
    {
        if(UserData.instance.paid && !Main.feedBackShow)
        {
            RequestFeedback.Check((ResponseStatus status, string result) => {
                this.OnCheckDone(status, result);
            });
        }
        else
        {
            callChain.ChainComplete();
        }

    }

    /// <summary>
    /// Every path ends the step exactly once: a request error, an error field in the response, a
    /// "used" value other than "no", a declined ask window, a failed send, or the closing of the
    /// reward informer. Main.feedBackShow is set only after a valid response.
    /// </summary>
    private void OnCheckDone(ResponseStatus status, string result)
    {
        if(status == ResponseStatus.ERROR)
        {
            Debug.Log(result);
            callChain.ChainComplete();
            return;
        }
        JToken responseToken = JToken.Parse(result)["response"];
        if(responseToken["error"] != null)
        {
            Debug.Log("on check feedback response error");
            callChain.ChainComplete();
            return;
        }
        var data = responseToken["data"];
        var firstUsed = (string)data["used"];
        Main.feedBackShow = true;
        if (firstUsed == "no")
        {
            WindowsManager.instance.ShowFeedbackAsk(OnAskWindowClose);
        }
        else
        {

            callChain.ChainComplete();
        }
    }

    /// <summary>
    /// Agreeing moves on to the send window; declining ends the feedback step.
    /// </summary>
    private void OnAskWindowClose(bool next)
    {
        if (next)
        {
            WindowsManager.instance.ShowFeedbacSend(OnSendWindowClose);
        }
        else
        {
            callChain.ChainComplete();
        }
    }

    /// <summary>
    /// A successful send grants Controls.feedbackPrizeCount money with an empty drop list, and the
    /// chain continues when that informer closes.
    /// </summary>
    private void OnSendWindowClose(bool success)
    {
        if (!success)
        {
            callChain.ChainComplete();
            return;
        }

        WindowsManager.instance.ShowRewardInformerWithMoney(new List<BaseDropItem>(), Controls.instance.feedbackPrizeCount,
            () => {
                this.callChain.ChainComplete();
            });
    }

    /// <summary>
    /// Whatever the authorize window reports, the map is reloaded at 0.
    /// </summary>
    private void OnAuthClick(GameObject btn)
    {
        System.Action<bool, string> slotListen = (giveAward, login) =>
       {
           GlobalSceneManager.instance.ShowMap(0);
       };
        WindowsManager.instance.ShowAuthorize(slotListen);
    }

    /// <summary>
    /// Behind a connection check: synchronized players open presents, and others are asked to
    /// authorize first.
    /// </summary>
    private void OnMailClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(() =>
        {
            if (SettingsManager.IsSynchronized())
            {
                GlobalSceneManager.instance.ShowPresents();
            }
            else
            {
                WindowsManager.instance.ShowAuthorize();
            }
        }, null);
    }

    /// <summary>
    /// Same gate as mail: friends open only for synchronized players, and the rest are sent to
    /// authorize.
    /// </summary>
    private void OnFriendsClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(() =>
        {
            if (SettingsManager.IsSynchronized())
            {
                GlobalSceneManager.instance.ShowFriends(false);
            }
            else
            {
                WindowsManager.instance.ShowAuthorize();
            }
        }, null);
    }
}

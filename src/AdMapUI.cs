/*
 * Drives the map screen's top bar: it wires button clicks to windows and scenes, mirrors stars,
 * money and lives from UserData into labels, and queues startup pop-ups. Awake binds the handlers
 * and shows either the auth or the mail button depending on sync state. Start fills the labels,
 * subscribes to UserData change events and builds a CallChain of alert, message and integration
 * steps. The static CheckNeedShow methods set flags from network state, user data and Controls
 * thresholds for other code to read. OnDestroy removes the subscriptions Start added, and
 * orientation changes after the first one show a splash.
 */
using Garmerel;
using Garmerel.Native.Crossplatform;
using PFExtensions;
using System;
using UnityEngine;
using System.Collections;

public class AdMapUI : BaseUI
{
    [SerializeField]
    GameObject bulbulyatorBtn;

    [SerializeField]
    UILabel bulbulyatorCounter;

    [SerializeField]
    GameObject settingsBtn;

    [SerializeField]
    GameObject marketBtn;

    [SerializeField]
    GameObject moneyBtn;

    [SerializeField]
    GameObject livesBtn;

    [SerializeField]
    GameObject authBtn;

    [SerializeField]
    GameObject mailBtn;

    [SerializeField]
    GameObject mailBtnIndicator;

    [SerializeField]
    GameObject homeBtn;

    [SerializeField]
    GameObject lifeTimerPanel;

    [SerializeField]
    GameObject friendsBtn;

    [SerializeField]
    UILabel starsCountLabel;

    [SerializeField]
    UILabel moneyCountLabel;

    [SerializeField]
    UILabel lifeCountLabel;

    [SerializeField]
    UILabel lifeTimeLabel;

    UILabel messageCountLabel;

    /// <summary>
    /// Holds the startup pop-up sequence; its completion callback sets this field back to null, and
    /// each step calls ChainComplete on it when done.
    /// </summary>
    CallChain callChain;

    public static bool NeedShowRateApp { get; set; }
    public static bool NeedShowBulbulyator { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        CheckBulbylator();

        UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;
        UIEventListener.Get(marketBtn).onClick += OnMarketClick;
        // Money and lives use onPress rather than onClick, so the handlers receive both press and
        // release and act only when isPressed is true.
        UIEventListener.Get(moneyBtn).onPress += OnMoneyClick;
        UIEventListener.Get(livesBtn).onPress += OnLivesClick;
        UIEventListener.Get(homeBtn).onClick += OnHomeClick;
        UIEventListener.Get(friendsBtn).onClick += OnFriendsClick;

        // Auth and mail buttons are exclusive: an unsynchronized user gets the auth button, and
        // only a synchronized user gets the mail button and its handler.
        if (!SettingsManager.IsSynchronized()) {
            authBtn.SetActive(true);
            UIEventListener.Get(authBtn).onClick += new UIEventListener.VoidDelegate(OnAuthClick);

        } else {
            mailBtn.SetActive(true);
            UIEventListener.Get(mailBtn).onClick += OnMailClick;
        }


        mailBtnIndicator.SetActive(false);
    }

    protected override void Start()
    {
        base.Start();

        SettingsManager.SetFirstRunCompleted(true);

        AudioManager.instance.RemoveMusic("level");

        if (!AudioManager.instance.HasMusic("map")) {
            var go = AudioManager.instance.PlayLooped("map_theme_1_1", true, AudioManager.instance.gameObject);
            AudioManager.instance.AddMusic("map", go);
        }

        // The market unlocks after level 6, so a lastPassedLevel of 7 shows it and 6 hides it.
        if(UserData.instance.levelStatistics.lastPassedLevel > 6) {
            marketBtn.SetActive(true);
        } else {
            marketBtn.SetActive(false);
        }
        starsCountLabel.text = UserData.instance.levelStatistics.GetTotalStarCount().ToString();
        UserData.instance.money.onMoneyChange += OnMoneyChange;
        // Called once by hand so the label is filled before the first onMoneyChange event arrives.
        OnMoneyChange();
        UserData.instance.life.onLifesChange += OnLifesChange;
        lifeCountLabel.text = FormLifeCountText();
        UpdateLifeTime();

        UserData.instance.onMessageCountChange += OnMessageCountChange;

        PresentsUI.GetPresentsCount();

        // One TryShowAlert step is queued per alert counted at this moment, followed by the
        // message and integration steps, all in insertion order.
        callChain = new CallChain(() => callChain = null);
        for (int i = 0; i < MapAlerts.instance.Count; i++)
            callChain.AddChain(TryShowAlert);
        callChain.AddChain(TryShowMessage);
        callChain.AddChain(TryShowIntegrationStartWindow);

        callChain.Start();
    }

    /// <summary>
    /// Every condition must hold, including a first win on the level and a bulbulyator that has not
    /// yet been force-shown; currentLevel is compared inclusively against bongTriggerLevel.
    /// </summary>
    public static void CheckNeedShowBulbulyator(int currentLevel)
    {
        NeedShowBulbulyator = DeviceInfo.IsNetworkAvailable()
        && LevelScene.IsItFirstWinForCurrentLevel
        && UserData.instance.bulbulyatorActive
            && !UserData.instance.isBulbulyatorForceShowed
            && Controls.instance.bongTriggerEnabled
            && Controls.instance.bulbEnabled
            && currentLevel >= Controls.instance.bongTriggerLevel;
    }

    public static void CheckNeedShowRateApp(int currentLevel)
    {
        // The cooldown compares timestamp differences: with lastShowRateApp 1000, a current
        // timestamp of 1500 and showRateApp 300, the gap of 500 passes because 500 > 300.
        NeedShowRateApp = DeviceInfo.IsNetworkAvailable()
        && UserData.instance.showRateApp
            && Controls.instance.rateTriggerEnabled
            && PFExtension.GetTimestamp() - UserData.instance.lastShowRateApp > Controls.instance.showRateApp
            && currentLevel >= Controls.instance.rateTriggerLevel;
    }

    void TryShowMessage() {
        Debug.Log("TryShowMessage");
        if (UserData.instance.viralityCount > Main.instance.prevMessageCount) {
            callChain.ChainComplete();
        } else {
            callChain.ChainComplete();
        }
    }

    void TryShowAlert() {
        Debug.Log("TryShowAlert");
        // Each call takes one alert from MapAlerts; when none is returned, the step completes at
        // once so the chain does not stall.
        var alert = MapAlerts.instance.GetAlert();
        if (alert == null) {
            callChain.ChainComplete();
            return;
        }
        // The step completes only when the info window's callback fires, so the alerts appear one
        // after another.
        WindowsManager.instance.ShowInfo(alert.title, alert.message, () => callChain.ChainComplete());
    }

    void TryShowIntegrationStartWindow() {
        Debug.Log("TryShowIntegrationStartWindow");
    }

    void OnMessageCountChange() {
        mailBtnIndicator.SetActive(UserData.instance.viralityCount > 0);
    }

    /// <summary>
    /// UserData.instance outlives this screen, so the handlers added in Start are removed here to
    /// stop events from reaching destroyed labels.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        UserData.instance.money.onMoneyChange -= OnMoneyChange;
        UserData.instance.life.onLifesChange -= OnLifesChange;
        UserData.instance.onMessageCountChange -= OnMessageCountChange;
    }

    bool alreadyLoad;
    /// <summary>
    /// The first orientation event after load only sets alreadyLoad; later events run the splash
    /// coroutine.
    /// </summary>
    protected override void OnChangeOrientationToLandscape(object sender, EventArgs e)
    {
        base.OnChangeOrientationToLandscape(sender, e);
        if (alreadyLoad) {
            StartCoroutine(ChangeOrientationCoroutine());
        } else {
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
    /// While lives are not full, the method schedules itself again through this.Invoke with 1 and
    /// shows the timer. Once lives are full, the loop stops, the timer and lives button hide, and
    /// the count label widens from 70 to 110 and moves from x 100 to 117.
    /// </summary>
    void UpdateLifeTime()
    {
        if (!UserData.instance.life.isFull) {
            var time = UserData.instance.life.GetTimeToNextAutoIncrement();
            lifeTimerPanel.SetActive(true);
            lifeTimeLabel.text = PFExtension.SecondsToTime(time, showHours: false);
            this.Invoke(1 , UpdateLifeTime);
            livesBtn.SetActive(true);
            lifeCountLabel.width = 70;
            lifeCountLabel.transform.localPosition = new Vector3(100f, 33f, 0f);

        } else {
            lifeTimerPanel.SetActive(false);
            livesBtn.SetActive(false);
            lifeCountLabel.width = 110;
            lifeCountLabel.transform.localPosition = new Vector3(117f, 33f, 0f);
        }
    }

    /// <summary>
    /// When run as a coroutine, it waits three end-of-frame yields before refreshing the presents
    /// count.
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
        if (Controls.instance.bulbEnabled && UserData.instance.bulbulyatorActive && DeviceInfo.IsNetworkAvailable())
        {
            bulbulyatorBtn.SetActive(true);
            UpdateBulbulyatorCounter();
            // Assigning onClick instead of using += keeps repeated CheckBulbylator calls from
            // stacking duplicate handlers.
            UIEventListener.Get(bulbulyatorBtn).onClick = OnBulbulyatorClick;
        }
        else
        {
            bulbulyatorBtn.SetActive(false);
        }
    }

    public void UpdateBulbulyatorCounter()
    {
        // The counter is updated only while the button is active, so it stays unchanged when
        // CheckBulbylator has hidden the button.
        if (bulbulyatorBtn != null && bulbulyatorBtn.activeSelf)
        {
            // Each of the three completed tasks adds one: a synchronized user who has rated the
            // app but not shared gets count 2, shown as "2/3". The NGUI [FEDE59]…[-] tags color
            // only the "/3" part.
            var count = 0;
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

    void OnLifesChange()
    {
        lifeCountLabel.text = FormLifeCountText();
        UpdateLifeTime();
    }

    string FormLifeCountText()
    {
        // Uses the same NGUI color tag as the bulbulyator counter, so 3 of 5 lives reads as "3/5"
        // with "/5" colored.
        return UserData.instance.life.count.ToString() + "[FEDE59]/" + UserData.instance.life.maxCount + "[-]";
    }

    void OnMoneyChange()
    {
        // Money shown is the count of the currency item with id 2 from CurrencyLibrary.
        var item = CurrencyLibrary.instance.GetItem(2);
        moneyCountLabel.text = UserData.instance.money.GetCount(item).ToString();
    }

    void OnBulbulyatorClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(() => WindowsManager.instance.ShowBulbulyator());
    }

    void OnSettingsClick(GameObject btn)
    {
        WindowsManager.instance.ShowSettings();
    }

    void OnMarketClick(GameObject btn)
    {
        GlobalSceneManager.instance.ShowMarket();
    }

    void OnMoneyClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            NetworkChecker.CheckConnection(WindowsManager.instance.ShowBank);
        }
    }

    void OnLivesClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            WindowsManager.instance.ShowNoLives();
        }
    }

    void OnAuthClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(ShowVkAuthWindow);
    }

    void ShowVkAuthWindow()
    {
        WindowsManager.instance.ShowVKBanner(false);
    }

    void OnMailClick(GameObject btn)
    {
        // Both the sync check and the choice of target happen inside the connection callback, so
        // the state is read only after the connection check succeeds.
        NetworkChecker.CheckConnection(() => {
            if (SettingsManager.IsSynchronized()) {
                GlobalSceneManager.instance.ShowPresents();
            } else {
                WindowsManager.instance.ShowAuthorize();
            }
        });

    }

    void OnHomeClick(GameObject btn)
    {
        GlobalSceneManager.instance.ShowMap();
    }

    void OnFriendsClick(GameObject btn) {
        // Like mail, a synchronized user opens the friends scene, while others get the same VK
        // banner that the auth button opens.
        NetworkChecker.CheckConnection(() => {
            if (SettingsManager.IsSynchronized()) {
                GlobalSceneManager.instance.ShowFriends();
            } else {
                WindowsManager.instance.ShowVKBanner(false);
            }
        });

    }


    IEnumerator ChangeOrientationCoroutine()
    {
        // The splash stays up for splashDuration and then three more end-of-frame yields before
        // HideSplash runs.
        GlobalSceneManager.instance.ShowSplash();

        yield return new WaitForSeconds(GlobalSceneManager.splashDuration);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        GlobalSceneManager.instance.HideSplash();
    }

}

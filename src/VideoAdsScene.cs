/*
 * Runs the video-ad reward scene: it loads a landscape and a portrait panel, shows the one
 * matching the device orientation, and plays rewarded ads on request. A finished ad locks input
 * and rotation, records the view and updates both panels. When a milestone is reached, the scene
 * chains animations, a prize window and the next tile's unlock through callbacks until Unlock
 * runs. A day change reloads the scene, deferred while locked. The locked flag also mutes the back
 * button and window-driven input toggling.
 */
using UnityEngine;
using System.Collections;
using static TALTETRA.Request;

public class VideoAdsScene : BaseScene
{
    /// <summary>
    /// Set in Awake; tiles use it to call ShowDropWindow and Unlock.
    /// </summary>
    public static VideoAdsScene instance { get; private set; }

    [SerializeField]
    private VideoAdsPanelController landscapeUI;
    [SerializeField]
    private VideoAdsPanelController portraitUI;
    [SerializeField]
    private UILabel title;

    private OrientationController orientationController;
    private bool locked;
    /// <summary>
    /// Guards against starting a second ad while one is pending; it is reset on every failure path
    /// and after a finished view.
    /// </summary>
    private bool videoShowed;
    /// <summary>
    /// One half-second wait object, reused by ShowDrop and AnimateChangeStateToCurrent.
    /// </summary>
    private WaitForSeconds wait = new WaitForSeconds(0.5f);

    protected override void Awake()
    {
        instance = this;
        base.Awake();

        Main.instance.onEscapeClick += this.OnBackBtnClick;

        Canvas canvas = this.gameObject.GetComponent<Canvas>();
        // The canvas renders through the camera tagged UICamera.
        Camera uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();

        canvas.worldCamera = uiCamera;

        this.orientationController = this.gameObject.GetComponent<OrientationController>();
        this.orientationController.ToLandscapeEvent += this.OnChangeOrientationToLandscape;
        this.orientationController.ToPortraitEvent += this.OnChangeOrientationToPortrait;
    }

    protected override void Start()
    {
        Debug.Log("VideoAds scene start");
        VideoAdsManager.Instance.StartTimer();
        VideoAdsManager.Instance.onDayChanged += this.TryReload;
        WindowsManager.instance.OnCountWindowsChanged += CheckWindowOpened;

        this.videoShowed = false;

        // Both panels load, so whichever orientation is shown later already has current data.
        this.landscapeUI.Load();
        this.portraitUI.Load();
    }

    private void TryReload()
    {
        // A reload during the locked reward sequence waits until Unlock, checking once per frame.
        if (!this.locked)
        {
            this.Reload();
        }
        else
        {
            base.StartCoroutine(this.WaitToReload());
        }
    }

    private IEnumerator WaitToReload()
    {
        while (this.locked)
        {
            yield return new WaitForEndOfFrame();
        }

        this.Reload();
    }

    private void Reload() {
        GlobalSceneManager.instance.ShowVideoAdv();
    }

    private void OnChangeOrientationToLandscape(object sender, System.EventArgs e)
    {
        base.StartCoroutine(this.ShowSplashCoroutine());
        this.title.fontSize = 60;
        this.landscapeUI.gameObject.SetActive(true);
        this.portraitUI.gameObject.SetActive(false);
    }

    private void OnChangeOrientationToPortrait(object sender, System.EventArgs e)
    {
        base.StartCoroutine(this.ShowSplashCoroutine());
        this.title.fontSize = 50;
        this.landscapeUI.gameObject.SetActive(false);
        this.portraitUI.gameObject.SetActive(true);
    }

    private IEnumerator ShowSplashCoroutine()
    {
        GlobalSceneManager.instance.ShowSplash();
        yield return new WaitForSeconds(GlobalSceneManager.splashDuration);
        GlobalSceneManager.instance.HideSplash();
        yield return new WaitForEndOfFrame();
    }

    protected override void OnDestroy()
    {
        this.orientationController.ToLandscapeEvent -= this.OnChangeOrientationToLandscape;
        this.orientationController.ToPortraitEvent -= this.OnChangeOrientationToPortrait;
        Main.instance.onEscapeClick -= this.OnBackBtnClick;
        VideoAdsManager.Instance.onDayChanged -= this.TryReload;
        WindowsManager.instance.OnCountWindowsChanged -= CheckWindowOpened;

        // Restores the auto-rotation that Lock may have pinned, unless orientation is fixed in
        // settings.
        if (!SettingsManager.IsOrientationLocked()) {
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
        base.OnDestroy();
    }

    public void OnCloseClick()
    {
        this.GoToMap();
    }

    private void GoToMap()
    {
        // Leaves for the map; the VK_AND build also shows a promotion.
        GlobalSceneManager.instance.ShowMapAccordingToContext();

        if (Main.instance.pfevents.BuildName() == PFEvents.VK_AND)
        {
            UnityAdsPromotion.Instance.ShowPromo();
        }
    }

    private void OnBackBtnClick()
    {
        if (this.locked)
        {
            return;
        }

        // Back is ignored while locked; otherwise it leaves the same way as the close button.
        this.GoToMap();
    }

    public void PlayBtnCLickSound()
    {
        AudioManager.instance.Play("click", false, null, 1f);
    }

    public void OnPlayVideoClick()
    {
        if (this.videoShowed)
        {
            return;
        }

        this.videoShowed = true;

        WindowsManager.instance.ShowLoading();

        bool hasMediator = false;

        // These two builds check readiness with CheckReady and later show the ad with Show; other
        // builds use CheckReadyFlag and ShowAdvertisement.
        if(Main.instance.pfevents.BuildName() == PFEvents.VK_AND || Main.instance.pfevents.BuildName() == PFEvents.FB_AND)
        {
            hasMediator = AdvertisementManager.Instance.CheckReady();    
        }
        else
        {
            hasMediator = AdvertisementManager.Instance.CheckReadyFlag();
        }

        Debug.Log("hasMediator = " + hasMediator);

        if (hasMediator)
        {
            // When ready, the network is confirmed first, then a server timestamp is fetched whose
            // status decides in SetWatchVideo whether the ad runs. A lost connection only clears
            // the loading indicator and the pending flag.
            NetworkChecker.CheckConnection(
                () => {
                    ServerTimestampHandler.Get(this.SetWatchVideo);
                },
                () => {
                    this.ConnectionLost();
                }
            );
        }
        else
        {
            WindowsManager.instance.HideLoading();
            this.videoShowed = false;
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("windows-info-video-ads-title"), LocaleManager.instance.GetItem("window-video-ads-available-error"));
        }
    }

    private void SetWatchVideo(TALTETRA.Request.ResponseStatus status)
    {
        LogTable.AddTransactionVideoAdsPlayClick();
        Main.instance.pfevents.LogSend();

		Debug.Log("SetWatchVideo");

        if (status == TALTETRA.Request.ResponseStatus.READY)
        {
			Debug.Log("SetWatchVideo ready");

            // The result handler is attached before showing so the outcome event reaches OnShowAd,
            // which then detaches it.
            AdvertisementManager.Instance.OnAdShownEventReceived += this.OnShowAd;
            if(Main.instance.pfevents.BuildName() == PFEvents.VK_AND || Main.instance.pfevents.BuildName() == PFEvents.FB_AND)
            {
                AdvertisementManager.Instance.Show();            
            }
            else
            {
                AdvertisementManager.Instance.ShowAdvertisement();            
            }
        }
        else
        {
			Debug.Log("SetWatchVideo status != READY");

            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("windows-info-video-ads-title"), LocaleManager.instance.GetItem("error-unity-ads"));
            this.ConnectionLost();
        }
    }

    private void ConnectionLost()
    {
        this.videoShowed = false;
        WindowsManager.instance.HideLoading();
    }

    private void OnShowAd(AdResult result)
    {
        Debug.Log("appodeal: AdResult = " + result.ToString());
        AdvertisementManager.Instance.OnAdShownEventReceived -= this.OnShowAd;
        WindowsManager.instance.HideLoading();
        // Failed and Skipped show a message and allow another try; only Finished counts the view.
        if (result == AdResult.Failed)
        {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("windows-info-video-ads-title"), LocaleManager.instance.GetItem("error-unity-ads"));
            this.videoShowed = false;
        }
        else if (result == AdResult.Skipped)
        {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("windows-info-video-ads-title"), LocaleManager.instance.GetItem("window-video-ads-not_viewed"));
            this.videoShowed = false;
        }
        else if(result == AdResult.Finished)
        {
            // Locks first so input, the back button and rotation stay frozen through the reward
            // animations and the prize window.
            Lock();
            this.SetVideoWatched();    
        }
        AdvertisementManager.Instance.OnAdShownEventReceived -= this.OnShowAd;
    }

    private void SetVideoWatched()
    {
        VideoAdsManager.Instance.VideoWatched();

        // A non-null reward item is treated as a reached milestone that changes tile states.
        bool stateChanged = VideoAdsManager.Instance.TryGetRewardItem() != null;


        // The visible panel gets isActive true, so its tiles keep their recorded state and change
        // by animation; the hidden panel rebuilds at once.
        landscapeUI.UpdateItems(landscapeUI.gameObject.activeSelf, stateChanged);
        portraitUI.UpdateItems(portraitUI.gameObject.activeSelf, stateChanged);
        landscapeUI.SetWatchedCount();
        portraitUI.SetWatchedCount();

        if (stateChanged)
        {
            this.AnimateChangeStateToWatched();
        }
        else
        {
            // No milestone was reached, so there is nothing to animate and the scene unlocks right
            // away.
            this.Unlock();
        }

        this.videoShowed = false;
    }

    private void AnimateChangeStateToWatched()
    {
        VideoAdsPanelController curentUi;

        if (this.landscapeUI.gameObject.activeSelf)
        {
            curentUi = this.landscapeUI;
        }
        else
        {
            curentUi = this.portraitUI;
        }

        // The tile still records the current state because the visible panel did not rebuild, so
        // this finds the milestone that was just completed.
        curentUi.GetCurrentStateItem().AnimateCurrentToWatched();
    }

    private void CheckWindowOpened(bool opened)
    {
        // While locked, opening or closing windows must not re-enable input in the middle of the
        // sequence.
        if (this.locked)
        {
            return;
        }

        if (opened)
        {
            this.gameObject.GetComponent<CanvasGroup>().interactable = false;
        }
        else
        {
            this.gameObject.GetComponent<CanvasGroup>().interactable = true;
        }
    }

    public void ShowDropWindow(VideoAdsLibItem videoLibItem)
    {
        Main.instance.StartCoroutine(ShowDrop(videoLibItem));
    }

    private IEnumerator ShowDrop(VideoAdsLibItem videoLibItem)
    {
        yield return this.wait;
        // CheckAllDone is passed as the prize window's callback.
        WindowsManager.instance.ShowVideoAdsPrize(videoLibItem, this.CheckAllDone);
    }

    private void CheckAllDone()
    {
        // When all milestones are done, the scene unlocks and leaves for the map. Otherwise the
        // next milestone tile animates to current, and its completion unlocks the scene.
        if (VideoAdsManager.Instance.AllWatched())
        {
            Unlock();
            this.GoToMap();
        }
        else
        {
            Main.instance.StartCoroutine(AnimateChangeStateToCurrent());
        }
    }

    private IEnumerator AnimateChangeStateToCurrent()
    {
        yield return this.wait;
        // Looks up the new current milestone after the wait and animates its tile in the visible
        // panel; if no slot matches, nothing animates.
        int itemID = VideoAdsManager.Instance.GetCurrentVideoAdsItem().id;

        VideoAdsPanelController animatedPanel;

        if (this.landscapeUI.gameObject.activeSelf)
        {
            animatedPanel = this.landscapeUI;
        }
        else
        {
            animatedPanel = this.portraitUI;
        }

        for (int i = 0; i < animatedPanel.items.Length; i++)
        {
            if (animatedPanel.items[i].GetLibItem().id == itemID)
            {
                animatedPanel.items[i].AnimateNotAvailableToCurrent();
                break;
            }
        }
    }

    public void Unlock()
    {
        this.locked = false;
        this.gameObject.GetComponent<CanvasGroup>().interactable = true;
        if (!SettingsManager.IsOrientationLocked())
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
        Debug.Log("unlock videoAds scene");
    }

    private void Lock()
    {
        this.locked = true;
        this.gameObject.GetComponent<CanvasGroup>().interactable = false;
        if (!SettingsManager.IsOrientationLocked())
        {
            // Assigning the present orientation pins the screen there while locked, unless
            // orientation is already fixed in settings.
            Screen.orientation = Screen.orientation;
        }
        Debug.Log("lock videoAds scene");
    }
}

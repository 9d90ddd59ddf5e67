/*
 * Runs the out-of-lives window, which offers three ways to get lives back. The player can buy the
 * missing lives with in-game money, go to the friends screen, or watch a rewarded ad that cuts the
 * life timer; the ad has a cooldown counted down on its button. Awake chooses the view, wires the
 * buttons and arranges the button row by which of the social and video options apply. Start then
 * listens for ad-ready and life-change events, fills the labels and opens the window. The ad path
 * runs: click, connection check, server timestamp, ad shown, result handler. OnDestroy removes the
 * advertisement-manager and life-change subscriptions.
 */
using System;
using System.Collections;
using UnityEngine;
using PFExtensions;
using static TALTETRA.Request;

public class NoLivesWindowController : OrientableWindowController
{
    private NoLivesWindowView view;

    [SerializeField]
    private NoLivesWindowView viewMainWindow;

    [SerializeField]
    private NoLivesWindowViewController infiniteLivesLandscapeView;

    [SerializeField]
    private NoLivesWindowViewController infiniteLivesPortraitView;

    private MarketLibItem marketItem;
    private GameObject askLifeGroup; 
    private bool hasMediator;

    private UIButton _advButton;
    private UILabel _advButtonText;
    private int _advTimer;
    private string _advButtonStartText;
    private Coroutine _advTimerCoroutine;
                 
    /// <summary>
    /// The view must be chosen before SetButtons, because that method reads the view's buttons. The
    /// ad-readiness flag captured here also gates checkVideo and the subscription in Start.
    /// </summary>
    private void Awake()
    {
        hasMediator = AdvertisementManager.Instance.CheckReadyFlag();
        SetViewControllers();
        SetButtons();
    }
    
    protected override void Start()
    {
        DebugLogger.StartTracking("Lives");
        // Only unpaid players at level dot 50 or higher listen for ad readiness. These are the
        // same thresholds as checkVideo, without the doNotShowVideo switch.
        if (hasMediator && !UserData.instance.paid && UserData.instance.CurrentUnlockedLevel.dotID >= 50) {
            AdvertisementManager.Instance.OnReadyAdEventReceived += OnAdReady;
        }

        view.SetButtonActivity();
        base.Start();
        
        LoadMarketItem();
        
        view.SetTimeLeft();
        view.SetReduceTimeLabel();
        view.SetMainTitleText();
        
        UserData.instance.life.onLifesChange += OnLifesChange;
        Open(true);
    }

    /// <summary>
    /// The button row has four layouts. With social and video, both buttons keep their places. With
    /// social only, watch is hidden and social moves to x=105. With video only, social is hidden
    /// and watch moves to x=-98. With neither, both are hidden and the layout is compacted.
    /// </summary>
    void SetButtons() {
        UIEventListener.Get(view.closeBtn).onPress += OnCloseClick;
        UIEventListener.Get(view.buyBtn).onClick += OnBuyClick;
        
        if (UserDataManager.CheckFreebieRegisterDate())
        {
            UIEventListener.Get(view.socialBtn).onClick += OnSocialClick;

            if(!checkVideo()){
                view.watchBtn.SetActive(false);
                view.socialBtn.transform.localPosition = new Vector3(105, view.socialBtn.transform.localPosition.y, view.socialBtn.transform.localPosition.z);
            } 
        }
        else
        {
            view.socialBtn.SetActive(false);

            if(checkVideo()){
                view.watchBtn.transform.localPosition = new Vector3(-98, view.watchBtn.transform.localPosition.y, view.watchBtn.transform.localPosition.z);
            } else {
                view.watchBtn.SetActive(false);
                // Устанавливаем заголовок по центру так как нет второй кнопкы
                UISprite sprite = view.gameObject.transform.GetComponent<UISprite>();
                // The background shrinks to height 390. The infinite-lives panels move up 55 in
                // landscape and 110 in portrait. Each tween's from and to points move by the same
                // amount, so playing the tween does not put a panel back at its old height.
                sprite.height = 390;

                TweenPosition landscapeTween = infiniteLivesLandscapeView.gameObject.transform.GetComponent<TweenPosition>();
                Transform landscapeTransform = infiniteLivesLandscapeView.gameObject.transform;
                landscapeTransform.localPosition = new Vector3(landscapeTransform.localPosition.x, landscapeTransform.localPosition.y + 55f, landscapeTransform.localPosition.z);
                landscapeTween.from = new Vector3(landscapeTween.from.x, landscapeTween.from.y + 55f, landscapeTween.from.z);
                landscapeTween.to = new Vector3(landscapeTween.to.x, landscapeTween.to.y + 55f, landscapeTween.to.z);

                TweenPosition portraitTween = infiniteLivesPortraitView.gameObject.transform.GetComponent<TweenPosition>();
                Transform portraitTransform = infiniteLivesPortraitView.gameObject.transform;
                portraitTransform.localPosition = new Vector3(portraitTransform.localPosition.x, portraitTransform.localPosition.y + 110f, portraitTransform.localPosition.z);
                portraitTween.from = new Vector3(portraitTween.from.x, portraitTween.from.y + 110f, portraitTween.from.z);
                portraitTween.to = new Vector3(portraitTween.to.x, portraitTween.to.y + 110f, portraitTween.to.z);
            }
            
        }
    }

    /// <summary>
    /// This check has side effects when the player qualifies. It caches the watch button and its
    /// label, sets the button's enabled state and subscribes its click. It saves the idle caption
    /// before StartAdvTimer, because the coroutine's first step runs at once and can overwrite the
    /// text. SetButtons calls it exactly once on each branch, so the click handler is subscribed
    /// only once.
    /// </summary>
    Boolean checkVideo() {
        if (hasMediator && !UserData.instance.paid && UserData.instance.CurrentUnlockedLevel.dotID >= 50 && !Controls.instance.doNotShowVideo)
        {
            _advButton = view.watchBtn.GetComponent<UIButton>();
            _advButtonText = _advButton.GetComponentInChildren<UILabel>();
            SetAdvButtonState();
            UIEventListener.Get(view.watchBtn).onClick += OnWatchClick;
            _advButtonStartText = _advButtonText.text;
            StartAdvTimer();
            return true;
        }
        return false;
    }

    private void SetViewControllers() {
        view = viewMainWindow;
    }

    private void LoadMarketItem()
    {
        // Lives to buy are the maximum minus the current count, capped at the maximum. For
        // example, max 5 and count 2 give 3, so the library's offer for 3 lives sets the price and
        // the "+N" label. When nothing is missing, the label shows "+max" and marketItem is left
        // unchanged.
        int count = UserData.instance.life.maxCount - UserData.instance.life.count;
        if (count > UserData.instance.life.maxCount) {
            count = UserData.instance.life.maxCount;
        }

        if (count > 0) {
            marketItem = MarketLibrary.instance.GetLivePurchase(count);
            if (marketItem != null)
            {
                string priceString = marketItem.price.count.ToString();
                view.SetBuyCountLabelText(priceString);
                view.SetBuyLabelText(marketItem.drops.GetLivesItem().count.ToString());
            }
        } else {
            view.SetBuyLabelText(UserData.instance.life.maxCount.ToString());
        }
    }

    protected void OnCloseClick(GameObject btn, bool isPressed) 
	{
		if (!isPressed)
			return;

		Close(false);
	}

    private void OnBuyClick(GameObject btn) {
        if (marketItem == null) {
            return;
        }

        // If money does not cover the price and the device is offline, an alert shows and the
        // window stays open. If online, the window closes and the bank opens. If money covers the
        // price, it is subtracted, the purchase is logged, the drops are granted and the window
        // closes.
        if (!UserData.instance.money.TestCovers(marketItem.price)) {
            if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable()) {
                WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-alert-title"), LocaleManager.instance.GetItem("internet-alert"), null);
                return;
            }
            Close(false);
			WindowsManager.instance.ShowBank();
		} else {
            UserData.instance.money.SubtractMoney(marketItem.price);

			LogTable.AddTransactionBuy(UserData.instance.levelStatistics.currentLevel, LogTable.TransactionType.MARKET, marketItem.id, marketItem.price.count, null);

            UserData.instance.ApplyDrops(marketItem.drops);

		    Close(false);
        }
    }

    void OnSocialClick(GameObject btn)
    {
        // Players who are not synchronized get the authorize window. Its callback returns to the
        // map with argument 0 whatever the result.
        if (SettingsManager.IsSynchronized())
        {
            NetworkChecker.CheckConnection(ShowFriends);
        }
        else
        {
            WindowsManager.instance.ShowAuthorize((profileChange, platform) => { GlobalSceneManager.instance.ShowMap(0); }, null);
        }
    }

    void ShowFriends()
    {
        GlobalSceneManager.instance.ShowFriends(false);
        this.Close(false);
    }
    
    void OnNotificationDone(string response)
    {
        WindowsManager.instance.HideLoading();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        AdvertisementManager.Instance.OnAdShownEventReceived  -= OnShowAd;
        AdvertisementManager.Instance.OnReadyAdEventReceived -= OnAdReady;
        UserData.instance.life.onLifesChange -= OnLifesChange;
        DebugLogger.FinishTracking("Lives");
    }
    
    /// <summary>
    /// An ad may play once advShowDeltaTimeForLifes has passed since lastTimeLife, both counted on
    /// the PFExtension timestamp clock.
    /// </summary>
    bool CanShowAdv() {
        return (UserData.instance.lastTimeLife + Controls.instance.advShowDeltaTimeForLifes) <= PFExtension.GetTimestamp();
    }
    
    void SetAdvButtonState() {
        if (_advButton == null) {
            return;
        }

        _advButton.isEnabled = CanShowAdv();
    }
    
    void SetAdvTimeLeft(int time) {
        if (_advButtonText == null) {
            return;
        }

        // The hours part is shown only while more than an hour remains.
        string timeTxt = PFExtension.SecondsToTime(time, time > 3600, true);
        _advButtonText.text = timeTxt;
    }
    
    /// <summary>
    /// A tap during cooldown does nothing. Otherwise the connection is checked, then the server
    /// timestamp is requested, and SetWatchVideo receives its status.
    /// </summary>
    void OnWatchClick(GameObject btn) {
        if (CanShowAdv())
        {
            NetworkChecker.CheckConnection(() => {
                ServerTimestampHandler.Get(SetWatchVideo);
            });
        }
    }
    
    /// <summary>
    /// The countdown stops while the app is paused and restarts on resume. The remaining time is
    /// recomputed from the clock, so time spent in the background is counted.
    /// </summary>
    void OnApplicationPause(bool isPause) {
        if(isPause) {
            if (_advTimerCoroutine != null) {
                StopCoroutine(_advTimerCoroutine);
                _advTimerCoroutine = null;
            }
        } else {
            StartAdvTimer();
        }
    }
    
    /// <summary>
    /// Any running countdown is stopped first, so only one coroutine writes to the button label.
    /// </summary>
    void StartAdvTimer () {
        if (_advTimerCoroutine != null) {
            StopCoroutine(_advTimerCoroutine);
        }
        _advTimerCoroutine = StartCoroutine(AdvTimer());
    }
    
    IEnumerator AdvTimer() {
        while (!CanShowAdv()) {
            // Remaining time is the delta minus the time elapsed since the last ad. For example,
            // delta 600, lastTimeLife 1000 and now 1250 give 350, which is formatted by
            // SecondsToTime. It is recomputed every second instead of being decremented.
            _advTimer = Controls.instance.advShowDeltaTimeForLifes - (PFExtension.GetTimestamp() - UserData.instance.lastTimeLife); ;
            SetAdvTimeLeft(_advTimer);
            yield return new WaitForSeconds(1);
        }
        
        // When the cooldown ends, the caption saved in checkVideo comes back and the button state
        // is refreshed.
        if (_advButtonText != null) {
            _advButtonText.text = _advButtonStartText;
        }

        SetAdvButtonState();
    }
    
    /// <summary>
    /// The shown-event handler is attached just before the ad and detaches itself on the first
    /// result, so each ad yields one result. The button is disabled while the ad runs to block
    /// repeat taps. Any status other than Ok leaves everything unchanged.
    /// </summary>
    void SetWatchVideo (ResponseStatus status) {
        DebugLogger.StepTracking("Lives", $"SetWatchVideo {status}" );
        if ( status == ResponseStatus.Ok )
        {
            AdvertisementManager.Instance.OnAdShownEventReceived += OnShowAd;
            AdvertisementManager.Instance.ShowAdvertisement();
            view.watchBtn.GetComponent<UIButton>().isEnabled = false;
        }
    }

    /// <summary>
    /// This handler only logs, then unsubscribes, so it reacts to the first readiness event only.
    /// </summary>
    void OnAdReady(bool isReady) {
        DebugLogger.StepTracking("Lives", $"OnAdReady {isReady}" );
        AdvertisementManager.Instance.OnReadyAdEventReceived -= OnAdReady;
    }

    void OnShowAd(AdResult result) {
        DebugLogger.StepTracking("Lives", $"OnShowAd {result}" );
        AdvertisementManager.Instance.OnAdShownEventReceived  -= OnShowAd;
        
        Debug.Log("appodeal: AdResult = "+result.ToString());
        // Failed and skipped ads both close this window and show an info dialog. Confirming that
        // dialog opens a new no-lives window.
        if (result == AdResult.Failed) {
            view.watchBtn.GetComponent<UIButton>().isEnabled = CanShowAdv();

            Close(false);
            WindowsManager.instance.ShowInfo(
			LocaleManager.instance.GetItem("error"),
			LocaleManager.instance.GetItem("error-unity-ads"),
            delegate {
                WindowsManager.instance.ShowNoLives();
            }
		    );
        } else if (result == AdResult.Skipped) {
            view.watchBtn.GetComponent<UIButton>().isEnabled = CanShowAdv();

            Close(false);
			WindowsManager.instance.ShowInfo(
			LocaleManager.instance.GetItem("windows-info-video-ads-title"),
			LocaleManager.instance.GetItem("window-video-ads-not_viewed"),
            delegate {
                WindowsManager.instance.ShowNoLives();
            }
            );
            
		} else {
            // A watched ad stamps lastTimeLife, which starts a new cooldown. CanShowAdv then
            // returns false, the button disables and the restarted timer shows the countdown. The
            // life timer is reduced by decrementTime times 60, and the window closes only if that
            // leaves lives full.
            UserData.instance.lastTimeLife = PFExtension.GetTimestamp();

            view.watchBtn.GetComponent<UIButton>().isEnabled = CanShowAdv();
            StartAdvTimer();

            UserData.instance.life.DecrementTimeLife(Controls.instance.decrementTime * 60);
            if (UserData.instance.life.isFull) {
                Close(false);
            }
		}
    }

    /// <summary>
    /// A change in lives changes how many are missing, so the offer and its price are looked up
    /// again.
    /// </summary>
    void OnLifesChange() {
        LoadMarketItem();
    }
}

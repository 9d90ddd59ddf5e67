/*
 * Currency bank window. Load picks a free-video or a plain view pair, hooks the close and free
 * buttons, and may start a countdown to the next free video. It then builds one item per store
 * product, sorted by the digits in each identifier. Item clicks start an IAP purchase, and
 * IAPManager reports back to OnProductPurchaseRequestDone, which credits currency item 2 on
 * success. The free button checks the connection and server time and shows an ad; OnShowAd then
 * credits freeBows and restarts the countdown. OnDestroy removes the event subscriptions, and
 * closing runs the caller's callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using static TALTETRA.Request;
using UnityEngine.Purchasing;
using Garmerel.Native.Crossplatform;

public class WindowBankController : OrientableWindowController
{
    /// <summary>
    /// The active landscape and portrait views chosen by SetViewController; Load must call that
    /// before anything reads them.
    /// </summary>
    private WindowBankView viewLandscape;
    private WindowBankView viewPortrait;

    [SerializeField] private GameObject uiLandscapeNormal;
    [SerializeField] private GameObject uiPortraitNormal;

    [SerializeField] private GameObject uiLandscapeNormalPaid;
    [SerializeField] private GameObject uiPortraitNormalPaid;
    
    /// <summary>
    /// Caller-supplied action run from OnClosed; it may be null.
    /// </summary>
    private Action onCloseCallback;

    [SerializeField] private WindowBankView viewLandscapeNormal;
    [SerializeField] private WindowBankView viewPortraitNormal;

    [SerializeField] private WindowBankView viewLandscapeNormalPaid;
    [SerializeField] private WindowBankView viewPortraitNormalPaid;

    /// <summary>
    /// True once the wait since lastTimeBank has passed deltaWatch; it stops the countdown loop in
    /// Time.
    /// </summary>
    private bool canWatchVideo;
    private int serverTime;
    private int startWatch;
	private bool hasMediator;
    /// <summary>
    /// Local clock in seconds for the countdown. It is set from GetTimestamp and then advanced by
    /// one on each Time tick instead of reading the clock again.
    /// </summary>
    private int _time;

	protected override void Start()
	{
		base.Start();
		DebugLogger.StartTracking("Bank");
	}

    public void Load(Action onCloseCallback)
    {
		DebugLogger.StepTracking("Bank", "Load");

        this.onCloseCallback = onCloseCallback;
		// Subscribes to the ready event only for unpaid users with a mediator; OnAdReady removes
		// the subscription after the first event.
		hasMediator = AdvertisementManager.Instance.CheckReadyFlag();
		if (hasMediator && !UserData.instance.paid) 
		{
			AdvertisementManager.Instance.OnReadyAdEventReceived += OnAdReady;
		}
		Debug.Log(string.Format ("Bank: hasMediator = {0}; paid = {1}", hasMediator, UserData.instance.paid));

		SetViewController ();
		SetButtons();

		_time = PFExtensions.PFExtension.GetTimestamp();
		// Example: with deltaWatch 3600, a last visit 4000 s ago allows a video at once; a visit
		// 1000 s ago leaves 2600 s, shown as a countdown in a size 80 font.
		if (_time - UserData.instance.lastTimeBank > Controls.instance.deltaWatch) 
		{
			canWatchVideo = true;
		} 
		else if (hasMediator && !UserData.instance.paid) 
		{
			viewLandscape.label.fontSize = 80;
			viewPortrait.label.fontSize = 80;
			Time();
		}
		// canWatchVideo is still false unless the first branch ran, so the free button starts
		// disabled while the wait runs.
		SetEnableFreeBtn(canWatchVideo);

		IAPManager.Instance.OnPurchaseProcessed += OnProductPurchaseRequestDone;

		var windowItems = CreateWindowItems(GetSortedStoreSpecificIdsList());
		VisualizeWindowItems(windowItems);
	}

    /// <summary>
    /// Adds every item to both views, so each product shows in landscape and portrait, and both its
    /// button and its icon fire OnBankItemClick. The layout coroutine starts even when the list is
    /// null.
    /// </summary>
    protected void VisualizeWindowItems(List<WindowBankItem> windowItems)
    {
        if (windowItems != null)
        {
            foreach (var windowItem in windowItems)
            {
				var itemLandscape = viewLandscape.AddItem(windowItem);
				UIEventListener.Get(itemLandscape.button).onClick += OnBankItemClick;
				UIEventListener.Get(itemLandscape.icon).onClick += OnBankItemClick;

				var itemPortrait = viewPortrait.AddItem(windowItem);
				UIEventListener.Get(itemPortrait.button).onClick += OnBankItemClick;
				UIEventListener.Get(itemPortrait.icon).onClick += OnBankItemClick;
            }
        }
        StartCoroutine(LoadCoroutine());
    }

	private List<string> GetSortedStoreSpecificIdsList()
	{
		List<string> sortedStoreSpecificIdsList = new List<string>(BankLibrary.instance.identifiers);
		sortedStoreSpecificIdsList.Sort(compare);
		return sortedStoreSpecificIdsList;
	}

	/// <summary>
	/// Orders identifiers by the number made from their digits, so currency_22 comes before
	/// currency_120 (22 &lt; 120), which string order would reverse. Every identifier needs at
	/// least one digit that fits in an int, because int.Parse throws on an empty or too large
	/// string.
	/// </summary>
	protected int compare(string a, string b)
	{
		a = CleanStringOfNonDigits(a);
		b = CleanStringOfNonDigits(b);

		int aInt = int.Parse(a);
		int bInt = int.Parse(b);

		return aInt.CompareTo(bInt);
	}

	private static readonly Regex rxNonDigits = new Regex(@"[^\d]+");

	/// <summary>
	/// Null or empty input comes back unchanged; otherwise all non-digit runs are removed, so
	/// "currency_120" becomes "120".
	/// </summary>
	private string CleanStringOfNonDigits(string s)
	{
		if (string.IsNullOrEmpty(s))
		{ 
			return s; 
		}

		string rslt = rxNonDigits.Replace(s, string.Empty);
		return rslt;
	}

	/// <summary>
	/// One countdown tick. The guards let a tick scheduled by Invoke end with a log once the window
	/// or any of its views or labels is gone.
	/// </summary>
	private void Time()
	{
		if (this == null) {
			Debug.Log ("paid: this is null!");
			return;
		}
		if (gameObject == null) {
			Debug.Log ("paid: gameObject is null!");
			return;
		}
		if (viewLandscape == null) {
			Debug.Log ("paid: viewLandscape is null!");
			return;
		}
		if (viewPortrait == null) {
			Debug.Log ("paid: viewPortrait is null!");
			return;
		}
		if (viewPortrait.label == null) {
			Debug.Log ("paid: viewPortrait.label is null!");
			return;
		}
		if (viewLandscape.label == null) {
			Debug.Log ("paid: viewLandscape.label is null!");
			return;
		}

		// Example: deltaWatch 3600, lastTimeBank 1000, _time 4000 becomes 4001, so deltaTime =
		// 3600 - 3001 = 599 seconds left.
		_time++;
		var deltaTime = Controls.instance.deltaWatch - (_time - UserData.instance.lastTimeBank);
		// When the wait is over, it enables the free button, resets the font to 50, shows the
		// localized watch-video text and stops rescheduling.
		if (deltaTime <= 0) 
		{
			canWatchVideo = true;
			SetEnableFreeBtn(canWatchVideo);
			var text = LocaleManager.instance.GetItem("watch-video");
			viewLandscape.label.fontSize = 50;
			viewPortrait.label.fontSize = 50;
			viewLandscape.label.text = text;
			viewPortrait.label.text = text;
			return;
		}

		var strText = PFExtensions.PFExtension.SecondsToTime(deltaTime);
		viewLandscape.label.text = strText;
		viewPortrait.label.text = strText;

		// Schedules the next tick in one second while no video is allowed.
		if (!canWatchVideo) {
			this.Invoke(1f, Time);
		}
	}

	protected void OnFreeClick(GameObject btn)
	{
		Debug.Log ("OnFreeClick");
		// Removing before adding keeps at most one OnShowAd subscription across repeated clicks.
		if (hasMediator && !UserData.instance.paid) {
			AdvertisementManager.Instance.OnAdShownEventReceived -= OnShowAd;
			AdvertisementManager.Instance.OnAdShownEventReceived += OnShowAd;
		}
		// The button stays disabled until the connection check fails (then it is enabled again) or
		// the server time answer is handled.
		SetEnableFreeBtn(false);
		NetworkChecker.CheckConnection(() => 
			{
				ServerTimestampHandler.Get(SetWatchVideo);
			}, 
			() => 
			{
				SetEnableFreeBtn(true);
			}
		);
	}

	private void SetEnableFreeBtn(bool isEnable)
	{
		viewLandscape.freeBtn.GetComponent<BoxCollider>().enabled = isEnable;
		viewPortrait.freeBtn.GetComponent<BoxCollider>().enabled = isEnable;
	}

	/// <summary>
	/// Only a successful server response goes on; on any other status the free button stays as it
	/// was, disabled. The allowance is checked against the local clock, not serverTime.
	/// </summary>
	private void SetWatchVideo(ResponseStatus status)
	{
		if (status == ResponseStatus.Success) 
		{
			Debug.Log ("Ready to watch video");
			serverTime = ServerTimestampHandler.Timestamp;
			// Equality counts as allowed here (>=), while Load needs strictly more than
			// deltaWatch.
			canWatchVideo = PFExtensions.PFExtension.GetTimestamp() - UserData.instance.lastTimeBank >= Controls.instance.deltaWatch;
			startWatch = PFExtensions.PFExtension.GetTimestamp();
			if (canWatchVideo) 
			{
				Debug.Log ("Watch it!");
				AdvertisementManager.Instance.ShowAdvertisement();
				SetEnableFreeBtn(canWatchVideo);
			}
			else 
			{
				Debug.Log ("Cant watch it!");
				// Restarts the countdown from the current local time with the size 80 font.
				_time = PFExtensions.PFExtension.GetTimestamp();
				viewLandscape.label.fontSize = 80;
				viewPortrait.label.fontSize = 80;
				Time();
			}
		}
	}

    private void OnDestroy()
    {
		DebugLogger.FinishTracking("Bank");
		AdvertisementManager.Instance.OnAdShownEventReceived -= OnShowAd;
		AdvertisementManager.Instance.OnReadyAdEventReceived -= OnAdReady;
		IAPManager.Instance.OnPurchaseProcessed -= OnProductPurchaseRequestDone;
    }

	private void OnAdReady(bool isReady)
	{
		DebugLogger.StepTracking("Bank", string.Format("OnAdReady {0}", isReady));
		AdvertisementManager.Instance.OnReadyAdEventReceived -= OnAdReady;
	}

	/// <summary>
	/// Failed closes the window and shows an error whose dismissal opens the bank again. Skipped
	/// shows a not-viewed notice without a reward. Any other result counts as watched.
	/// </summary>
	private void OnShowAd(AdResult result)
	{
		DebugLogger.StepTracking("Bank", string.Format("OnShowAd {0}", result));

		AdvertisementManager.Instance.OnAdShownEventReceived -= OnShowAd;
		if (result == AdResult.Failed) {
			Close ();
			WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem ("error"), LocaleManager.instance.GetItem ("error-unity-ads"),() => {
				WindowsManager.instance.ShowBank();
			});
			return;
		}
		if (result == AdResult.Skipped) {
			WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("windows-info-video-ads-title"), LocaleManager.instance.GetItem("window-video-ads-not_viewed"));
			return;
		}

		// Records the reward time, credits freeBows of currency item 2, disables the free button
		// and starts the countdown from lastTimeBank one second later.
		canWatchVideo = false;
		UserData.instance.lastTimeBank = PFExtensions.PFExtension.GetTimestamp();
		_time = UserData.instance.lastTimeBank;
		UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, Controls.instance.freeBows);
		SetEnableFreeBtn(canWatchVideo);
		viewLandscape.label.fontSize = 80;
		viewPortrait.label.fontSize = 80;
		this.Invoke(1f, Time);

	}
        
    /// <summary>
    /// Closes only on press-down (isPressed true) and ignores the release.
    /// </summary>
    protected void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (isPressed) 
        {
            Close();
        }
    }

    /// <summary>
    /// The clicked object is an item's button or icon, so the item controller sits on its parent;
    /// its identifier is the store-specific id passed to IAPManager.Buy. Without network it shows
    /// an info window and no purchase starts.
    /// </summary>
    protected void OnBankItemClick(GameObject btn)
    {
        WindowBankItemController bankItemController = btn.transform.parent.gameObject.GetComponent<WindowBankItemController>();
        var productStoreSpecificId = bankItemController.identifier;

        Debug.Log("BANK ITEM ID: " + productStoreSpecificId);

        var isConnectionAvailable = DeviceInfo.IsNetworkAvailable();
        if (!isConnectionAvailable)
        {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("internet-alert"));
            return;
        }
        IAPManager.Instance.Buy(productStoreSpecificId);
    }
        
    /// <summary>
    /// Hides all four layout roots, then picks the free-video pair or the plain pair and assigns it
    /// to both the view fields and the base class's uiLandscape and uiPortrait. Only the free-video
    /// pair gets the watch-video label and the freeBows amount here.
    /// </summary>
    private void SetViewController()
    {
		uiLandscapeNormal.SetActive(false);
		uiPortraitNormal.SetActive(false);
		uiLandscapeNormalPaid.SetActive(false);
		uiPortraitNormalPaid.SetActive(false);
		if (hasMediator 
			&& !UserData.instance.paid 
			&& UserDataManager.CheckFreebieRegisterDate() 
		) 
		{
			Debug.Log ("paid: 1");
			viewLandscape = viewLandscapeNormal;
			viewLandscape.label.text = LocaleManager.instance.GetItem("watch-video");
			viewLandscape.freeMoney.text = Controls.instance.freeBows.ToString();

			viewPortrait = viewPortraitNormal;
			viewPortrait.label.text = LocaleManager.instance.GetItem("watch-video");
			viewPortrait.freeMoney.text = Controls.instance.freeBows.ToString();

			uiLandscape = uiLandscapeNormal;
			uiPortrait = uiPortraitNormal;
		}
		else 
		{
			Debug.Log ("paid: 2");
			viewLandscape = viewLandscapeNormalPaid;
			viewPortrait = viewPortraitNormalPaid;

			uiLandscape = uiLandscapeNormalPaid;
			uiPortrait = uiPortraitNormalPaid;
		}
    }

    /// <summary>
    /// Attaches handlers only to the active view pair, so it must run after SetViewController.
    /// </summary>
    private void SetButtons()
    {
        //closeBtn
        UIEventListener.Get(viewLandscape.closeBtn).onPress += OnCloseClick;
		UIEventListener.Get(viewPortrait.closeBtn).onPress += OnCloseClick;

        //freeBtn
		UIEventListener.Get(viewLandscape.freeBtn).onClick += OnFreeClick;
		UIEventListener.Get(viewPortrait.freeBtn).onClick += OnFreeClick;
    }

    private void OnAuthPanelClick(GameObject btn)
    {
        WindowsManager.instance.ShowAuthorize();
    }

    /// <summary>
    /// Builds items from BankLibrary alone with a fixed price text, without asking the store. It
    /// keeps library order and applies the same skips as CreateWindowItems, except the store
    /// lookup.
    /// </summary>
    protected List<WindowBankItem> CreateWindowItemsForEditor()
    {
        var windowItems = new List<WindowBankItem>();
        foreach (var productStoreSpecificId in BankLibrary.instance.identifiers)
        {
			var itemConfig = BankLibrary.instance.GetByIdentifier(productStoreSpecificId);
			if (productStoreSpecificId == "infinite_1hour") 
			{
				continue;
			}
			if (itemConfig == null) {
				continue;
			}
			if (itemConfig.targetId != 0) {
				continue;
			}

            var windowItem = new WindowBankItem();
            windowItem.identifier = productStoreSpecificId;
            windowItem.price = "1 840,99 руб.";

            var bankItem = BankLibrary.instance.GetByIdentifier(windowItem.identifier);
            windowItem.amount = bankItem.amount;
            windowItem.fakeAmount = bankItem.fakeAmount;
            windowItem.bestOffer = bankItem.bestOffer;
            windowItem.bestSale = bankItem.bestSale;

            windowItems.Add(windowItem);
        }
        return windowItems;
    }

   /// <summary>
   /// After the end of a frame it repositions the grids of all four views, hidden ones included.
   /// After another frame it calls Reposition and opens the window.
   /// </summary>
   private IEnumerator LoadCoroutine()
   {
       yield return new WaitForEndOfFrame();
		viewLandscapeNormal.itemsGrid.Reposition();
		viewPortraitNormal.itemsGrid.Reposition();
		viewLandscapeNormalPaid.itemsGrid.Reposition();
		viewPortraitNormalPaid.itemsGrid.Reposition();
       yield return new WaitForEndOfFrame();
       Reposition();
       Open(true);
   }

    /// <summary>
    /// Sends each result to its handler; any other PurchaseResult value is ignored.
    /// </summary>
    protected void OnProductPurchaseRequestDone(string storeSpecificId, PurchaseResult purchaseResult)
    {
		DebugLogger.StepTracking("Bank", string.Format("OnProductPurchaseRequestDone {0} result {1}", storeSpecificId, purchaseResult));

		switch (purchaseResult)
		{
			case PurchaseResult.success:
				this.OnPurchaseSuccesful (storeSpecificId);
				break;
			case PurchaseResult.cancel:
				this.OnPurchaseCancel (storeSpecificId);
				break;
			case PurchaseResult.failure:
				this.OnPurchaseFail (storeSpecificId);
				break;
		}
    }

    private void OnPurchaseFail(string obj)
    {
        Debug.Log ("purchase failed. message: " + obj);
		DebugLogger.StepTracking("Bank", string.Format("OnPurchaseFail {0}", obj));
    }

    protected void OnPurchaseCancel(string cancelMessage)
    {
        Debug.Log("purchase cancel ");
		DebugLogger.StepTracking("Bank", string.Format("OnPurchaseCancel {0}", cancelMessage));
    }

    /// <summary>
    /// Credits and saves the currency before the store lookup, so the reward stands even when the
    /// product is null; only the payment stats and the revenue report need the product.
    /// </summary>
    protected void OnPurchaseSuccesful(string productStoreSpecificId)
    {
		DebugLogger.StepTracking("Bank", string.Format("OnPurchaseSuccesful {0}", productStoreSpecificId));

        var bankItem = BankLibrary.instance.GetByIdentifier(productStoreSpecificId);
        var amount = bankItem.amount;
        UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, amount);
        UserData.instance.Save(true);

        var product = IAPManager.Instance.storeController.products.WithStoreSpecificID(productStoreSpecificId);
        if (product == null)
        {
            return;
        }
        // Convert.ToInt32 rounds the decimal price, so 4.99 adds 5 to PaymentsAmount.
        UserData.instance.PaymentsAmount += Convert.ToInt32(product.metadata.localizedPrice);
        UserData.instance.PaymentsCount++;
        UserData.instance.Save(true);

        Debug.Log("Purchased: prId = " + productStoreSpecificId + ", price = " + product.metadata.localizedPrice.ToString() + ", currency = " + product.metadata.isoCurrencyCode);

        AppsFlyerHelper.SendRevenue(product.metadata.localizedPrice.ToString(), productStoreSpecificId);
    }

    protected void OnProductListFail(string arg)
    {
        Debug.Log("product list recieveing failed. arg:" + arg);
		DebugLogger.StepTracking("Bank", string.Format("OnProductListFail {0}", arg));
    }

    /// <summary>
    /// Keeps the given order. It skips infinite_1hour, ids without a BankLibrary config, configs
    /// with a non-zero targetId and ids the store controller does not know. The price text is the
    /// localized price plus the ISO code, such as "4.99 USD".
    /// </summary>
    protected List<WindowBankItem> CreateWindowItems(List<string> productStoreSpecificIds)
    {
        var windowItems = new List<WindowBankItem>();
        foreach (var productStoreSpecificId in productStoreSpecificIds)
        {
			if (productStoreSpecificId == "infinite_1hour") 
			{
				continue;
			}

			var itemConfig = BankLibrary.instance.GetByIdentifier(productStoreSpecificId);
			if (itemConfig == null) {
				continue;
			}
			if (itemConfig.targetId != 0) {
				continue;
			}

			var product = IAPManager.Instance.storeController.products.WithStoreSpecificID(productStoreSpecificId);
			if (product == null)
			{
				continue;
			}

            var windowItem = new WindowBankItem();
            windowItem.identifier = productStoreSpecificId;
            windowItem.price = product.metadata.localizedPrice + " " + product.metadata.isoCurrencyCode;
            windowItem.amount = itemConfig.amount;
            windowItem.fakeAmount = itemConfig.fakeAmount;
            windowItem.bestOffer = itemConfig.bestOffer;
            windowItem.bestSale = itemConfig.bestSale;

            windowItems.Add(windowItem);

            // The currency is set once per kept item, so the last kept item's code is the one that
            // stays.
            AppsFlyerHelper.SetCurrency(product.metadata.isoCurrencyCode);
        }
        return windowItems;
    }

    /// <summary>
    /// The caller's callback runs before the base close logic; in a level scene the play panel
    /// resumes if it exists.
    /// </summary>
    protected override void OnClosed()
    {
        if (onCloseCallback != null)
            onCloseCallback();
    
        base.OnClosed();

        if (GlobalSceneManager.instance.IsLevelScene() && PlayPanel.instance != null)
        {
            PlayPanel.instance.Resume();
        }
    }
}

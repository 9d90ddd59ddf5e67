/*
 * Runs a special-offer purchase window. It finds the bank item for the current target, shows its
 * amount, its crossed-out price and the store's localized price, and sells it through the in-app
 * purchase manager. Start wires the buttons and the purchase event, and it opens the window two
 * frames later only if the store has the product. Every ending (close button, offer expiry,
 * missing product, failure, cancel, success) closes the window and then runs the optional second
 * callback. The first callback gets true on close, cancel and failure, false on expiry or a
 * missing product, and nothing on success. Load must set it first, since several paths call it
 * without a null check.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;

public class WindowSpecialOfferController : WindowController
{
    [SerializeField]
    private GameObject _closeBtn;
    [SerializeField]
    private UILabel _currentBows;
    [SerializeField]
    private UILabel _fakeBow;
    [SerializeField]
    private GameObject _buyBtn;
    [SerializeField]
    private UILabel _buyBtnLabel;
    [SerializeField]
    private UILabel _saleLabel;

    private Action<bool> _callback;
    private Action _callbackTwo;

    private BankLibItem _specialOffer;

    protected override void Start()
    {
        _saleLabel.text = LocaleManager.instance.GetItem("special-offer-discount");

        DebugLogger.StartTracking("Stock");

        // With a target id of 0, Start returns before base.Start, so nothing is subscribed and the
        // window never opens.
        int targetId = TargetLibrary.instance.FindTargetId();
        if (targetId == 0)
        {
            return;
        }

        base.Start();
        showHider = true;

        // Unsubscribed in OnDestroy. The subscription only happens once the target check has
        // passed.
        IAPManager.Instance.OnPurchaseProcessed += OnProductPurchaseRequestDone;

        UIEventListener.Get(_closeBtn).onClick += OnCloseClick;
        UIEventListener.Get(_buyBtn).onClick += OnBuyClick;

        _specialOffer = BankLibrary.instance.items.Find(i => i.targetId == targetId);
        var ids = BankLibrary.instance.identifiers.ToArray();

        // If the store has no product with this id, SetProduct closes the window at once, and it
        // is not opened.
        SetProduct(_specialOffer.identifier);

        // Repeats the store lookup from SetProduct so the opening coroutine starts only when the
        // product exists.
        if (IAPManager.Instance.storeController.products.WithStoreSpecificID(_specialOffer.identifier) != null)
            StartCoroutine(LoadCoroutine());
    }
    /// <summary>
    /// Fills the labels from bank data alone, using the bank price with a rouble suffix instead of
    /// asking the store.
    /// </summary>
    protected void SetProductForEditor()
    {
        _currentBows.text = _specialOffer.amount.ToString();
        _fakeBow.text = _specialOffer.fakePrice.ToString();
        _buyBtnLabel.text = _specialOffer.price + " руб.";
    }

    protected void SetProduct(string productStoreSpecificId)
    {
        DebugLogger.StepTracking("Stock", string.Format("SetProduct {0}", productStoreSpecificId));

        
        Product product = IAPManager.Instance.storeController.products.WithStoreSpecificID(productStoreSpecificId);
        
        if (product != null)
        {
            _currentBows.text = _specialOffer.amount.ToString();
            _fakeBow.text = _specialOffer.fakePrice.ToString();
            // Shows the store's localized amount and ISO currency code, e.g. "99 RUB".
            _buyBtnLabel.text = product.metadata.localizedPrice.ToString() + " " + product.metadata.isoCurrencyCode;
        }
        else
        {
            Debug.LogWarning("Product is null!");
            if (_callback != null)
                _callback(false);
            Close(false, true);
            if (_callbackTwo != null)
                _callbackTwo();
        }
    }

    /// <summary>
    /// This overload replaces only the first callback and leaves any earlier second callback in
    /// place.
    /// </summary>
    public void Load(Action<bool> callback)
    {
        _callback = callback;
    }

    public void Load(Action<bool> callback, Action callbackTwo)
    {
        _callback = callback;
        _callbackTwo = callbackTwo;
    }


    /// <summary>
    /// Opens the window only after two end-of-frame points have passed since Start.
    /// </summary>
    private IEnumerator LoadCoroutine()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Open(true);
    }

    /// <summary>
    /// The expiry handler is hooked only while the object is enabled.
    /// </summary>
    private void OnEnable()
    {
        SaleManager.Instance.onOfferStateChange += OnSpecialOfferTimeout;
    }

    private void OnDisable()
    {
        SaleManager.Instance.onOfferStateChange -= OnSpecialOfferTimeout;
    }
    private void OnSpecialOfferTimeout()
    {
        DebugLogger.StepTracking("Stock", "OnSpecialOfferTimeout");
        // Closes only when SaleManager says the offer should no longer be shown. Other state
        // changes are ignored.
        if (!SaleManager.Instance.NeedShow())
        {
            _callback(false);
            Close(false, true);
            if (_callbackTwo != null)
            {
                _callbackTwo();
            }
        }
    }
    private void OnCloseClick(GameObject btn)
    {
        DebugLogger.StepTracking("Stock", string.Format("OnCloseClick {0}", btn));

        _callback(true);
        Close(false, true);
        if (_callbackTwo != null)
        {
            _callbackTwo();
        }
    }
    private void OnBuyClick(GameObject btn)
    {
        // Without a network, no purchase starts and an error dialog is shown; the window stays
        // open.
        if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("internet-alert"));
            return;
        }

        Debug.Log("BANK ITEM ID: " + _specialOffer.identifier);
        IAPManager.Instance.Buy(_specialOffer.identifier);
    }

    private void OnPurchaseFail(string obj)
    {
        DebugLogger.StepTracking("Stock", string.Format("OnPurchaseFail {0}", obj));

        _callback(true);
        Debug.Log("purchase failed. message: " + obj);
        Close(false, true);
        if (_callbackTwo != null)
        {
            _callbackTwo();
        }
    }

    protected void OnPurchaseCancel()
    {
        _callback(true);
        Debug.Log("purchase canceled. ");
        Close(false, true);
        if (_callbackTwo != null)
        {
            _callbackTwo();
        }
    }

    /// <summary>
    /// Routes each processed purchase result to the success, cancel or failure path. Only the
    /// success and failure paths receive the product id.
    /// </summary>
    protected void OnProductPurchaseRequestDone(string productStoreSpecificId, PurchaseResult purchaseResult)
    {
        DebugLogger.StepTracking("Stock", string.Format("OnProductPurchaseRequestDone {0} result {1}", productStoreSpecificId, purchaseResult));

        switch (purchaseResult)
        {
            case PurchaseResult.success:
                Debug.Log("Purchase success");
                OnPurchaseSuccesful(productStoreSpecificId);
                break;
            case PurchaseResult.cancel:
                Debug.Log("Purchase canceled");
                OnPurchaseCancel();
                break;
            case PurchaseResult.failure:
                Debug.Log("Purchase failed");
                OnPurchaseFail(productStoreSpecificId);
                break;
        }
    }

    protected void OnPurchaseSuccesful(string productStoreSpecificId)
    {
        DebugLogger.StepTracking("Stock", string.Format("OnPurchaseSuccesful {0}", productStoreSpecificId));

        // Marks the offer as hidden after acceptance, credits the bows and saves user data, all
        // before closing.
        SaleManager.Instance.ChangeOfferState(SpecialOfferState.hideAfterAccept, false);
        // The amount comes from the bank item for the bought id and goes to currency library item
        // 2.
        int bows = BankLibrary.instance.GetByIdentifier(productStoreSpecificId).amount;
        UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, bows);
        Debug.Log("Add bows: " + bows);
        UserData.instance.Save(true);
        Close(false, true);
        if (_callbackTwo != null)
        {
            _callbackTwo();
        }
        // Revenue is reported only if the store still has the product, after the window has
        // already closed.
        Product product = IAPManager.Instance.storeController.products.WithStoreSpecificID(productStoreSpecificId);
        if (product == null)
        {
            return;
        }
        AppsFlyerHelper.SendRevenue(product.metadata.localizedPrice.ToString(), productStoreSpecificId);
    }

    private void OnDestroy()
    {
        // Pairs with the subscription in Start and ends the "Stock" tracking that Start began.
        IAPManager.Instance.OnPurchaseProcessed -= OnProductPurchaseRequestDone;

        DebugLogger.FinishTracking("Stock");
    }
}

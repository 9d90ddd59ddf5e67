/*
 * Shows the "action" ad placement as a promotion when several gates pass, then stores a cooldown
 * in UserData.showPromotionTime based on how it ended. ShowPromo checks a config flag, the
 * network, the unlocked level, the cooldown and ad readiness, then runs ShowAction on Main's
 * coroutine host. ShowAction subscribes to the IAP purchase event before showing, and both the ad
 * result callback and the purchase handler remove that subscription. The static timerAdded flag
 * lets only the first normal SetTimer per show take effect, while a successful purchase always
 * overrides it.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.Advertisements;
using Garmerel.Native.Crossplatform;
using PFExtensions;
using UnityEngine.Purchasing;


public class UnityAdsPromotion
{
    /// <summary>
    /// Created lazily on first access through Instance.
    /// </summary>
    private static UnityAdsPromotion _instance;
    /// <summary>
    /// Reset to false before each show and set by SetTimer, so later non-priority timers in the
    /// same show are ignored.
    /// </summary>
    private static bool timerAdded;
    private HUDMenu hudMenu;

    public static UnityAdsPromotion Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new UnityAdsPromotion();
            }
            return _instance;
        }
    }

    public void ShowPromo()
    {
        if (!Controls.instance.promoShow)
            return;

        Debug.Log("Promo try show");

        if (!DeviceInfo.IsNetworkAvailable())
        {
            Debug.Log("Promo Network not available ");
            return;
        }

        // Promotions only start once the unlocked level's dotID is 12 or higher.
        if (UserData.instance.CurrentUnlockedLevel.dotID <= 11)
        {
            Debug.Log("Promo current level <= 11");
            return;
        }

        // showPromotionTime is the timestamp from which a promo may show again; the log prints the
        // seconds still remaining.
        if (PFExtension.GetTimestamp() < UserData.instance.showPromotionTime)
        {
            Debug.Log("Promo time to can show = " + (UserData.instance.showPromotionTime - PFExtension.GetTimestamp()) + " sec");
            return;
        }

        Debug.Log("Promo CHECK ready  isSupported = " + Advertisement.isSupported + "  is Initialized = " + Advertisement.isInitialized + " action is ready = " + Advertisement.IsReady("action"));
        if (Advertisement.isSupported && Advertisement.isInitialized && Advertisement.IsReady("action"))
        {
            Debug.Log("Promo Shown");
            // This class is not a MonoBehaviour, so the coroutine has to run on Main.instance.
            Main.instance.StartCoroutine(ShowAction());
        }
    }

    IEnumerator ShowAction()
    {
        yield return new WaitForSeconds(.5f);

        ShowOptions options = new ShowOptions();
        options.resultCallback = HandleShowActionResult;
        // Subscribing before Show means a purchase made from the ad reaches
        // OnProductPurchaseRequestDone.
        IAPManager.Instance.OnPurchaseProcessed += OnProductPurchaseRequestDone;
        // Clears the flag so the first SetTimer of this show applies.
        timerAdded = false;
        Advertisement.Show("action", options);

    }

    private void HandleShowActionResult(ShowResult result)
    {
        IAPManager.Instance.OnPurchaseProcessed -= OnProductPurchaseRequestDone;

        // If a purchase already set the buy cooldown during this show, timerAdded is true and this
        // skip cooldown is ignored.
        SetTimer(Controls.instance.promoSkipCooldown);
        UserData.instance.Save(true);

        if (result == ShowResult.Finished)
        { Debug.Log("Promo Finished"); }
        else if (result == ShowResult.Skipped)
        { Debug.Log("Promo Skipped"); }
        else if (result == ShowResult.Failed)
        { Debug.Log("Promo Failed"); }
    }

    IEnumerator ReturnHUD()
    {
        yield return new WaitForEndOfFrame();
        if (hudMenu && !hudMenu.gameObject.activeInHierarchy)
            hudMenu.gameObject.SetActive(true);
    }

    protected void OnProductPurchaseRequestDone(string storeSpecificId, PurchaseResult purchaseResult)
    {
        Debug.Log("Promo OnProductPurchaseRequestDone");
        IAPManager.Instance.OnPurchaseProcessed -= OnProductPurchaseRequestDone;
        DebugLogger.StepTracking("Bank", String.Format("OnProductPurchaseRequestDone {0} result {1}", storeSpecificId, purchaseResult));

        switch (purchaseResult)
        {
            case PurchaseResult.success:
                Debug.Log("Promo OnProductPurchaseRequestDone success ");
                // High priority overrides a skip cooldown set earlier in the same show, for
                // example when the ad result arrived first.
                SetTimer(Controls.instance.promoBuyCooldown, true);
                OnPurchaseSuccesful(storeSpecificId);
                break;

            case PurchaseResult.cancel:
                Debug.Log("Promo OnProductPurchaseRequestDone cancel ");
                SetTimer(Controls.instance.promoSkipCooldown);
                UserData.instance.Save(true);
                OnPurchaseCancel(storeSpecificId);
                break;

            case PurchaseResult.failure:
                Debug.Log("Promo OnProductPurchaseRequestDone failure ");
                SetTimer(Controls.instance.promoSkipCooldown);
                UserData.instance.Save(true);
                OnPurchaseFail(storeSpecificId);
                break;

            default:
                break;
        }
    }

    private void OnPurchaseFail(string obj)
    {
        Debug.Log("UNITY ADS purchase failed. message: " + obj);
        DebugLogger.StepTracking("Bank", String.Format("OnPurchaseFail {0}", obj));
    }

    protected void OnPurchaseCancel(string cancelMessage)
    {
        Debug.Log("UNITY ADS purchase cancel ");
        DebugLogger.StepTracking("Bank", String.Format("OnPurchaseCancel {0}", cancelMessage));
    }
    protected void OnPurchaseSuccesful(string productStoreSpecificId)
    {
        if (string.IsNullOrEmpty(productStoreSpecificId))
        {
            Debug.Log("UNITY ADS purchase Succesful, but not get productStoreSpecificId ");
            return;
        }

        Debug.Log("UNITY ADS purchase Succesful ");

        DebugLogger.StepTracking("Bank", String.Format("OnPurchaseSuccesful {0}", productStoreSpecificId));

        // The amount comes from the BankLibrary entry for the store id and is added to currency
        // item 2.
        int amount = BankLibrary.instance.GetByIdentifier(productStoreSpecificId).amount;
        UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, amount);

        Product product = IAPManager.Instance.storeController.products.WithStoreSpecificID(productStoreSpecificId);
        // When the store product is missing, the currency is still granted and saved, but payment
        // stats and revenue are not recorded.
        if (product == null)
        {
            UserData.instance.Save(true);
            return;
        }

        // Convert.ToInt32 rounds the decimal price to the nearest integer, so 4.99 adds 5.
        UserData.instance.PaymentsAmount += Convert.ToInt32(product.metadata.localizedPrice);
        UserData.instance.PaymentsCount += 1;
        UserData.instance.Save(true);

        Debug.Log (string.Format ("Purchased: prId = {0}, price = {1}, currency = {2}",productStoreSpecificId, product.metadata.localizedPrice.ToString(), product.metadata.isoCurrencyCode));
        AppsFlyerHelper.SendRevenue(product.metadata.localizedPrice.ToString(), productStoreSpecificId);
    }

    /// <summary>
    /// For example, time 3600 at timestamp T sets showPromotionTime to T + 3600. A second call with
    /// higthPriority false during the same show changes nothing.
    /// </summary>
    private void SetTimer(int time, bool higthPriority = false)
    {
        if (higthPriority || !timerAdded)
        {
            timerAdded = true;
            UserData.instance.showPromotionTime = PFExtension.GetTimestamp() + time;
        }
    }
}

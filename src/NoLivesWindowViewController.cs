/*
 * Sells one store product from a popup and grants its contents when the purchase succeeds. Start
 * looks up the product id from BankLibrary, fills the title and price labels from the store
 * metadata, and subscribes to the button and to IAPManager's purchase event. OnDestroy removes
 * both subscriptions and re-enables the TouchMove and TouchZoom input that Start turned off. A
 * click checks the network and asks IAPManager to buy. The purchase event is then routed by
 * result, and only a success changes user data, saves and closes the window.
 */
using System;
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.Purchasing;

public class NoLivesWindowViewController : MonoBehaviour
{
    [SerializeField]
    private GameObject button;
    [SerializeField]
    private UILabel title;
    [SerializeField]
    private UILabel price;

    [SerializeField]
    private NoLivesWindowController _windowController;

    private WindowBankItem _windowBankItem;
    private string STORE_IDENTIFIER;

    // Use this for initialization
    void Start()
    {
        TouchMove.touchAvailable = false;
        TouchZoom.touchAvailable = false;

        // Without a network the window hides itself before any subscription is made, so touch
        // input stays off until the object is destroyed.
        if (!DeviceInfo.IsNetworkAvailable()) {
            this.gameObject.SetActive (false);
            return;
        }
        STORE_IDENTIFIER = BankLibrary.instance.GetInfiniteIdentifier();

        UIEventListener.Get (button).onClick += OnButtonClick;
        IAPManager.Instance.OnPurchaseProcessed += OnProductPurchaseRequestDone;

        var product = IAPManager.Instance.storeController.products.WithStoreSpecificID(STORE_IDENTIFIER);

        title.text = LocaleManager.instance.GetItem (BuffLibrary.instance.GetItem (BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR).title);
        // The price is the localized amount followed by the ISO code; for example, 0.99 and USD
        // give "0.99 USD".
        price.text = product.metadata.localizedPrice.ToString() + " " + product.metadata.isoCurrencyCode;

        _windowBankItem = default(WindowBankItem);
        _windowBankItem.identifier = STORE_IDENTIFIER;
        _windowBankItem.price = product.metadata.localizedPrice.ToString() + " " + product.metadata.isoCurrencyCode;
        _windowBankItem.amount = BankLibrary.instance.GetByIdentifier(STORE_IDENTIFIER).amount;
    }

    void OnDestroy()
    {
        TouchMove.touchAvailable = true;
        TouchZoom.touchAvailable = true;
        UIEventListener.Get (button).onClick -= OnButtonClick;
        IAPManager.Instance.OnPurchaseProcessed -= OnProductPurchaseRequestDone;
    }

    void OnButtonClick(GameObject btn) {


        Debug.Log ("BANK ITEM ID: " + _windowBankItem.identifier);
        if (!DeviceInfo.IsNetworkAvailable()) {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("internet-alert"));
            return;
        }
        IAPManager.Instance.Buy(_windowBankItem.identifier);
        
    }

    /// <summary>
    /// Called for every purchase IAPManager reports while this window exists, and the id passed on
    /// is the reported one rather than STORE_IDENTIFIER.
    /// </summary>
    private void OnProductPurchaseRequestDone (string storeSpecificId, PurchaseResult purchaseResult)
    {
        switch (purchaseResult) {
        case PurchaseResult.success:
            OnPurchaseSuccesful (storeSpecificId);
            break;
        case PurchaseResult.cancel:
            OnPurchaseCancel (storeSpecificId);
            break;
        case PurchaseResult.failure:
            OnPurchaseFail (storeSpecificId);
            break;
        }
    }


    private void OnPurchaseFail (string obj)
    {
        Debug.Log ("purchase failed. message: " + obj);
    }

    private void OnPurchaseCancel (string cancelMessage)
    {
        Debug.Log ("purchase cancel ");
    }

    private void OnPurchaseSuccesful (string productStoreSpecificId)
    {
        var drops = BankLibrary.instance.GetByIdentifier(productStoreSpecificId).drops;
        UserData.instance.ApplyDrops(drops);
        if (GlobalSceneManager.instance.IsMapScene()) {
            MapUI.instance.UpdateLifeTime();
        }
        var product = IAPManager.Instance.storeController.products.WithStoreSpecificID(productStoreSpecificId);

        // If the store no longer lists the product, the drops are still applied and saved, but the
        // payment stats, the revenue report and the window close are all skipped.
        if (product == null) {
            UserData.instance.Save(true);
            return;
        }

        // Convert.ToInt32 rounds the decimal price to the nearest whole number, with ties going to
        // even: 0.99 adds 1 and 2.5 adds 2.
        UserData.instance.PaymentsAmount += Convert.ToInt32(product.metadata.localizedPrice);
        UserData.instance.PaymentsCount ++;

        UserData.instance.Save(true);
        Debug.Log (string.Format ("Purchased: prId = {0}, price = {1}, currency = {2}", productStoreSpecificId, product.metadata.localizedPrice.ToString(), product.metadata.isoCurrencyCode));

        AppsFlyerHelper.SendRevenue(product.metadata.localizedPrice.ToString(), productStoreSpecificId);

        _windowController.Close(false, true);        
    }


}

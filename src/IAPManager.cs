/*
 * Wraps Unity IAP as a lazily created single listener that registers every BankLibrary item as a
 * consumable and reports outcomes through OnPurchaseProcessed as a store id plus a PurchaseResult.
 * Initialization starts in the constructor and completes asynchronously in OnInitialized, which
 * stores the controller and extension provider that IsInitialized checks. Buy remembers the
 * requested id, shows the loading window and subscribes VerifyPurchases for one run, then starts
 * the store purchase. The store answers through ProcessPurchase or OnPurchaseFailed; both hide the
 * loading window and clear _usualBuy. Restored purchases and those not started by Buy arrive in
 * ProcessPurchase with _usualBuy false and with no validator subscribed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.Purchasing.Extension;

public class IAPManager : IStoreListener
{
    /// <summary>
    /// Raised with the store-specific id, or with null when no id is known, plus success, failure
    /// or cancel.
    /// </summary>
    public event Action<string, PurchaseResult> OnPurchaseProcessed;
    /// <summary>
    /// Raised inside ProcessPurchase before the result is reported; Buy adds VerifyPurchases here
    /// for a single purchase.
    /// </summary>
    public event Action<PurchaseEventArgs> OnPurchaseProcessCompleted;

    public IStoreController storeController;
    public IExtensionProvider storeExtensionProvider;

    private static IAPManager _instance;
    /// <summary>
    /// Blocks repeated Initialize calls until OnInitializeFailed clears the flag.
    /// </summary>
    private bool _initializationActivated;
    private string _storeSpecificId;
    /// <summary>
    /// Lets ProcessPurchase fall back to _storeSpecificId for a purchase that Buy started; it is
    /// cleared once the purchase is processed or fails.
    /// </summary>
    private bool _usualBuy = false;

    public static IAPManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new IAPManager();
            }
            return _instance;
        }
    }

    private IAPManager()
    {
        InitializePurchasing();
    }

    public void InitializePurchasing()
    {
        Debug.LogWarning("Начинаю инициализацю покупок");

        // A second call while the first is still pending returns here, even though IsInitialized
        // is still false.
        if (_initializationActivated)
        {
            Debug.LogWarning("IAPManager: initialization has already activated");
            return;
        }

        _initializationActivated = true;

        if (IsInitialized())
        {
            Debug.LogWarning("IAPManager: Purchasig has already initialized");
            return;
        }

        UnityPurchasing.Initialize(this, Builder());
        Debug.LogWarning("Заканчиваю инициализацию покупок");

        if (!IsInitialized())
        {
            // The store answers later; OnInitializeFailed allows a new attempt.
            Debug.LogWarning("Неудача при инициализации");
        }
        else
        {
            Debug.LogWarning("Инициилизировано!");
        }
    }

    private ConfigurationBuilder Builder()
    {
        ConfigurationBuilder builder =
            ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProducts(ProductsFromLibrary());
        return builder;
    }

    private List<ProductDefinition> ProductsFromLibrary()
    {
        List<ProductDefinition> products = new List<ProductDefinition>();

        foreach (BankLibItem item in BankLibrary.instance.items)
        {
            // Each library identifier serves as the product id, and every product is consumable,
            // so it can be bought again.
            products.Add(new ProductDefinition(item.identifier, ProductType.Consumable));
        }


        return products;
    }

    public bool IsInitialized()
    {
        // OnInitialized sets both fields together, so if either is null the store is not ready.
        return storeController != null && storeExtensionProvider != null;
    }

    public void Buy(string storeSpecificId)
    {
        _usualBuy = true;

        if (!IsInitialized())
        {
            Debug.Log("IAPManager: BuyProductID FAIL. Not initialized.");
            return;
        }
        // The product is looked up by its store-specific id; a product that is missing or
        // unavailable is only logged.
        Product product = storeController.products.WithStoreSpecificID(storeSpecificId);
        if (product != null && product.availableToPurchase)
        {
            // Kept for ProcessPurchase in case the delivered product carries an empty id.
            _storeSpecificId = storeSpecificId;

            WindowsManager.instance.ShowLoading();

            // VerifyPurchases removes itself when it runs, and OnPurchaseFailed also removes it,
            // so it covers only this purchase.
            OnPurchaseProcessCompleted += VerifyPurchases;

            Debug.Log(string.Format("IAPManager: Purchasing product asychronously: '{0}'", product.definition.storeSpecificId));
            storeController.InitiatePurchase(product);
        }
        else
        {
            Debug.Log("IAPManager: BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("IAPManager: RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restoring works only on Apple platforms; restored transactions reach ProcessPurchase
        // just like new ones.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("IAPManager: RestorePurchases started ...");

            var apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((result) =>
            {
                Debug.Log("IAPManager: RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("IAPManager: RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }


    #region IStoreListener
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("IAPManager: initialized");

        // Advertisement setup starts here, so it begins only after the store has initialized.
        AdvertisementManager.Instance.InitAdvertisement();

        storeController = controller;
        storeExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("IAPManager: OnInitializeFailed InitializationFailureReason:" + error);
        _initializationActivated = false;
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log("IAPManager: ProcessPurchase: PASS");
        try
        {
            Debug.Log(string.Format("IAPManager: ProcessPurchase: PASS. Product storeSpecificId: '{0}'", args.purchasedProduct.definition.storeSpecificId));
            Debug.Log(string.Format("IAPManager: ProcessPurchase: PASS. Product transactionID: '{0}'", args.purchasedProduct.transactionID));
            Debug.Log(string.Format("IAPManager: ProcessPurchase: PASS. Product receipt: '{0}'", args.purchasedProduct.receipt));

            // The receipt is checked first; a receipt that fails throws into the catch, which
            // reports a failure, so nothing is credited for it.
            if (OnPurchaseProcessCompleted != null)
            {
                OnPurchaseProcessCompleted.Invoke(args);
            }

            if (OnPurchaseProcessed != null)
            {
                // The product's own id wins; _storeSpecificId is used only when that id is empty
                // and Buy started the purchase.
                if (args.purchasedProduct.definition.storeSpecificId.Length > 0)
                {
                    OnPurchaseProcessed.Invoke(args.purchasedProduct.definition.storeSpecificId, PurchaseResult.success);
                }
                else if (_usualBuy)
                {
                    OnPurchaseProcessed.Invoke(_storeSpecificId, PurchaseResult.success);
                }
                else
                {
                    Debug.LogError("Cannot verify purchases for promotion, not have _storeSpecificId");
                    // With no id at all, success is still reported with a null id, so listeners
                    // must accept null.
                    OnPurchaseProcessed.Invoke(null, PurchaseResult.success);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Cannot verify purchases " + ex.Message);
            if (OnPurchaseProcessed != null)
            {
                // Failures report the id that Buy remembered, not the product's own id.
                if (_usualBuy)
                {
                    OnPurchaseProcessed.Invoke(_storeSpecificId, PurchaseResult.failure);
                }
                else
                {
                    Debug.LogError("Cannot verify purchases for promotion, not have _storeSpecificId");
                    OnPurchaseProcessed.Invoke(null, PurchaseResult.failure);
                }
            }
        }
        
        // Every path ends here, hiding the loading window and clearing _usualBuy, and returning
        // Complete tells the store that the transaction is finished.
        WindowsManager.instance.HideLoading();
        _usualBuy = false;
        
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("IAPManager: OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        // Removing the validator here stops it from running on a later, unrelated purchase.
        OnPurchaseProcessCompleted -= VerifyPurchases;

        WindowsManager.instance.HideLoading();
        // The error popup is shown for every failure reason, including a user cancel.
        WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("purchase-failed-alert"));
        if (OnPurchaseProcessed != null)
        {
            // A user cancel maps to cancel; every other reason maps to failure.
            var result = failureReason == PurchaseFailureReason.UserCancelled ? PurchaseResult.cancel : PurchaseResult.failure;
            OnPurchaseProcessed.Invoke(product.definition.storeSpecificId, result);
        }

        _usualBuy = false;
    }

    private void VerifyPurchases(PurchaseEventArgs args)
    {
        OnPurchaseProcessCompleted -= VerifyPurchases;

        // The validator checks the receipt locally against the bundled Google and Apple data and
        // this app's identifier.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
        var result = validator.Validate(args.purchasedProduct.receipt);
        // Only Google Play receipts are passed on to pfevents.VerifyPurchase; other receipt types
        // get no further handling.
        foreach (IPurchaseReceipt purchase in result)
        {
            GooglePlayReceipt googleReceipt = purchase as GooglePlayReceipt;

            if (null != googleReceipt)
            {
                Debug.Log("IAPManager: Verify receipt for " + googleReceipt.productID);
                Main.instance.pfevents.VerifyPurchase(googleReceipt);
            }
        }
    }
    
    #endregion
}

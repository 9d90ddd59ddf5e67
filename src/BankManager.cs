/*
 * Wraps Google Play in-app billing through GoogleIAB and GoogleIABManager behind a lazily created
 * singleton. Init subscribes to the manager's events and starts billing. GetProducts queries the
 * inventory once, queues callers while that query runs, and answers later callers from the cached
 * list. Purchase and Consume each store a single callback and product id; the matching success or
 * failure event invokes that callback once and then clears it. A successful purchase is consumed
 * straight away and reported to Main.instance.pfevents before the purchase callback fires.
 */
using System.Collections.Generic;
using System.Linq;

public class BankManager
{
	/// <summary>
	/// Created on the first read of instance; the private constructor keeps other code from making
	/// a second one.
	/// </summary>
	static BankManager _instance;

	BankManager() {

	}

	public static BankManager instance
	{
		get
		{
			if (_instance == null) 
			{
				_instance = new BankManager();

			}
			return _instance; 
		}
	}


	/// <summary>
	/// Becomes true only in BillingSupportedEvent, not in Init itself, so until then GetProducts
	/// calls Init on every call.
	/// </summary>
	protected bool isInited;

	/// <summary>
	/// Full SKU list from the last successful inventory query; callers only ever get filtered
	/// copies of it.
	/// </summary>
	List<GoogleSkuInfo> products;

	/// <summary>
	/// Maps each waiting callback to the product ids it asked for; it is emptied after the query
	/// succeeds or fails.
	/// </summary>
	Dictionary<System.Action<productRetrieveResults, List<GoogleSkuInfo>>, string[]> productRequestQueue;

	protected productRetrieveStates productRequestState = productRetrieveStates.not_called;

	public enum productPurchaseResults
	{
		success,
		canceled,
		failed
	}

	public enum productRetrieveResults
	{
		success,
		connection_problems,
		cant_purchase
	}

	protected enum productRetrieveStates
	{
		success,
		not_called,
		pending,
		cant_connect,
		cant_purchase,
		failed
	}

	public void Init()
	{
		if (!isInited)
		{
			productRequestQueue = new Dictionary<System.Action<productRetrieveResults, List<GoogleSkuInfo>>, string[]> ();
			GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += PurchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchaseFailedEvent;
			GoogleIAB.init ("YOUR_GOOGLE_PLAY_LICENSE_KEY");
		}
	}

	public bool isCanMakePayments
	{

		get
		{
			// always true for google play android
			return true;
		}
	}

		
	void BillingSupportedEvent()
	{
		UnityEngine.Debug.Log("_billingSupportedEvent");
		isInited = true;
	}

	void BillingNotSupportedEvent(string msg)
	{
		UnityEngine.Debug.Log("_billingNotSupportedEvent");
	}

	void QueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos)
	{
		UnityEngine.Debug.Log("_queryInventorySucceededEvent");
		products = skuInfos;
		productRequestState = productRetrieveStates.success;

		// call the requesters back
		foreach (System.Action<productRetrieveResults, List<GoogleSkuInfo>> clback in productRequestQueue.Keys)
		{
			// Each caller receives only the SKUs it requested: asking for "a" and "b" when the
			// query returned a, b and c yields a list with a and b.
			clback(productRetrieveResults.success, products.Where(a => productRequestQueue[clback].Contains(a.productId)).ToList());
		}
		productRequestQueue.Clear();
	}

	void QueryInventoryFailedEvent(string msg)
	{
		UnityEngine.Debug.Log("_queryInventoryFailedEvent");

		// if the products request fails we will update this so we know for next time...
		productRequestState = productRetrieveStates.failed;

		// but we also have to let people who requested it know
		foreach (System.Action<productRetrieveResults, List<GoogleSkuInfo>> clback in productRequestQueue.Keys)
		{
			// Failure is reported as cant_purchase with an empty list, and the failed state lets
			// the next GetProducts start a new query.
			clback(productRetrieveResults.cant_purchase, new List<GoogleSkuInfo> ());
		}
		productRequestQueue.Clear();
	}
		
	void PurchaseCompleteAwaitingVerificationEvent(string msg1, string msg2)
	{
		UnityEngine.Debug.Log("_purchaseCompleteAwaitingVerificationEvent");
	}

	void PurchaseSucceededEvent(GooglePurchase purchase)
	{
		UnityEngine.Debug.Log("_purchaseSucceededEvent");
		// Consumes right after the purchase with no consume callback, which also replaces any
		// consume callback still waiting.
		Consume(purchase.productId, purchase.purchaseToken, null);
		Main.instance.pfevents.PurchaseAndroid(purchase.purchaseToken, purchase.packageName, purchase.productId);
		// Reports the id saved by Purchase, not the productId carried by the event.
		OnPurchaseServerCallback(purchaseCallbackProductIdentifier);
	}

	void OnPurchaseServerCallback(string productIdentifier)
	{
		UnityEngine.Debug.Log("_purchaseSucceededEvent");
		if (purchaseCallback != null)
		{
			purchaseCallback(productPurchaseResults.success, productIdentifier);
		}
		// Cleared after use, so a later event cannot fire the same callback a second time.
		purchaseCallback = null;
	}

	void PurchaseFailedEvent(string msg, int response)
	{
		UnityEngine.Debug.Log("_purchaseFailedEvent:" + msg + " / response: " + response);
		if (purchaseCallback != null)
		{
			// Only this exact message text counts as a cancel; every other failure is reported as
			// failed.
			if (msg == "User canceled. (response: -1005:User cancelled)")
			{
				purchaseCallback(productPurchaseResults.canceled, purchaseCallbackProductIdentifier);

			}
			else
			{
				purchaseCallback(productPurchaseResults.failed, purchaseCallbackProductIdentifier);
			}
		}
		purchaseCallback = null;
	}

	void ConsumePurchaseSucceededEvent(GooglePurchase purchase)
	{
		UnityEngine.Debug.Log("_consumePurchaseSucceededEvent");

		if (consumeCallback != null)
		{
			consumeCallback(productPurchaseResults.success, consumeCallbackProductIdentifier);
		}
		consumeCallback = null;
	}

	void ConsumePurchaseFailedEvent(string msg)
	{
		UnityEngine.Debug.Log("_consumePurchaseFailedEvent");

		if (consumeCallback != null)
		{
			consumeCallback(productPurchaseResults.failed, consumeCallbackProductIdentifier);
		}
		consumeCallback = null;
	}
		
	public void GetProducts(System.Action<productRetrieveResults, List<GoogleSkuInfo>> clback, string[] productIdentifiers)
	{
		if(!isInited)
		{
			UnityEngine.Debug.Log("bank manager init");
			Init ();
		}

		// Once a query has succeeded, no new query is made; the cached list is filtered for this
		// caller.
		if (productRequestState == productRetrieveStates.success)
		{
			UnityEngine.Debug.Log("product requst already done. calling callback with success result");
			if (clback != null)
			{
				clback(productRetrieveResults.success, products.Where(a => productIdentifiers.Contains(a.productId)).ToList());
			}
		}
		else if( productRequestState == productRetrieveStates.not_called || productRequestState == productRetrieveStates.failed)
		{

			// A new query starts only from not_called or failed, and it needs both the ids and a
			// callback; if either is null, nothing is queried and the state stays unchanged.
			if (productIdentifiers == null)
			{
				return;
			}
			else if (clback == null)
			{
				return;
			}

			UnityEngine.Debug.Log("starting bank products request");
			GoogleIAB.queryInventory(productIdentifiers);
			// The pending state keeps further calls from starting a second inventory query.
			productRequestState = productRetrieveStates.pending;

			productRequestQueue.Add(clback, productIdentifiers);

		}
	}
		
	public void Purchase(System.Action<productPurchaseResults, string> clback, string sku)
	{
		UnityEngine.Debug.Log("Purchase!!!");
		// Starting a purchase clears the restore state, and only one purchase callback is kept, so
		// a second Purchase before the result replaces the first.
		restoreTransactionCallback = null;
		isRestoringTransactions = false;
        isActivePurchase = true;
		purchaseCallback = clback;
		purchaseCallbackProductIdentifier = sku;
		GoogleIAB.purchaseProduct(sku);
	}

	public void Consume(string sku, string purchaseToken, System.Action<productPurchaseResults, string> clback)
	{
		consumeCallback = clback;
		consumeCallbackProductIdentifier = sku;
		// The token goes to VKSDK.ConsumePurchaseToVk only when it isn't "failed" and
		// SettingsManager.IsSynchronized() is true; the Google consume runs either way.
		if (purchaseToken != "failed" && SettingsManager.IsSynchronized())
		{
			VKSDK.ConsumePurchaseToVk(3, purchaseToken);
		}
		GoogleIAB.consumeProduct(sku);
	}

    protected System.Action<productPurchaseResults, string> purchaseCallback;

    protected System.Action<string, productPurchaseResults> restoreTransactionCallback;
    protected System.Action<productPurchaseResults, string> consumeCallback;
    protected string purchaseCallbackProductIdentifier;
    protected string consumeCallbackProductIdentifier;
    protected bool isRestoringTransactions;
    protected bool isActivePurchase;
}

using System.Collections.Generic;
using AppsFlyerSDK;
using Garmerel.Native.Crossplatform;
using UnityEngine;

/// <summary>
/// Reports install, purchase and level events to the AppsFlyer attribution SDK. The SDK starts
/// once the device unique id is known, because that id is the customer id of every event.
/// </summary>
public static class AppsFlyerHelper
{
    private const string DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";

    private static bool _initialized;

    public static void TryInitialize()
    {
        if (_initialized || string.IsNullOrEmpty(SharedPrefs.UniqueId))
            return;

        _initialized = true;
        AppsFlyer.setCustomerUserId(SharedPrefs.UniqueId);
        AppsFlyer.initSDK(DEV_KEY, Application.identifier);
        AppsFlyer.startSDK();
    }

    public static void SetCurrency(string currencyCode)
    {
        AppsFlyer.setCurrencyCode(currencyCode);
    }

    public static void SendRevenue(string price, string productId)
    {
        AppsFlyer.sendEvent("af_purchase", new Dictionary<string, string>
        {
            { "af_revenue", price },
            { "af_content_id", productId }
        });
    }

    public static void SendLevelCompleted(string level)
    {
        AppsFlyer.sendEvent("af_level_achieved", new Dictionary<string, string> { { "af_level", level } });
    }

    public static void SendUniqueIdGenerated()
    {
        AppsFlyer.sendEvent("unique_id_generated", new Dictionary<string, string> { { "unique_id", SharedPrefs.UniqueId } });
    }
}

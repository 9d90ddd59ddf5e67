using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Ad mediation. Appodeal starts once the store is ready; each sync may name the provider that
/// shows the videos ("advertising": {"provider": "appodeal" or "freetopay", "drops": [{"weight",
/// "drops"}]}) and the weighted rewards paid for watching. Show and readiness results from the
/// providers reach the windows through the two events.
/// </summary>
public class AdvertisementManager
{
    private const string FREE_TO_PAY = "freetopay";

    private static AdvertisementManager _instance;

    public static AdvertisementManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new AdvertisementManager();
            return _instance;
        }
    }

    public event Action<AdResult> OnAdShownEventReceived;
    public event Action<bool> OnReadyAdEventReceived;

    private AppodealController _appodeal;
    private FreeToPayController _freeToPay;
    private IAdv _provider;
    private string _providerName = string.Empty;
    private AdvDropListItem[] _drops = new AdvDropListItem[0];
    private bool _isReady;

    public void InitAdvertisement()
    {
        if (_appodeal != null)
            return;
        AppodealController.Init(_drops);
        _appodeal = UnityEngine.Object.FindObjectOfType<AppodealController>();
        SelectProvider();
    }

    public void UpdateAds(string syncResult)
    {
        JObject advertising = null;
        try
        {
            JToken data = JToken.Parse(syncResult)["response"]["data"];
            advertising = data.Type == JTokenType.Object ? data["advertising"] as JObject : null;
        }
        catch (Exception e)
        {
            Debug.Log("AdvertisementManager: no advertising in the sync result: " + e.Message);
        }
        if (advertising == null)
            return;

        _providerName = (string)advertising["provider"] ?? string.Empty;
        if (advertising["drops"] != null)
        {
            List<AdvDropListItem> drops = new List<AdvDropListItem>();
            foreach (JToken item in advertising["drops"])
                drops.Add(new AdvDropListItem { weight = (int)item["weight"], drops = new Drops(item["drops"]) });
            _drops = drops.ToArray();
        }
        if (_appodeal != null)
            SelectProvider();
    }

    /// <summary>
    /// Appodeal always gets the reward list, since GiveReward pays from it; FreeToPay starts only
    /// when the server names it.
    /// </summary>
    private void SelectProvider()
    {
        ((IAdv)_appodeal).Init(_drops);
        _provider = _appodeal;
        if (_providerName != FREE_TO_PAY)
            return;
        if (_freeToPay == null)
        {
            FreeToPay.Instance.Initialize();
            _freeToPay = UnityEngine.Object.FindObjectOfType<FreeToPayController>();
        }
        _provider = _freeToPay;
        _provider.Init(_drops);
    }

    /// <summary>
    /// The provider's answer now; a provider that answers later reports through
    /// OnReadyAdEventReceived.
    /// </summary>
    public bool CheckReadyFlag()
    {
        return _provider != null && _provider.CheckReadyFlag();
    }

    /// <summary>
    /// The readiness last reported, after asking the provider again (one that answers at once has
    /// updated it by the time this returns).
    /// </summary>
    public bool CheckReady()
    {
        if (_provider != null)
            _provider.CheckReadyFlag();
        return _isReady;
    }

    public void Show()
    {
        ShowAdvertisement();
    }

    public void ShowAdvertisement()
    {
        if (_provider == null)
        {
            OnAdShownEventInvoke(AdResult.Failed);
            return;
        }
        _provider.ShowAd();
    }

    /// <summary>
    /// Interstitials go only to players who have not paid and have reached Controls.LevelStartADS.
    /// </summary>
    public void ShowInterstitial()
    {
        if (_provider == null || UserData.instance.paid || UserData.instance.CurrentUnlockedLevel.dotID < Controls.instance.LevelStartADS)
            return;
        _provider.ShowInterstitial();
    }

    public void GiveReward()
    {
        AppodealController.GiveReward(true);
    }

    public void OnAdShownEventInvoke(AdResult result)
    {
        if (OnAdShownEventReceived != null)
            OnAdShownEventReceived(result);
    }

    public void OnShowAdEventInvoke(AdResult result)
    {
        OnAdShownEventInvoke(result);
    }

    public void OnReadyAdEventInvoke(bool isReady)
    {
        _isReady = isReady;
        if (OnReadyAdEventReceived != null)
            OnReadyAdEventReceived(isReady);
    }
}

/*
 * Wraps the Appodeal plugin behind IAdv. Init stores the reward drop list, creates one persistent
 * controller object, registers listeners for the ad names in Controls.instance.appodealAds, and
 * initializes the plugin with their combined type mask. Plugin callbacks go through AdListener
 * into a static queue, and Update runs that queue on Unity's main thread. ShowAd picks a ready ad
 * type, shows it and starts a timeout that reports Failed if no callback arrives. GiveReward rolls
 * a weighted drop and adds its currency to the user.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AppodealAds.Unity.Api;
using PFExtensions;
using UnityEngine;

public class AppodealController : MonoBehaviour, IAdv {

	#region PUBLIC VARIABLES

	/// <summary>
	/// Filled by AdListener and emptied by Update, so queued actions wait until a controller
	/// instance exists and its Update runs.
	/// </summary>
	public static readonly Queue<Action> ExecuteOnMainThread = new Queue<Action>();

	#endregion

	#region PRIVATE VARIABLES

	/// <summary>
	/// Seconds CallbackCooldownChecker waits for any plugin callback before it reports Failed.
	/// </summary>
	private const float CALLBACK_TIMEOUT = 10f;
	
	private const string INTERSTITIAL = "INTERSTITIAL";
	private const string SKIPPABLE_VIDEO = "SKIPPABLE_VIDEO";
	private const string NON_SKIPPABLE_VIDEO = "NON_SKIPPABLE_VIDEO";
	private const string REWARDED_VIDEO = "REWARDED_VIDEO";
	private const string BANNER = "BANNER";

	private const string APP_KEY = "YOUR_APPODEAL_APP_KEY";

	private static InterstitialAdListener _interstitialAdListener;
	private static NonSkippableVideoAdListener _nonSkippableVideoAdListener;
	private static RewardedVideoAdListener _rewardedVideoAdListener;

	private static bool _isInited;
	private static bool _callbackReceived;
	private static bool _adsShowCallback;
	
	private static int _nonSkippableVideoShowCounter;
	/// <summary>
	/// Bit mask of Appodeal ad types built by SetAdsForShow. It stays 0 if no listed name matches,
	/// and INTERSTITIAL alone gives Appodeal.INTERSTITIAL.
	/// </summary>
	private static int _adsForInitialization = 0;

	/// <summary>
	/// Replaced on every Init call, even after the first, so later calls change the reward pool
	/// without reinitializing the plugin.
	/// </summary>
	private static AdvDropListItem[] _currentDropList;

	#endregion
	
	
	#region INITIALIZATION
	
	public static void Init (AdvDropListItem[] drops) {
		_currentDropList = drops;
		if (_isInited) { return; }

		Debug.Log("appodeal: initialization");
		
		// The flag is set before the controller is created, so a repeat Init cannot create a
		// second controller object.
		_isInited = true;
		CreateController();
		SetAdsForShow();
		PluginInitialization();
	}
	
	private static void CreateController () {
		GameObject controller = new GameObject("AppodealController");
		controller.AddComponent<AppodealController>();
		// Keeps the object, and with it the Update loop that empties the queue, across scene
		// loads.
		DontDestroyOnLoad(controller);
	}
	
	private static void SetAdsForShow () {
		// Needs Controls.instance to be set. Names other than INTERSTITIAL and NON_SKIPPABLE_VIDEO
		// are ignored, so BANNER adds nothing to the mask.
		foreach (string appodealAd in Controls.instance.appodealAds) {
			Debug.Log("appodeal: ad = " + appodealAd);
			switch (appodealAd) {
				case INTERSTITIAL:
					_adsForInitialization |= Appodeal.INTERSTITIAL;
					_interstitialAdListener = new InterstitialAdListener(AdListener);
					Appodeal.setInterstitialCallbacks(_interstitialAdListener);
					break;
				case NON_SKIPPABLE_VIDEO:
					_adsForInitialization |= Appodeal.NON_SKIPPABLE_VIDEO;
					_rewardedVideoAdListener = new RewardedVideoAdListener(AdListener);
					Appodeal.setRewardedVideoCallbacks(_rewardedVideoAdListener);
					break;
			}
		}
	}
	
	private static void PluginInitialization () {
		Appodeal.disableLocationPermissionCheck();
		Appodeal.disableNetwork("inmobi");
		Appodeal.disableNetwork("yandex");

		// Runs after SetAdsForShow, so the mask passed here includes every type registered there.
		Appodeal.initialize(APP_KEY, _adsForInitialization);
	}

	public virtual void Update() {
		// Runs every queued action each frame, including actions added while the queue is being
		// emptied.
		while (ExecuteOnMainThread.Count > 0) {
			ExecuteOnMainThread.Dequeue().Invoke();
		}
	}

	#endregion

	#region ADS

	private static void AdListener(AdResult result) {
		ExecuteOnMainThread.Enqueue(() => {
			// Any result, even Started, marks the show as answered, which stops the timeout from
			// sending Failed.
			_callbackReceived = true;
			Debug.Log("appodeal: _adsShowCallback = " + _adsShowCallback);
			Debug.Log("appodeal: OnAdShownEventInvoke with result = " + result);
			
			if (result == AdResult.Started) {//nexts events for the same showed ad may provide only "clicked" or "finished"
				return;
			}
			
			if (_adsShowCallback) {
				AdvertisementManager.Instance.OnAdShownEventInvoke(result);
			}
		});
	}
	
	public void ShowAd () {
		_adsShowCallback = true;
		int showedAd = CurrentReadyAdTypeForShow;
		// 0 means no ad is ready; Failed is reported at once and no timeout starts.
		if (showedAd == 0) {
			AdvertisementManager.Instance.OnAdShownEventInvoke(AdResult.Failed);
		} else {
			Appodeal.show(showedAd);
			Debug.Log("appodeal: show " + showedAd);

			// Cleared after show. AdListener's queued action sets it again on a later Update.
			_callbackReceived = false;
			if (showedAd == Appodeal.NON_SKIPPABLE_VIDEO) {
				_nonSkippableVideoShowCounter++;
				Debug.Log("_nonSkippableVideoShowCounter = " + _nonSkippableVideoShowCounter);
			}
			StartCoroutine(CallbackCooldownChecker());
		}
	}
	
	/// <summary>
	/// Returns false only when UserData.instance is null; otherwise it returns true, even when the
	/// reward is 0.
	/// </summary>
	public static bool GiveReward (bool showRewardWindow) {
		if(UserData.instance == null) {
			Debug.LogWarning("hyperads: UserData.instance is null!");
			return false;
		}

		int reward = GetRewardMoney();
		UserData.instance.money.AddCount("currency2", reward);
		if(showRewardWindow) {
			WindowsManager.instance.ShowThanksForAdWatchingWindow(reward);
		}
		return true;
	}


	/// <summary>
	/// Returns 0 when the drop list is null or empty, when the weighted pick is null, or when the
	/// picked item has no drops.
	/// </summary>
	private static int GetRewardMoney() {
		int totalReward = 0;
		if (_currentDropList != null && _currentDropList.Length > 0) {
			AdvDropListItem item = _currentDropList.GetRandomElementByWeight();
			Drops reward = null;
			if(item != null) {
				reward = item.drops;
			} else {
				Debug.LogWarning("appodeal: no dropListItem!");
			}
			
			if (reward != null) {
				totalReward += reward.GetCurrency2Count();
			} else {
				Debug.LogWarning("appodeal: no reward!");
			}
		} else {
			Debug.LogWarning("appodeal: reward list is empty!");
		}
		return totalReward;
	}


	// IAdv is served by the static methods, which work before any controller exists.
	void IAdv.Init(AdvDropListItem[] drops) { Init(drops); }
	void IAdv.ShowInterstitial() { ShowInterstitial(); }

	public static void ShowInterstitial() {
		_adsShowCallback = true;
		Debug.LogWarning("### _interstitialAdListener :" + (_interstitialAdListener != null ? "not null" : "null"));
		if(_interstitialAdListener != null) {
			Debug.LogWarning("### _interstitialAdListener.IsReady :" + _interstitialAdListener.IsReady);
		}
		Debug.LogWarning("### Appodeal.isLoaded(Appodeal.INTERSTITIAL: " + Appodeal.isLoaded (Appodeal.INTERSTITIAL));
		// && binds tighter than ||, so a ready listener is only one of three alternatives; the
		// plugin's loaded or precache state is enough on its own.
		if(_interstitialAdListener != null && _interstitialAdListener.IsReady || Appodeal.isLoaded(Appodeal.INTERSTITIAL) || Appodeal.isPrecache(Appodeal.INTERSTITIAL)) {
			Debug.LogWarning("### Show intersitial");
			UserData.instance.lastHyperAdXShow = PFExtension.GetTimestamp();
			// AdvReward unsubscribes itself on the first shown event, so each show grants one
			// reward for whatever result is raised.
			AdvertisementManager.Instance.OnAdShownEventReceived += AdvReward;
			Appodeal.show(Appodeal.INTERSTITIAL);
		}
	}

	public static void AdvReward(AdResult result) {
		Debug.LogWarning("### ADVREWARD!");
		GiveReward (true);
		AdvertisementManager.Instance.OnAdShownEventReceived -= AdvReward;
	}

	private IEnumerator CallbackCooldownChecker() {
		yield return new WaitForSeconds(CALLBACK_TIMEOUT);
		if (!_callbackReceived) {
			Debug.Log("appodeal: no callback from Appodeal plugin! Sending Failed result");
			AdvertisementManager.Instance.OnAdShownEventInvoke(AdResult.Failed);
		}
	}
	
	#endregion

	#region ADS STATE
	
	/// <summary>
	/// Prefers rewarded video while the show counter is below the limit, then interstitial, else 0.
	/// With a limit of 3 and a counter of 3, only interstitial is considered.
	/// </summary>
	private int CurrentReadyAdTypeForShow {
		get {
			if (Controls.instance == null) {
				Debug.Log("appodeal: ready: Controls instance is null!");
				return 0;
			}
			Debug.Log(string.Format("appodeal: _nonSkippableVideoShowCounter = {0}; Controls.instance.appodealNonskippableVideoShowLimit = {1}; _rewardedVideoAdListener.IsReady = {2}",
				_nonSkippableVideoShowCounter, 
				Controls.instance.appodealNonskippableVideoShowLimit,
				_rewardedVideoAdListener == null ? "false" : _rewardedVideoAdListener.IsReady.ToString()));
			if (_nonSkippableVideoShowCounter < Controls.instance.appodealNonskippableVideoShowLimit) {
				if (_rewardedVideoAdListener != null && _rewardedVideoAdListener.IsReady || Appodeal.isLoaded(Appodeal.REWARDED_VIDEO) || Appodeal.isPrecache(Appodeal.REWARDED_VIDEO)) {
					return Appodeal.REWARDED_VIDEO;
				}
			}
			if (_interstitialAdListener != null && _interstitialAdListener.IsReady || Appodeal.isLoaded(Appodeal.INTERSTITIAL) || Appodeal.isPrecache(Appodeal.INTERSTITIAL)) { 
				return Appodeal.INTERSTITIAL;
			}
			return 0;
		}
	}
	
	public bool CheckReadyFlag () {
		bool isReady = CurrentReadyAdTypeForShow > 0;
		Debug.Log("appodeal: is appodeal ad available: " + isReady);
		
		// Reports availability to AdvertisementManager's listeners as well as returning it.
		AdvertisementManager.Instance.OnReadyAdEventInvoke(isReady);
		return isReady;
	}
	#endregion
}

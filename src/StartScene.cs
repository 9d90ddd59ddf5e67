/*
 * Drives the loading screen when the global scene manager reports a load in progress. It first
 * checks the app version, then runs a call chain of library creation, user sync, cloud sync,
 * old-cache cleanup and post-load, raising a target progress value at each step. Update moves the
 * slider toward that target, and when the slider reaches 1 the change handler ends loading and
 * shows the start UI. Without a load in progress it only begins a new session.
 */
using UnityEngine;
using UnityEngine.UI;
using LibUniSWF;
using System;
using Garmerel.Native.Crossplatform;
using Garmerel.Native.Crossplatform.Cloud;

public class StartScene : BaseScene
{
	#region Fields

	[SerializeField]
	private UISlider progress;
	[SerializeField]
	private StartUI ui;
    [SerializeField]
    private UISprite progressBar;
    [SerializeField]
    private UILabel progressCountLabel;

    private CallChain callChain;
    private float progressValue;

    #endregion

    #region Properties

    private bool isLoad { get { return GlobalSceneManager.instance.isLoad; } }

	#endregion

	#region Unity messages

	protected override void Awake()
	{
		base.Awake();

		if (isLoad) {
            DebugLogger.StartTracking("Loading");
			progress.value = 0f;
			progressValue = progress.value;
			// EventDelegate binds by method name, so OnProgressChange must keep this name.
			progress.onChange.Add(new EventDelegate(this, "OnProgressChange"));
		}
	}

	protected override void Start()
	{
		base.Start();
        
        if (isLoad) {
            DebugLogger.StepTracking("Loading", "StartScene.Start 0.9f");
            base.Start();
            
            Main.instance.saveBlock = true;
            // CreateLibrary later sets the target to 0.15. Because Update only ever increments the
            // slider, a lower target just pauses the bar until a later step passes its current
            // value.
            progressValue = 0.9f;
            
            AppVersionChecker.Check(OnAppVersionCheckSuccess);
		} else {
			UserData.instance.BeginNewSession(true);

			Debug.LogWarning("session id: " + UserData.instance.SessionID);
		}
	}

	protected override void Update()
	{
		base.Update();

		if (isLoad && progress.value < progressValue) {
			// At 0.015 per frame, climbing from 0 to 0.15 takes ten frames; the bar never moves
			// backward.
			progress.value += 0.015f;
		}

		// Escape quits only while the version check says an app update is needed.
		if (Input.GetKeyDown(KeyCode.Escape) && AppVersionChecker.IsAppNeedUpdate) {
			Application.Quit();
		}
	}

	#endregion

	#region Game logic

	void OnProgressChange()
	{
		progressCountLabel.text = Math.Round(progress.value * 100) + "%";
		
		// Reached only after OnPostLoadComplete sets the target to 1 and Update climbs there.
		if (progress.value >= 1f) {
            DebugLogger.FinishTracking("Loading");

			GlobalSceneManager.instance.isLoad = false;
			ui.ShowStartUi();
		}
	}

	void OnAppVersionCheckSuccess()
	{
		ui.ActivateLoadUI();

        AppsFlyerHelper.TryInitialize();
		CreateStartChain();

	}

	void CreateStartChain()
	{
		// There is no completion callback; the chain ends when PostLoad's handler reports
		// completion.
		callChain = new CallChain();
		callChain.AddChain(CreateLibrary);
		callChain.AddChain(UserSync);
		callChain.AddChain(CloudSync);
		callChain.AddChain(TryCleanOldCache);
		callChain.AddChain(PostLoad);
		callChain.Start();
	}

	void CreateLibrary()
	{
		Debug.Log("START LOAD: start library create");
		progressValue = 0.15f;

		LibraryManager.instance.CreateLibrary(() => {
			Debug.Log("START LOAD: finish library create");
			callChain.ChainComplete();
		});
	}

	void UserSync()
	{
		Debug.Log("START LOAD: start user sync");
		DebugLogger.StepTracking("Loading", "StartScene.UserSync 0.7f");
		progressValue = 0.7f;

		// Offline, the user data is loaded and saved without a sync, and the chain continues.
		if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable()) {
			UserData.instance.Load(null);
			UserData.instance.Save(true);
			Debug.Log("START LOAD: finish user sync (internet not available)");
			callChain.ChainComplete();
			return;
		}

		// Both the success callback and the error callback advance the chain, so a failed sync
		// does not stall loading.
		PlatformCurrent.Sync((profileChange, platform) => {
			Debug.Log("START LOAD: finish user sync");
			callChain.ChainComplete();
		}, isSyncRequestError => {
			Debug.Log("START LOAD: finish user sync");
			callChain.ChainComplete();
		});
	}

	void CloudSync()
	{
		DebugLogger.StepTracking("Loading", "StartScene.CloudSync 0.8f");
		UserData.instance.isCloudChainInited = true;
		Debug.Log("=== isCloudChainInited set to " + UserData.instance.isCloudChainInited);
		progressValue = 0.8f;

		// Cloud loading happens only on a non-local platform that is synchronized but whose cloud
		// auth is not yet synced. Otherwise the step finishes at once with status None.
		if (!SettingsManager.IsPlatform(PlatformLocal.name) && SettingsManager.IsSynchronized() && !UserData.instance.isCloudAuthSynced) {
			CloudDelegate.OnFinish += OnCloudFinishLoadStartScene;
			FindObjectOfType<CloudDelegate>().LoadFromCloud("indikot_vk" + UserData.instance.socialID);
		} else {
			OnCloudFinishLoadStartScene(CloudDelegate.ECloudStatusCode.None);
		}
	}

	void OnCloudFinishLoadStartScene(CloudDelegate.ECloudStatusCode statusCode)
	{
		// The status code is ignored, so every outcome continues the chain.
		callChain.ChainComplete();
	}

	void TryCleanOldCache()
	{
		Debug.Log("START LOAD: TryCleanOldCache");
		DebugLogger.StepTracking("Loading", "StartScene.TryCleanOldCache 0.85f");
		progressValue = 0.85f;

		// The PlayerPrefs key is set only after a successful clear, so a cache that is in use gets
		// retried on a later launch.
		bool notCleaned = !PlayerPrefs.HasKey("OldCacheCleaned");
		if (notCleaned) {
			if (Caching.ClearCache()) {
				PlayerPrefs.SetString("OldCacheCleaned", "true");
				Debug.Log("Successfully cleaned all caches.");
			} else {
				Debug.Log("Can't clean cache. Cache in use.");
			}
		}

		callChain.ChainComplete();
	}

	void PostLoad()
	{
		Debug.Log("START LOAD: start post load");
		DebugLogger.StepTracking("Loading", "StartScene.PostLoad 0.9f");
		progressValue = 0.9f;

		Main.instance.PostLoad(OnPostLoadComplete);
	}

	void OnPostLoadComplete()
	{
		DebugLogger.StepTracking("Loading", "StartScene.OnPostLoadComplete 1.0f");
		// A target of 1 lets the slider finish, which in turn hands over to the start UI.
		progressValue = 1f;
		Main.instance.saveBlock = false;
		// PostLoad is the last step, so this call ends the chain and clears it.
		callChain.ChainComplete();

		SendInstallEvent();
		IAPManager.Instance.InitializePurchasing();

		UserData.instance.BeginNewSession(false);
		Debug.LogWarning("session id isLoad: " + UserData.instance.SessionID);

		tryShowStorageWarning();
		Debug.Log("START LOAD: finish post load");
	}

	void tryShowStorageWarning()
	{
		if (Garmerel.Native.Crossplatform.SharedPrefs.isStoragePermissionDenied) {
			Action<bool> onClose = onStorageAlertClose;
			Debug.LogWarning("storage permission denied");
			string text = LocaleManager.instance.GetItem("storage-permission-denied-alert-text");
			// Falls back to built-in text when the locale has no entry.
			if (string.IsNullOrEmpty(text)) {
				text = "#storage permission was denied. Please, restart the app";
			}
			WindowsManager.instance.ShowAlert(text, onClose);
		} else {
			Debug.LogWarning("storage permission accepted");
		}
	}

	void onStorageAlertClose(bool confirmed)
	{
		if (confirmed) {
			Application.Quit();
		}
	}

	void SendInstallEvent()
	{
		// The flag is cleared after sending, so later loads skip this event.
		if (Garmerel.Native.Crossplatform.SharedPrefs.isFirstGeneration) {
			AppsFlyerHelper.SendUniqueIdGenerated();
			Garmerel.Native.Crossplatform.SharedPrefs.isFirstGeneration = false;
		}
	}

	#endregion

}

/*
 * Singleton that creates window prefabs, tracks opened windows as a stack and manages the shared
 * curtain and the input mask. Each Show method instantiates a prefab under the MainUI panel
 * through ShowWindow, then hands its arguments to the window's controller. Windows call back in:
 * AddOpenedWindow when they open, RemoveOpenedWindow when they close, and ShowHider and
 * RemoveHider for the curtain count. The last entry in openedWindows is the visible one; opening a
 * window hides the others by alpha and closing one reveals the new last. The Escape handler closes
 * that top window or, with none open, acts on the current scene.
 */
using Garmerel.Native.Crossplatform;
using UnityEngine;

public class WindowsManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first manager to wake; later instances leave it unchanged.
	/// </summary>
	public static WindowsManager instance { get; private set; }

	[SerializeField]
	private GameObject curtainPrefab;

	[SerializeField]
	private GameObject _noLivesPrefabWindow;

	public LoadingWindowController loading;

	private GameObject hider;

	/// <summary>
	/// Outstanding curtain requests: ShowHider adds one, RemoveHider takes one off but not below
	/// zero, and HideAllOpened subtracts one for each destroyed window it drops.
	/// </summary>
	public int hiderCounter;

	/// <summary>
	/// Kept on the singleton so the Escape handler is subscribed once even if several managers run
	/// Start.
	/// </summary>
	private bool isListened;

	/// <summary>
	/// Raised with true when the list grows to exactly one window, and with false whenever
	/// HideAllOpened or RemoveOpenedWindow finds it empty.
	/// </summary>
	public global::System.Action<bool> OnCountWindowsChanged;

	private global::System.Collections.Generic.List<WindowController> openedWindows = new global::System.Collections.Generic.List<WindowController>();

	public global::System.Collections.Generic.List<WindowController> OpenedWindows
	{
		get
		{
			return openedWindows;
		}
	}

	/// <summary>
	/// A second manager does not replace the first and is not kept across scene loads.
	/// </summary>
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			Object.DontDestroyOnLoad(base.gameObject);
		}
	}

	private void Start()
	{
		if (!instance.isListened)
		{
			instance.isListened = true;
			Main.instance.onEscapeClick += CloseCurrentWindow;
		}
	}

	public int GetOpenWindowsCount()
	{
		return openedWindows.Count;
	}

	public bool HasOpenWindows()
	{
		return GetOpenWindowsCount() > 0;
	}

	public bool HasNoOpenWindows()
	{
		return !HasOpenWindows();
	}

	/// <summary>
	/// Hiding the current windows before adding leaves the newcomer as the only visible entry at
	/// the end of the list. Example: with A open, adding B sets A's alpha to 0 and the list becomes
	/// A, B.
	/// </summary>
	public void AddOpenedWindow(WindowController window)
	{
		HideAllOpened();
		openedWindows.Add(window);
		TrySendOpenWindowAction();
		Debug.Log("Hider: add opend window: " + window.name);
	}

	/// <summary>
	/// Destroyed windows are gathered first and removed after the loop, since a List cannot change
	/// while foreach walks it; each one removed also lowers hiderCounter, without the zero clamp
	/// RemoveHider uses.
	/// </summary>
	public void HideAllOpened()
	{
		global::System.Collections.Generic.List<WindowController> list = new global::System.Collections.Generic.List<WindowController>();
		foreach (WindowController openedWindow in openedWindows)
		{
			if (openedWindow != null)
			{
				openedWindow.Hide();
				openedWindow.HideByAnotherWindow = true;
			}
			else
			{
				list.Add(openedWindow);
			}
		}
		foreach (WindowController item in list)
		{
			hiderCounter--;
			openedWindows.Remove(item);
			Debug.Log("Hider: window removed from list, name is " + ((item == null) ? "NULL" : item.name));
		}
		TrySendClosedAllWindowsAction();
	}

	/// <summary>
	/// Escape handler. With no windows open it acts on the scene: on the map with a current zone, a
	/// non-advertising zone asks to quit and an advertising one calls ShowMap; market and presents
	/// scenes go back to the map. Otherwise, outside the start scene, it closes the last opened
	/// window.
	/// </summary>
	private void CloseCurrentWindow()
	{
		if (OpenedWindows.Count == 0 && GlobalSceneManager.instance.IsMapScene() && MapScene.instance.currentZone != null && !MapScene.instance.currentZone.isAdvertasing)
		{
			global::System.Action<bool> callback = delegate(bool isOk)
			{
				if (isOk)
				{
					new NotificationDelegate().QuitGame();
					StartCoroutine(Quit());
				}
			};
			ShowConfirm(LocaleManager.instance.GetItem("window-quit-the-game-title"), LocaleManager.instance.GetItem("exit-game"), callback);
		}
		else if (OpenedWindows.Count == 0 && GlobalSceneManager.instance.IsMapScene() && MapScene.instance.currentZone != null && MapScene.instance.currentZone.isAdvertasing)
		{
			GlobalSceneManager.instance.ShowMap();
		}
		else if (OpenedWindows.Count == 0 && GlobalSceneManager.instance.IsMarketScene())
		{
			GlobalSceneManager.instance.ShowMapAccordingToContext();
		}
		else if (OpenedWindows.Count == 0 && GlobalSceneManager.instance.IsPresentsScene())
		{
			GlobalSceneManager.instance.ShowMapAccordingToContext();
		}
		else if (!GlobalSceneManager.instance.IsStartScene() && OpenedWindows.Count > 0)
		{
			OpenedWindows[OpenedWindows.Count - 1].Close();
			LevelScene.shownQuitConfirm = false;
		}
	}

	/// <summary>
	/// Setting timeScale to 0 halts scaled time, and the end-of-frame wait lets the current frame
	/// finish before Application.Quit.
	/// </summary>
	private global::System.Collections.IEnumerator Quit()
	{
		Time.timeScale = 0f;
		yield return new WaitForEndOfFrame();
		Application.Quit();
	}

	/// <summary>
	/// Runs once per window present at the start, each time closing index 0; Close with its default
	/// needHide removes that window from the list, so the next pass reaches the next one. Forced
	/// closing destroys each window without waiting for its close animation.
	/// </summary>
	public void CloseAllOpened()
	{
		for (int i = openedWindows.Count; i > 0; i--)
		{
			WindowController windowController = openedWindows[0];
			if (windowController != null)
			{
				windowController.Close(true);
			}
		}
	}

	/// <summary>
	/// Removing the top window makes the new last entry visible again through ShowLastOpened;
	/// removing a window not in the list changes nothing but still runs both follow-ups.
	/// </summary>
	public void RemoveOpenedWindow(WindowController window)
	{
		openedWindows.Remove(window);
		TrySendClosedAllWindowsAction();
		Debug.Log("Hider: window removed from list, name is " + ((window == null) ? "NULL" : window.name));
		ShowLastOpened();
	}

	/// <summary>
	/// Only the last entry is shown; if it has been destroyed, nothing is made visible.
	/// </summary>
	public void ShowLastOpened()
	{
		if (openedWindows.Count > 0)
		{
			WindowController windowController = openedWindows[openedWindows.Count - 1];
			Debug.Log("Hider: show last window, name is " + ((windowController == null) ? "NULL" : windowController.name));
			if (windowController != null)
			{
				windowController.Show();
				windowController.HideByAnotherWindow = false;
			}
		}
	}

	/// <summary>
	/// Each call counts a request, but only a call made while no curtain exists creates one, under
	/// the given parent; later calls just raise the counter. The curtain sits at z -15, is scaled
	/// 1000 times in x and y and is put on the Windows layer, after which only that layer receives
	/// input.
	/// </summary>
	public void ShowHider(GameObject parent)
	{
		Debug.Log("Hider: Trying to show hider");
		hiderCounter++;
		Debug.Log("Hider: hiderCounter = " + hiderCounter);
		if (hider != null)
		{
			return;
		}
		hider = PrefabHelper.InstantiatePrefab(curtainPrefab, parent);
		hider.transform.localPosition = new Vector3(0f, 0f, -15f);
		hider.transform.localScale = new Vector3(1000f, 1000f, 1f);
		hider.layer = LayerMask.NameToLayer("Windows");
		Debug.Log("Hider: -hider shown-");
		LockForLayers(new string[1] { "Windows" });
	}

	/// <summary>
	/// The curtain is destroyed only when the counter reaches zero and no opened windows remain;
	/// otherwise the names still listed are logged. Example: two windows each requested it, so the
	/// count is 2; the first close leaves 1 and returns, the second reaches 0 and goes on.
	/// </summary>
	public void RemoveHider()
	{
		Debug.Log("Hider: Trying to remove Hider");
		if (hiderCounter > 0)
		{
			hiderCounter--;
		}
		Debug.Log("Hider: hiderCounter = " + hiderCounter);
		if (hiderCounter > 0)
		{
			return;
		}
		Debug.Log("Hider: openedWindows.Count = " + openedWindows.Count);
		if (openedWindows.Count > 0)
		{
			foreach (WindowController openedWindow in openedWindows)
			{
				Debug.Log("Hider: opened window name is " + ((openedWindow == null) ? "NULL" : openedWindow.name));
			}
			return;
		}
		if (hider != null)
		{
			Object.Destroy(hider);
			hider = null;
			Debug.Log("Hider: -hider destroyed-");
			// Input goes back to the UI layer only with no loading window and no highlighted-area
			// lock; with the lock, that manager reapplies its own restrictions, and with a loading
			// window the Windows-layer mask stays.
			if (loading == null && !HiderWithHighlightedAreaManager.Instance.IsLock)
			{
				LockForLayers(new string[1] { "UI" });
			}
			else if (HiderWithHighlightedAreaManager.Instance.IsLock)
			{
				HiderWithHighlightedAreaManager.Instance.SetInputRestrictions();
			}
		}
	}

	/// <summary>
	/// Limits the UI camera's events to the named layers by replacing its event mask; the camera is
	/// looked up by the object name Camera.
	/// </summary>
	public void LockForLayers(string[] layers)
	{
		Debug.Log("Lock for layers: " + layers.toString("\n"));
		UICamera componentInChildren = GameObject.Find("Camera").GetComponentInChildren<UICamera>();
		componentInChildren.eventReceiverMask = LayerMaskExtensions.Create(layers);
	}

	/// <summary>
	/// Disables map pan and zoom, then instantiates the prefab under the Panel child of the
	/// MainUI-tagged object. Returns null when that child is absent or an exception is thrown; in
	/// the latter case the message and the line of the first stack frame are logged.
	/// </summary>
	private GameObject ShowWindow(string windowPrefabPath)
	{
		TouchZoom.touchAvailable = false;
		TouchMove.touchAvailable = false;
		try
		{
			GameObject mainUI = GameObject.FindGameObjectWithTag("MainUI");
			if (mainUI.transform.Find("Panel"))
			{
				GameObject panel = mainUI.transform.Find("Panel").gameObject;
				return PrefabHelper.InstantiatePrefab(windowPrefabPath, panel);
			}
		}
		catch (global::System.Exception ex)
		{
			global::System.Diagnostics.StackTrace stackTrace = new global::System.Diagnostics.StackTrace(ex, true);
			global::System.Diagnostics.StackFrame frame = stackTrace.GetFrame(0);
			int fileLineNumber = frame.GetFileLineNumber();
			Debug.LogError("Exception catched " + ex.Message + " on line " + fileLineNumber);
		}
		return null;
	}

	/// <summary>
	/// This is the only Show method here that also calls Open on the controller after Load.
	/// </summary>
	public void ShowAuthorize(global::System.Action<bool, string> successCallback = null, global::System.Action<bool> failCallback = null, global::System.Action cancelCallback = null)
	{
		GameObject window = ShowWindow("Windows/WindowAuth");
		WindowAuthController component = window.GetComponent<WindowAuthController>();
		component.Load(successCallback, failCallback, cancelCallback);
		component.Open();
	}

	/// <summary>
	/// Nothing is shown unless the control flag, the user's active flag and network availability
	/// all hold, and the callback is then never passed on.
	/// </summary>
	public void ShowBulbulyator(global::System.Action callback = null)
	{
		if (Controls.instance.bulbEnabled && UserData.instance.bulbulyatorActive && DeviceInfo.IsNetworkAvailable())
		{
			GameObject window = ShowWindow("Windows/WindowBulbulyator");
			BulbulyatorWindowController component = window.GetComponent<BulbulyatorWindowController>();
			component.Load(callback);
		}
	}

	public void ShowSettings()
	{
		ShowWindow("Windows/WindowSettings");
	}

	public void ShowFeedbackAsk(global::System.Action<bool> callback)
	{
		GameObject window = ShowWindow("Windows/WindowFeedbackAsk");
		window.GetComponent<WindowFeedbackAskController>().Load(callback);
	}

	public void ShowFeedbacSend(global::System.Action<bool> callback)
	{
		GameObject window = ShowWindow("Windows/WindowFeedbackSend");
		window.GetComponent<WindowFeedbackSendController>().Load(callback);
	}

	public void ShowNotifications()
	{
		ShowWindow("Windows/WindowNotifications");
	}

	public void ShowGameNotification()
	{
		ShowWindow("Windows/WindowGameNotification");
	}

	/// <summary>
	/// The star label gets a slash and the needed total, e.g. a total of 30 gives /30.
	/// </summary>
	public void ShowSelectLevel(LevelQuestLibItem questLevel)
	{
		GameObject window = ShowWindow("Windows/SelectLevelWindow");
		window.GetComponent<SelectLevelController>().stars_full.text = "/" + questLevel.needs.GetStarTotalCountNeedItem().starCount;
	}

	public void ShowTrophyInfo(int statueID)
	{
		GameObject window = ShowWindow("Windows/WindowTrophyInfo");
		window.GetComponent<TrophyInfoWindowController>().Load(statueID);
	}

	public void ShowStartLevel(LevelLibItem level)
	{
		GameObject window = ShowWindow("Windows/WindowStartLevel");
		window.GetComponent<StartLevelWindowController>().Load(level);
	}

	/// <summary>
	/// The bank opens only with network and an initialized IAPManager; in either failure case the
	/// same internet alert is shown and receives onCloseCallback instead.
	/// </summary>
	public void ShowBank(global::System.Action onCloseCallback)
	{
		if (DeviceInfo.IsNetworkAvailable())
		{
			bool flag = IAPManager.Instance.IsInitialized();
			if (flag)
			{
				GameObject window = ShowWindow("Windows/WindowBank/WindowBank");
				WindowBankController component = window.GetComponent<WindowBankController>();
				component.Load(onCloseCallback);
			}
			else
			{
				ShowInfo(LocaleManager.instance.GetItem("window-alert-title"), LocaleManager.instance.GetItem("internet-alert"), onCloseCallback);
			}
		}
		else
		{
			ShowInfo(LocaleManager.instance.GetItem("window-alert-title"), LocaleManager.instance.GetItem("internet-alert"), onCloseCallback);
		}
	}

	/// <summary>
	/// Same checks as the overload above, passing no close callback to the bank or the alert.
	/// </summary>
	public void ShowBank()
	{
		if (DeviceInfo.IsNetworkAvailable())
		{
			bool flag = IAPManager.Instance.IsInitialized();
			if (flag)
			{
				GameObject window = ShowWindow("Windows/WindowBank/WindowBank");
				WindowBankController component = window.GetComponent<WindowBankController>();
				component.Load(null);
			}
			else
			{
				ShowInfo(LocaleManager.instance.GetItem("window-alert-title"), LocaleManager.instance.GetItem("internet-alert"));
			}
		}
		else
		{
			ShowInfo(LocaleManager.instance.GetItem("window-alert-title"), LocaleManager.instance.GetItem("internet-alert"));
		}
	}

	public void ShowLevelWin(LevelData levelData, LevelLibItem nextLevelId)
	{
		GameObject window = ShowWindow("Windows/WindowLevelWin");
		window.GetComponent<LevelWinWindowController>().Load(levelData, nextLevelId);
	}

	public void ShowLevelFail(LevelData levelData)
	{
		GameObject window = ShowWindow("Windows/WindowLevelFail");
		window.GetComponent<LevelFailWindowController>().Load(levelData);
	}

	public void ShowAdditionalMoves(LevelData levelData, BoostLibItem boostLoosing, global::System.Action onAction = null)
	{
		GameObject window = ShowWindow("Windows/WindowAdditionalMoves");
		window.GetComponent<AdditionalMovesWindowController>().Load(levelData, boostLoosing, onAction);
	}

	public void ShowDailyBonus(global::System.Action<bool> callback = null)
	{
		GameObject window = ShowWindow("Windows/WindowDailyBonus/WindowDailyBonus");
		window.GetComponent<DailyBonusWindowController>().Load(callback);
	}

	/// <summary>
	/// Instantiates the serialized prefab under the first object named Panel rather than through
	/// ShowWindow, so touch pan and zoom are not turned off here.
	/// </summary>
	public void ShowNoLives()
	{
		PrefabHelper.InstantiatePrefab(_noLivesPrefabWindow, GameObject.Find("Panel"));
	}

	public void ShowInfo(string title, string description, global::System.Action callback = null)
	{
		GameObject window = ShowWindow("Windows/WindowInfo");
		window.GetComponent<InfoWindowController>().Load(title, description, callback);
	}

	public void ShowInfo(string title, string description, string buttonTitle, global::System.Action callback = null)
	{
		GameObject window = ShowWindow("Windows/WindowInfo");
		window.GetComponent<InfoWindowController>().Load(title, description, buttonTitle, callback);
	}

	public void ShowInfoVirality(global::System.Action callback = null)
	{
		string item = LocaleManager.instance.GetItem("virality-message-title");
		string item2 = LocaleManager.instance.GetItem("virality-message-text");
		GameObject window = ShowWindow("Windows/WindowInfo");
		window.GetComponent<InfoWindowController>().Load(item, item2, callback);
	}

	public void ShowConfirm(string title, string description, global::System.Action<bool> callback = null)
	{
		GameObject window = ShowWindow("Windows/WindowAlert");
		window.GetComponent<AlertWindowController>().Load(title, description, callback);
	}

	public void ShowBlockVirality(string title, string description)
	{
		GameObject window = ShowWindow("Windows/WindowViralityBlock");
		window.GetComponent<ViralityBlockWindowController>().Load(title, description);
	}

	/// <summary>
	/// This and ShowAlert both open the two-button alert with an empty title.
	/// </summary>
	public void ShowConfirm(string description, global::System.Action<bool> callback = null)
	{
		ShowConfirm(string.Empty, description, callback);
	}

	public void ShowAlert(string description, global::System.Action<bool> callback = null)
	{
		ShowConfirm(string.Empty, description, callback);
	}

	/// <summary>
	/// Sets swapButtonsOnLoad before calling Load; a null window or missing controller ends the
	/// call without error.
	/// </summary>
	public void ShowConfirmWithSwappedButtons(string title, string description, global::System.Action<bool> callback = null)
	{
		GameObject window = ShowWindow("Windows/WindowAlert");
		if (window == null)
		{
			return;
		}
		AlertWindowController component = window.GetComponent<AlertWindowController>();
		if (component == null)
		{
			return;
		}
		component.swapButtonsOnLoad = true;
		component.Load(title, description, callback);
	}

	/// <summary>
	/// Without network nothing is shown; the flag is set on the controller after instantiation.
	/// </summary>
	public void ShowVKBanner(bool dontLoadMapOnSuccess = false)
	{
		if (DeviceInfo.IsNetworkAvailable())
		{
			GameObject window = ShowWindow("Windows/WindowVKBanner");
			if (window == null)
			{
				return;
			}
			VKBannerWindowController component = window.GetComponent<VKBannerWindowController>();
			if (component == null)
			{
				return;
			}
			component.dontLoadMapOnSuccess = dontLoadMapOnSuccess;
		}
	}

	public void ShowAllFriends(bool IsInGameFriendTabOn = false)
	{
		GameObject window = ShowWindow("Windows/TabFriends/TabFriendsWindow");
		window.GetComponent<TabFriendsWindowController>().Load(IsInGameFriendTabOn);
	}

	public void ShowPrestartLevel(LevelData data, global::System.Action callback = null)
	{
		GameObject window = ShowWindow("Windows/WindowPrestartLevel");
		window.GetComponent<PrestartLevelWindowController>().Load(data, callback);
	}

	public void ShowTutorialHelp(int scenarioId, global::System.Action callback)
	{
		GameObject window = ShowWindow("Tutorial/Cat/Tutor_cat");
		window.GetComponent<TutorialHelpWindowController>().Load(scenarioId, callback);
	}

	/// <summary>
	/// Updates the tutorial window already shown, found by the default clone name Unity gives an
	/// instance of the Tutor_cat prefab; if none exists the call does nothing.
	/// </summary>
	public void ChangeTutorialHelp(int scenarioId, global::System.Action callback, int step)
	{
		GameObject tutorCat = GameObject.Find("Tutor_cat(Clone)");
		if (tutorCat != null)
		{
			tutorCat.GetComponent<TutorialHelpWindowController>().ChangeText(scenarioId, callback, step);
		}
	}

	public void ShowBoostBuy(LevelLibItem levelLib, int boostId, global::System.Action closeCallback)
	{
		GameObject window = ShowWindow("Windows/WindowBoostBuy");
		window.GetComponent<BuyBoostWindowController>().Load(levelLib, boostId, closeCallback);
	}

	public void ShowBoostBuy(MarketLibItem marketItem, global::System.Action closeCallback)
	{
		GameObject window = ShowWindow("Windows/WindowBoostBuy");
		window.GetComponent<BuyBoostWindowController>().Load(marketItem, closeCallback);
	}

	public void ShowRateApp(global::System.Action callback = null)
	{
		GameObject window = ShowWindow("Windows/WindowRateApp");
		window.GetComponent<RateAppController>().Load(callback);
	}

	public void ShowSubmit()
	{
		ShowWindow("Windows/WindowSubmit");
	}

	public void ShowOffer(global::System.Action<bool> callback)
	{
		GameObject window = ShowWindow("Windows/WindowSpecialOffer");
		window.GetComponent<WindowSpecialOfferController>().Load(callback);
	}

	public void ShowOffer(global::System.Action<bool> callback, global::System.Action callback2)
	{
		GameObject window = ShowWindow("Windows/WindowSpecialOffer");
		window.GetComponent<WindowSpecialOfferController>().Load(callback, callback2);
	}

	/// <summary>
	/// Does nothing while a loading window is held; otherwise the new one limits input to the
	/// Windows layer.
	/// </summary>
	public void ShowLoading()
	{
		Debug.Log("Hider: trying show Loading");
		if (loading == null)
		{
			loading = ShowWindow("Windows/WindowLoading").GetComponent<LoadingWindowController>();
			LockForLayers(new string[1] { "Windows" });
			Debug.Log("Hider: Loading shown");
		}
	}

	/// <summary>
	/// Pan and zoom come back only on the map scene with at most one curtain request. Input returns
	/// to the UI layer whenever no windows are listed, even if no loading window was present.
	/// </summary>
	public void HideLoading()
	{
		Debug.Log("Hider: trying to remove Loading");
		if (loading != null)
		{
			if ((bool)GameObject.Find("MapScene(Clone)") && instance.hiderCounter <= 1)
			{
				TouchMove.touchAvailable = true;
				TouchZoom.touchAvailable = true;
			}
			if (loading.gameObject != null)
			{
				Object.Destroy(loading.gameObject);
			}
			loading = null;
			Debug.Log("Hider: Loading removed");
		}
		if (openedWindows.Count == 0)
		{
			LockForLayers(new string[1] { "UI" });
		}
	}

	public void ShowInGameFriends(global::System.Action onCloseCallback = null, global::System.Action<string, FriendsWindowController> onClickCallback = null)
	{
		GameObject window = ShowWindow("Windows/WindowFriends");
		window.GetComponent<FriendsWindowController>().Load(onCloseCallback, onClickCallback);
	}

	/// <summary>
	/// The popup opens itself in Load without joining openedWindows, so it is neither hidden
	/// through the stack nor closed by Escape.
	/// </summary>
	public void ShowPopup(string text)
	{
		GameObject window = ShowWindow("Windows/WindowPopup");
		window.GetComponent<WindowPopupController>().Load(text);
	}

	public void ShowAskBoost(int boostId)
	{
		GameObject window = ShowWindow("Windows/WindowBoostAsk");
		window.GetComponent<AskBoostWindowController>().Load(boostId);
	}

	public void ShowAskBoostTutorial(int boostId, global::System.Action callback)
	{
		GameObject window = ShowWindow("Windows/WindowTutorialBoostAsk");
		window.GetComponent<AskBoostTutorialWindowController>().Load(boostId, callback);
	}

	public void ShowReturnFriend()
	{
		ShowWindow("Windows/WindowReturnFriend");
	}

	public void ShowNews(NewsData data, global::System.Action callback = null)
	{
		GameObject window = ShowWindow("Windows/WindowNews");
		window.GetComponent<NewsWindowController>().Load(data, callback);
	}

	public void ShowIntegrationPopup(IntegrationWindowData windowData)
	{
		GameObject window = ShowWindow("Windows/WindowIntegrationOffer");
		IntegrationOfferWindowController component = window.GetComponent<IntegrationOfferWindowController>();
		component.Load(windowData);
	}

	/// <summary>
	/// Passes 0 as the money count; ShowRewardInformerWithMoney uses the same prefab with a given
	/// count.
	/// </summary>
	public void ShowRewardInformer(global::System.Collections.Generic.List<BaseDropItem> dropsItems, global::System.Action callback = null)
	{
		GameObject window = ShowWindow("Windows/WindowRewardInformer");
		RewardInformerController component = window.GetComponent<RewardInformerController>();
		component.Load(dropsItems, callback, 0);
	}

	public void ShowVideoAdsPrize(VideoAdsLibItem videoItem, global::System.Action callback = null)
	{
		GameObject window = ShowWindow("Windows/VideoAdsPrizeWindow");
		VideoAdsRewardWindowController component = window.GetComponent<VideoAdsRewardWindowController>();
		component.Load(videoItem, callback);
	}

	public void ShowRewardInformerWithMoney(global::System.Collections.Generic.List<BaseDropItem> dropsItems, int moneyCount, global::System.Action callback = null)
	{
		GameObject window = ShowWindow("Windows/WindowRewardInformer");
		RewardInformerController component = window.GetComponent<RewardInformerController>();
		component.Load(dropsItems, callback, moneyCount);
	}

	public void ShowCloudProgress(string[] localArgs, string[] cloudArgs)
	{
		GameObject window = ShowWindow("Windows/WindowCloud");
		window.GetComponent<CloudWindowController>().Load(localArgs, cloudArgs);
	}

	public void ShowSupersaleOffer(global::System.Action onClose)
	{
		GameObject window = ShowWindow("Windows/WindowSupersaleOffer");
		SupersaleWindowController component = window.GetComponent<SupersaleWindowController>();
		component.Show(onClose);
	}

	/// <summary>
	/// The pause window is the info window with localized pause texts.
	/// </summary>
	public void ShowPauseWindow(global::System.Action onClose)
	{
		ShowInfo(LocaleManager.instance.GetItem("pause_window_title"), LocaleManager.instance.GetItem("pause_window_description"), onClose);
	}

	/// <summary>
	/// The thanks window appears after a 0.5 second scaled-time delay, so it stays pending while
	/// timeScale is 0.
	/// </summary>
	public void ShowThanksForAdWatchingWindow(int bowCount)
	{
		StartCoroutine(ShowRewardWindow(bowCount));
	}

	private global::System.Collections.IEnumerator ShowRewardWindow(int bowCount)
	{
		yield return new WaitForSeconds(0.5f);
		Debug.Log("ShowThanksForAdWatchingWindow");
		ShowWindow("Windows/WindowThanksForAdWatching").GetComponent<ThanksForAdWatchingWindowController>().Load(bowCount);
	}

	/// <summary>
	/// Fires only on the change from zero to one window, so opening a second does not raise it
	/// again.
	/// </summary>
	private void TrySendOpenWindowAction()
	{
		if (openedWindows.Count == 1 && OnCountWindowsChanged != null)
		{
			OnCountWindowsChanged(true);
		}
	}

	/// <summary>
	/// Fires each time it is reached with an empty list, so it can repeat: AddOpenedWindow on an
	/// empty list fires false from HideAllOpened and then true.
	/// </summary>
	private void TrySendClosedAllWindowsAction()
	{
		if (openedWindows.Count == 0 && OnCountWindowsChanged != null)
		{
			OnCountWindowsChanged(false);
		}
	}
}

/*
 * Drives the window shown after a level is lost, which offers ways to continue: buying the boost
 * that restores what ran out, buying a catbomb, watching an ad, asking a friend or authorising.
 * Load stores the level data, the lost boost and its price entry, then builds the panels, wires
 * the buttons and fills the localised text. The lost boost's id, read through the IsLoseBy
 * properties, decides which panel, title and ad label appear. Each paying or reward handler
 * restores the lost resource through RecoveryMoves, ManualRecoveryMoves or the snitch restore,
 * resumes play through ContinuePlay and closes. Closing without continuing shows the level-fail
 * window.
 */
using UnityEngine;
using System;

public class AdditionalMovesWindowController : WindowController
{
	[SerializeField]
	private AdditionalMovesWindowView view;

	/// <summary>
	/// Holds the ad outcome on non-turn levels until the pause window closes. OnAdsClick resets it
	/// to Finished before each ad, and OnShowAd overwrites it with the reported result.
	/// </summary>
	private AdResult _lastAdResult = AdResult.Finished;
	private LevelData levelData;
	private BoostLibItem boostLoosing;
	/// <summary>
	/// Entry from the level's own price table, not a copy, so price rises made here stay on
	/// levelData when the window is reopened with the same level data.
	/// </summary>
	private AdditionalMovesWindowPriceItem boostLoosingPriceItem;
	/// <summary>
	/// Optional callback, invoked only by RecoveryMoves on a timer-bomb loss, and passed on
	/// whenever the window reopens itself after auth or the bank.
	/// </summary>
	private Action onBuyTimerBombBoost;

	private SocialController socialController;

	/// <summary>
	/// Each loss kind is recognised by the lost boost's id, and turns and time each accept a normal
	/// id and a by-friend id. An id matching none of these properties gets the buy panel and the
	/// no-steps texts.
	/// </summary>
	private bool IsLoseByTurns { get { return boostLoosing.id == BoostLibrary.ID_ADDITIONAL_TURNS_AFTER_LOSE || boostLoosing.id == BoostLibrary.ID_ADDITIONAL_TURNS_AFTER_LOSE_BY_FRIEND; } }
	private bool IsLoseByTime { get { return boostLoosing.id == BoostLibrary.ID_ADDITIONAL_TIME_AFTER_LOSE || boostLoosing.id == BoostLibrary.ID_ADDITIONAL_TIME_AFTER_LOSE_BY_FRIEND; } }
	private bool IsLoseByTimerBomb { get { return boostLoosing.id == BoostLibrary.ID_RELOAD_TIME_ON_BOMB; } }
	private bool IsLoseBySnitch { get { return boostLoosing.id == BoostLibrary.ID_RESTORE_SNITCHES_AFTER_LOSE; } }

	/// <summary>
	/// Captured from the ask button's nested sprite in LoadPanels before any greying, so
	/// SetAskButtonState can restore the normal colour later.
	/// </summary>
	private Color32 usualAskColor;
	/// <summary>
	/// Cleared only by CheckNeedeViralityTimeOut and set back only by Update once the cooldown has
	/// passed.
	/// </summary>
	private bool canShowVirality = true;
	private Color32 offColor = new Color32(128, 128, 128, 128);

	/// <summary>
	/// Polls every frame while the ask option is blocked, and unblocks and recolours it once
	/// GetTimestamp minus ViralityLastSend reaches 86400. For example, with ViralityLastSend at
	/// 1000 the button returns when the timestamp reaches 87400.
	/// </summary>
	private void Update()
	{
		if (!canShowVirality)
		{
			if (PFExtensions.PFExtension.GetTimestamp() - UserData.instance.ViralityLastSend >= 86400)
			{
				canShowVirality = true;
				SetAskButtonState();
			}
		}
	}

	/// <summary>
	/// Blocks the ask option only on the VK_AND build, and only while less than 86400 has passed
	/// since ViralityLastSend. On other builds canShowVirality stays true.
	/// </summary>
	private void CheckNeedeViralityTimeOut()
	{
		if ((Main.instance.pfevents.BuildName() == PFEvents.VK_AND) && PFExtensions.PFExtension.GetTimestamp() - UserData.instance.ViralityLastSend < 86400)
		{
			canShowVirality = false;
		}
	}

	/// <summary>
	/// Must run before the window is used. It sets additionalMovesShowed, which ContinuePlay and
	/// the profile-switch path clear, and it subscribes OnClose to escape, which OnDestroy removes.
	/// socialController is created first because TryLoadPanels can load the ask panel it manages.
	/// </summary>
	public void Load(LevelData levelData, BoostLibItem boostLoosing, Action onBuyTimerBombBoost = null)
	{
		socialController = new SocialController(new WindowSocialPanelView[] { view.AskPanel });
		LevelScene.additionalMovesShowed = true;

		this.boostLoosing = boostLoosing;
		this.boostLoosingPriceItem = levelData.additionalMovesWindowPrices.GetValueByBoost(boostLoosing);
		this.onBuyTimerBombBoost = onBuyTimerBombBoost;
		this.levelData = levelData;

		Main.instance.onEscapeClick += OnClose;

		LevelScene.shownQuitConfirm = false;

		TryLoadPanels();
		SignButtons();
		LoadWindowText();
		SetupDescriptionFont();
	}

	/// <summary>
	/// The buy panel and the timer-bomb panel both route to OnBuyClick. Only one of them is turned
	/// on, and RecoveryMoves branches on the loss kind. The close button reacts to a press, not a
	/// click.
	/// </summary>
	private void SignButtons()
	{
		UIEventListener.Get(view.CloseBtn).onPress += OnCloseClick;
		UIEventListener.Get(view.BuyPanel.ButtonObject).onClick += OnBuyClick;
		UIEventListener.Get(view.GlovePanel.ButtonObject).onClick += OnGloveClick;
		UIEventListener.Get(view.AuthPanel.ButtonObject).onClick += OnAuthClick;
		UIEventListener.Get(view.AskPanel.ButtonObject).onClick += OnAskClick;
		UIEventListener.Get(view.AdsPanel.ButtonObject).onClick += OnAdsClick;
		UIEventListener.Get(view.CatbombPanel.ButtonObject).onClick += OnCatbombClick;
		UIEventListener.Get(view.TimerBombPanel.ButtonObject).onClick += OnBuyClick;
	}

	/// <summary>
	/// The ad option needs network access, a ready ad and no ad already shown for this level.
	/// Outside FB_AMZ builds, having asked for help on this level also removes it. Example: on
	/// another build with helpAsked true and an ad ready, isAdReady becomes false and the catbomb
	/// panel takes the slot.
	/// </summary>
	private void TryLoadPanels()
	{
		bool isAdReady = false;
		if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
		{
			isAdReady = AdvertisementManager.Instance.CheckReadyFlag();
		}

		if(Main.instance.pfevents.BuildName() != PFEvents.FB_AMZ)
		{
			if (isAdReady)
			{
				isAdReady = !levelData.helpAsked;
			}
		}

		LoadPanels(isAdReady && !levelData.adsShowed);
		view.RepositionAndResize();
		Open(true);
	}

	/// <summary>
	/// Fills up to three slots: ads or catbomb first, then the panel for the loss kind, then the
	/// social slot. When settings are synchronized, the social slot falls back to the catbomb panel
	/// whenever asking is not possible, and that panel may already be on from the first slot. When
	/// they are not synchronized, only the auth panel can appear there.
	/// </summary>
	private void LoadPanels(bool needAdsPanel)
	{
		// Controls.doNotShowVideo overrides a ready ad and forces the catbomb panel into this
		// slot.
		if (needAdsPanel && !Controls.instance.doNotShowVideo)
		{
			LoadAdsPanel();
			view.AdsPanel.TurnOn();
			Debug.Log("Ad is ready");
		}
		else
		{
			LoadCatbombPanel();
			view.CatbombPanel.TurnOn();
		}

		if (IsLoseBySnitch)
		{
			LoadGlovePanel();
			view.GlovePanel.TurnOn();
		}
		else if (IsLoseByTimerBomb)
		{
			LoadTimerBombPanel();
			view.TimerBombPanel.TurnOn();
		}
		else
		{
			LoadBuyPanel();
			view.BuyPanel.TurnOn();
		}

		if (SettingsManager.IsSynchronized())
		{
			bool adsShown = false;

			// On FB_AMZ builds, an ad already shown for this level does not stop the player from
			// asking a friend.
			if(Main.instance.pfevents.BuildName() != PFEvents.FB_AMZ)
			{
				if(levelData.adsShowed)
				{
					adsShown = true;
				}
			}

			// Asking is skipped if help was already asked, the device is offline, no friend can be
			// invited, an ad was counted as shown, or the freebie register-date check fails.
			if (levelData.helpAsked || !Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable() || !levelData.HasFriendsForInvite || adsShown || !UserDataManager.CheckFreebieRegisterDate())
			{
				LoadCatbombPanel();
				view.CatbombPanel.TurnOn();
			}
			else
			{
				// A friend must be chosen before AskPanel.Load, which reads
				// LevelScene.levelData.friendForInvite.
				levelData.TryLoadRandomFriendForInvite();

				// canShowVirality has to be settled before SetAskButtonState picks the button
				// colour.
				CheckNeedeViralityTimeOut();

				view.AskPanel.Load();
				// The tinted sprite sits two children deep, each child named GameObject.
				usualAskColor = view.AskPanel.ButtonObject.transform.Find("GameObject").Find("GameObject").gameObject.GetComponent<UISprite>().color;

				SetAskButtonState();
			}
		}
		else if (UserDataManager.CheckFreebieRegisterDate())
		{
			view.AuthPanel.TurnOn();
		}


	}

	/// <summary>
	/// Greys the sprite and the button's hover tint, then copies hover into pressed so a touch
	/// shows the same colour. The button stays clickable, and OnAskClick shows the block message
	/// while the option is blocked.
	/// </summary>
	private void SetAskButtonState()
	{
		if (!canShowVirality)
		{
			view.AskPanel.ButtonObject.transform.Find("GameObject").Find("GameObject").gameObject.GetComponent<UISprite>().color = offColor;

			view.AskPanel.ButtonObject.GetComponent<UIButton>().hover = offColor;
		}
		else
		{
			view.AskPanel.ButtonObject.transform.Find("GameObject").Find("GameObject").gameObject.GetComponent<UISprite>().color = usualAskColor;

			view.AskPanel.ButtonObject.GetComponent<UIButton>().hover = usualAskColor;
		}
		view.AskPanel.ButtonObject.GetComponent<UIButton>().pressed = view.AskPanel.ButtonObject.GetComponent<UIButton>().hover;
	}

	/// <summary>
	/// Picks title and description keys by loss kind. Any id not matched as time, timer bomb or
	/// snitch gets the no-steps texts.
	/// </summary>
	private void LoadWindowText()
	{
		if (IsLoseByTime)
		{
			view.SetTitleLabelText(LocaleManager.instance.GetItem("window-additional-moves-title-no-time"));
			view.SetDescriptionLabelText(LocaleManager.instance.GetItem("window-additional-moves-description-time"));
		}
		else if (IsLoseByTimerBomb)
		{
			view.SetTitleLabelText(LocaleManager.instance.GetItem("window-additional-moves-title-no-bomb"));
			view.SetDescriptionLabelText(LocaleManager.instance.GetItem("window-additional-moves-description-bomb"));
		}
		else if (IsLoseBySnitch)
		{
			view.SetTitleLabelText(LocaleManager.instance.GetItem("window-additional-moves-title-snitch"));
			view.SetDescriptionLabelText(LocaleManager.instance.GetItem("window-additional-moves-description-snitch"));
		}
		else
		{
			view.SetTitleLabelText(LocaleManager.instance.GetItem("window-additional-moves-title-no-steps"));
			view.SetDescriptionLabelText(LocaleManager.instance.GetItem("window-additional-moves-description"));
		}
	}

	/// <summary>
	/// The buy, glove and timer-bomb panels share the same text and the lost boost's current price.
	/// Only the panel that shows them differs.
	/// </summary>
	private void LoadBuyPanel()
	{
		view.BuyPanel.Load(ConcatBoostLosingBuyText(), boostLoosingPriceItem.CurrentPrice.ToString());
	}

	private void LoadCatbombPanel()
	{
		// The catbomb price is looked up again on each call, so it reflects rises from earlier
		// catbomb purchases on this level.
		view.CatbombPanel.Load(LocaleManager.instance.GetItem("window-additional-catbomb"), levelData.additionalMovesWindowPrices.GetValueByBoost(BoostLibrary.instance.GetItem(BoostLibrary.ID_CATBOMB)).CurrentPrice.ToString());
	}

	private void LoadGlovePanel()
	{
		view.GlovePanel.Load(ConcatBoostLosingBuyText(), boostLoosingPriceItem.CurrentPrice.ToString());
	}

	private void LoadTimerBombPanel()
	{
		view.TimerBombPanel.Load(ConcatBoostLosingBuyText(), boostLoosingPriceItem.CurrentPrice.ToString());
	}


	/// <summary>
	/// Sets only the ad panel's label. Its button text is left as the view has it.
	/// </summary>
	private void LoadAdsPanel()
	{
		if (IsLoseByTime)
		{
			view.AdsPanel.PanelLabel.text = LocaleManager.instance.GetItem("window-additional-ads-times");
		}
		else if (IsLoseByTimerBomb)
		{
			view.AdsPanel.PanelLabel.text = LocaleManager.instance.GetItem("window-additional-ads-bombs");
		}
		else if (IsLoseBySnitch)
		{
			view.AdsPanel.PanelLabel.text = LocaleManager.instance.GetItem("window-additional-ads-snitches");
		}
		else
		{
			view.AdsPanel.PanelLabel.text = LocaleManager.instance.GetItem("window-additional-ads-turns");
		}
	}

	/// <summary>
	/// For the language codes ko, zh_s, zh_tr and jp the description line spacing is set to 0.
	/// Other languages keep the spacing set on the view.
	/// </summary>
	private void SetupDescriptionFont()
	{
		string language = Main.GetApplicationSystemLanguage();
		if(language == "ko" ||
		   language == "zh_s" ||
		   language == "zh_tr" ||
		   language == "jp")
		{
			view.SetDescriptionLabelSpacing(0);
		}
	}

	/// <summary>
	/// Joins the localised buy prefix and the localised title of the lost boost's market item, with
	/// a space between them.
	/// </summary>
	private string ConcatBoostLosingBuyText()
	{
		return  LocaleManager.instance.GetItem("window-additional-moves-buy") + " " + LocaleManager.instance.GetItem(boostLoosingPriceItem.MarketLib.title);
	}

	/// <summary>
	/// Records the platform id before auth. If that id was not "0" and has changed, the profile was
	/// switched: the ad handler and the shown flag are cleared and the map opens. Otherwise the
	/// invitable friends are reloaded and a fresh window is opened with the same arguments, so the
	/// panels are rebuilt.
	/// </summary>
	private void OnAuthClick(GameObject btn)
	{
		string platformId = SettingsManager.GetId();
		socialController.Auth(btn, (changeProfile, platform) =>
		{
			if(platformId != "0" && platformId != SettingsManager.GetId())
			{
				AdvertisementManager.Instance.OnAdShownEventReceived -= OnShowAd;
				LevelScene.additionalMovesShowed = false;
				Close(false, true);
				GlobalSceneManager.instance.ShowMap(DataWindowController.DataWindowType.GLOBAL_BEST_PLAYERS);
			}
			else
			{
				LevelScene.levelData.LoadFrendsForInvite();
				Close(false, true);
				WindowsManager.instance.ShowAdditionalMoves(levelData, boostLoosing, onBuyTimerBombBoost);
			}
		});
	}

	/// <summary>
	/// Pays first and stops if payment fails. It then sets useTurns, restores, resumes and closes,
	/// and the expired timer-bomb check runs only after the window has closed.
	/// </summary>
	private void OnBuyClick(GameObject btn)
	{
		if (!TryBuyBoostLoosingItem(boostLoosingPriceItem))
		{
			return;
		}

		levelData.useTurns = true;
		RecoveryMoves();
		ContinuePlay();
		
		Close(false, true);

		if (levelData.hasExpiredTimerBombs())
		{
			PlayPanel.instance.CheckNeedBuyTimerBombBoost();
		}
	}

	/// <summary>
	/// Disables the ad button's collider until ProcessAdvResult re-enables it. On turn-type levels
	/// OnShowAd handles the result directly. On other levels a pause window opens first, and the
	/// stored result is processed when it closes.
	/// </summary>
	private void OnAdsClick(GameObject btn)
	{
		if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
		{
			WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("internet-alert"));
			return;
		}
		view.AdsPanel.ButtonObject.GetComponent<BoxCollider>().enabled = false;
		AdvertisementManager.Instance.OnAdShownEventReceived += OnShowAd;
		if (!LevelScene.levelData.levelLib.restriction.isTurnType)
		{
			_lastAdResult = AdResult.Finished;
			WindowsManager.instance.ShowPauseWindow (OnPauseWindowClose);
		}
		AdvertisementManager.Instance.ShowAdvertisement();
	}

	private void OnAdReady(bool isReady)
	{
		Debug.Log("Hider: AdditionalMoves OnAdReady");
		bool needAdsPanel = false;
		needAdsPanel = isReady && Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable() && !levelData.adsShowed;
		if (isOpened)
			return;
		LoadPanels(needAdsPanel);
		view.RepositionAndResize();
		Open(true);
	}

	/// <summary>
	/// Only Finished gives a reward. It sets adsShowed, which removes the ad option from later
	/// windows on this level, and calls RecoveryMoves(true); on non-FB_AMZ builds that gives 3 for
	/// a turns loss instead of effectCounter. Failed and Skipped only show an info window and leave
	/// this window open.
	/// </summary>
	private void ProcessAdvResult(AdResult result)
	{
		view.AdsPanel.ButtonObject.GetComponent<BoxCollider>().enabled = true;
		if (result.Equals(AdResult.Finished))
		{
			levelData.adsShowed = true;

			if (IsLoseBySnitch)
			{
				PlayPanel.instance.ProcessRestoreSnitches();
			}
			else
			{
				RecoveryMoves(true);
			}

			ContinuePlay();

			Close(false, true);

			if (levelData.hasExpiredTimerBombs())
			{
				PlayPanel.instance.CheckNeedBuyTimerBombBoost();
			}
		}
		else if (result.Equals(AdResult.Failed))
		{
			WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("windows-info-video-ads-title"), LocaleManager.instance.GetItem("error-unity-ads"), null);
		}
		else if (result.Equals(AdResult.Skipped))
		{
			var str = LocaleManager.instance.GetItem("window-video-ads-not_viewed");
			WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("windows-info-video-ads-title"), str, null);
		}
	}

	void OnPauseWindowClose()
	{
		Debug.Log("Pause window closed on level");
		ProcessAdvResult(_lastAdResult);
	}

	private void OnShowAd(AdResult result)
	{
		// Unsubscribes first, so each ad request is handled once.
		AdvertisementManager.Instance.OnAdShownEventReceived -= OnShowAd;
		if (LevelScene.levelData.levelLib.restriction.isTurnType)
		{
			ProcessAdvResult(result);
		}
		else
		{
			_lastAdResult = result;
		}
	}

	/// <summary>
	/// Pays from the catbomb price entry, places a catbomb, then restores. On a snitch loss it
	/// restores the snitches and also applies the turns or time boost through ManualRecoveryMoves.
	/// On any other loss, RecoveryMoves applies the lost boost.
	/// </summary>
	private void OnCatbombClick(GameObject btn)
	{
		if (!TryBuyBoostLoosingItem(levelData.additionalMovesWindowPrices.GetValueByBoost(BoostLibrary.instance.GetItem(BoostLibrary.ID_CATBOMB))))
		{
			return;
		}

		CatbombHelper.CreateCatbomb();
		
		if (IsLoseBySnitch)
		{
			PlayPanel.instance.ProcessRestoreSnitches();
			ManualRecoveryMoves();
		}
		else
		{
			RecoveryMoves();
		}

		ContinuePlay();

		Close(false, true);

		if (levelData.hasExpiredTimerBombs())
		{
			PlayPanel.instance.CheckNeedBuyTimerBombBoost();
		}
	}

	/// <summary>
	/// Except on a timer-bomb loss, applies the lost boost's id to the level restriction with its
	/// effectCounter. When chekTurnsCount is set on a non-FB_AMZ build and the loss is by turns, it
	/// applies 3 instead. It then applies the market item's drops, and on a turns loss also saves
	/// level state, logs a spend and decrements the stored boost. A timer-bomb loss instead runs
	/// the callback, if any, and resets the bomb timers.
	/// </summary>
	public void RecoveryMoves(bool chekTurnsCount = false)
	{
		if (!IsLoseByTimerBomb)
		{
			BoostLibItem boostReceived = BoostLibrary.instance.GetItem(boostLoosing.id);

			if (chekTurnsCount && Main.instance.pfevents.BuildName() != PFEvents.FB_AMZ)
			{
				if (IsLoseByTurns)
				{
					levelData.ApplyRestrictionBoost(boostReceived, 3);
				}
				else
				{
					levelData.ApplyRestrictionBoost(boostReceived, boostReceived.effectCounter);
				}
			}
			else
			{
				levelData.ApplyRestrictionBoost(boostReceived, boostReceived.effectCounter);
			}

			UserData.instance.ApplyDrops(boostLoosingPriceItem.MarketLib.drops);

			if (IsLoseByTurns)
			{
				PlayPanel.instance.SaveLevelState();
				LogTable.AddTransactionSpend(levelData.levelLib.id, boostLoosing.id);

				UserData.instance.DecrementBoost(boostLoosing.id);
			}
		}
		else
		{
			if (onBuyTimerBombBoost != null)
			{
				onBuyTimerBombBoost();
			}

			LevelScene.levelData.ResetTimerBombsTurns();
		}
	}

	/// <summary>
	/// Applies boost id 12 on turn-type levels and 4 on others, each with its own effectCounter,
	/// together with the lost boost's market drops. Level state is saved only on turn-type levels.
	/// </summary>
	public void ManualRecoveryMoves()
	{
		BoostLibItem boostReceived = BoostLibrary.instance.GetItem(
			LevelScene.levelLib.restriction.isTurnType ? 12 : 4
		);
		levelData.ApplyRestrictionBoost(boostReceived, boostReceived.effectCounter);
		UserData.instance.ApplyDrops(boostLoosingPriceItem.MarketLib.drops);

		if (LevelScene.levelLib.restriction.isTurnType)
		{
			PlayPanel.instance.SaveLevelState();
		}
	}

	/// <summary>
	/// Restores snitches without calling RecoveryMoves, so no restriction boost and no drops are
	/// applied.
	/// </summary>
	private void OnGloveClick(GameObject btn)
	{
		if (!TryBuyBoostLoosingItem(boostLoosingPriceItem))
		{
			return;
		}

		PlayPanel.instance.ProcessRestoreSnitches();
		ContinuePlay();

		Close(false, true);

		if (levelData.hasExpiredTimerBombs())
		{
			PlayPanel.instance.CheckNeedBuyTimerBombBoost();
		}
	}

	/// <summary>
	/// Shows the block message while the cooldown is active and the network alert when offline. The
	/// reward runs only inside AskFriend's callback, which then sets helpAsked and calls
	/// TryBlockVirality.
	/// </summary>
	private void OnAskClick(GameObject btn)
	{
		if (!canShowVirality)
		{
			WindowsManager.instance.ShowBlockVirality(LocaleManager.instance.GetItem("window-virality-block-title"), LocaleManager.instance.GetItem("window-virality-block-description"));
			return;
		}

		if(!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
		{
			WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("internet-alert"));
			return;
		}

		socialController.AskFriend(() => {
			if (IsLoseBySnitch)
			{
				PlayPanel.instance.ProcessRestoreSnitches();
			}
			else
			{
				RecoveryMoves(true);
			}

			ContinuePlay();

			Close(false, true);

			if (levelData.hasExpiredTimerBombs())
			{
				PlayPanel.instance.CheckNeedBuyTimerBombBoost();
			}

			levelData.helpAsked = true;
			UserData.instance.TryBlockVirality();
		});
	}

	/// <summary>
	/// Prices the entry's current amount in currency item 2. If the player's money does not cover
	/// it, this shows the offline alert, or closes and opens the bank with a callback that reopens
	/// this window, and returns false. The price is captured before IncreasePrice, so the old
	/// amount is paid: with current 10 and delta 5, the player pays 10 and the next offer costs 15.
	/// </summary>
	private bool TryBuyBoostLoosingItem(AdditionalMovesWindowPriceItem priceItem)
	{
		Price price = new Price(null);
		price.SetManual(
			CurrencyLibrary.instance.GetItem(2).name,
			priceItem.CurrentPrice);

		if (!UserData.instance.money.TestCovers(price))
		{
			if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
			{
				WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("internet-alert"));
			}
			else
			{
				Close(false, true);
				WindowsManager.instance.ShowBank(() =>
				{
					WindowsManager.instance.ShowAdditionalMoves(levelData, boostLoosing, onBuyTimerBombBoost);
				});
			}

			return false;
		}

		priceItem.IncreasePrice();

		UserData.instance.money.SubtractMoney(price);

		LogTable.AddTransactionBuy(PlayPanel.instance.level.levelLib.id, LogTable.TransactionType.BOOST, priceItem.MarketLib.id, price.count);
		FacebookEventManager.LogMoneySpent(LogTable.TransactionType.BOOST, priceItem.MarketLib.id, price.count);

		return true;
	}

	private void ContinuePlay()
	{
		// Clears the shown flag and leaves the primary play loop before the two resume calls.
		LevelScene.additionalMovesShowed = false;
		PlayPanel.instance.isPrimaryPlayLoop = false;
		PlayPanel.instance.ResumeGame();
		PlayPanel.instance.Resume();
	}

	/// <summary>
	/// Acts only on press-down. It saves the friend invite limits to invite.dat under the
	/// persistent data path, then shows the level-fail window.
	/// </summary>
	private void OnCloseClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			Close(false, true);
			FriendsManager.WriteDicToFile(FriendsManager.GetFriendsInviteLim(), FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/invite.dat");
			WindowsManager.instance.ShowLevelFail(levelData);
		}
	}

	/// <summary>
	/// Escape path; does the same as OnCloseClick and also clears shownQuitConfirm.
	/// </summary>
	private void OnClose()
	{
		LevelScene.shownQuitConfirm = false;
		Close(false, true);
		FriendsManager.WriteDicToFile(FriendsManager.GetFriendsInviteLim(), FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/invite.dat");
		WindowsManager.instance.ShowLevelFail(levelData);
	}

	/// <summary>
	/// Removes the ad and escape handlers so a destroyed window receives no callbacks, and resumes
	/// the play panel however the window was closed.
	/// </summary>
	protected override void OnDestroy()
	{
		AdvertisementManager.Instance.OnAdShownEventReceived -= OnShowAd;
		Main.instance.onEscapeClick -= OnClose;
		PlayPanel.instance.Resume();

		base.OnDestroy();
	}
}

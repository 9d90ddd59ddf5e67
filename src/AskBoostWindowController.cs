/*
 * Shows a boost offer in landscape and portrait views at once, giving the player two ways to get
 * it: buy it with in-game money or ask a friend for it. Load must be called after the window
 * exists; it builds the social controller, resolves the boost and its market entry, fills both
 * views and then subscribes the buttons. The ask path is limited by a cooldown flag,
 * canShowVirality, which LoadViews may clear and Update sets again once enough timestamp time has
 * passed. Every exit closes the window, and most of them resume the play panel.
 */
using UnityEngine;
using PFExtensions;

public class AskBoostWindowController : OrientableWindowController
{

	//Window views
	[SerializeField] AskBoostWindowView viewLandscape;
	[SerializeField] AskBoostWindowView viewPortrait;

	//Sub controllers
	BoostLibItem boostLib;
	MarketLibItem marketLib;
	SocialController socialController;

	/// <summary>
	/// While false, the ask button is greyed out and clicking it shows the block window instead of
	/// asking.
	/// </summary>
	bool canShowVirality = true;
	/// <summary>
	/// Mid-grey at half alpha, used for the normal, hover and pressed states of a blocked ask
	/// button.
	/// </summary>
	Color32 offColor = new Color32(128, 128, 128, 128);

	//Usual color of the ask button
	Color32 usualAskColor;

	//Monobehaviour API
	protected override void Start ()
	{
		base.Start();
		Open(true);
	}

	/// <summary>
	/// Polls each frame for the end of the cooldown. For example, with ViralityLastSend at 1000 and
	/// a current timestamp of 87400, the difference is 86400, so the flag returns to true and the
	/// button colours are restored.
	/// </summary>
	void Update()
	{
		if (!canShowVirality)
			if (PFExtension.GetTimestamp() - UserData.instance.ViralityLastSend >= 86400)
			{
				canShowVirality = true;
			 	SetAskButtonState();
			}
	}

	/// <summary>
	/// Only the VK_AND build starts the cooldown, so on other builds the ask button stays enabled.
	/// </summary>
	void CheckNeedeViralityTimeOut()
	{
		if (Main.instance.pfevents.BuildName() == PFEvents.VK_AND)
		{
			if (PFExtension.GetTimestamp() - UserData.instance.ViralityLastSend < 86400)
			{
				canShowVirality = false;
			}
		}
	}

	//Public API
	public void Load(int boostId)
	{
		// The social controller has to exist before LoadViews and the ask and auth handlers use
		// it.
		socialController = new SocialController(new WindowSocialPanelView[]{ viewLandscape.AskPanelView, viewPortrait.AskPanelView });
		LoadLibs(boostId);
		LoadViews();
		SetButtons();
	}

	//Private API

	void LoadLibs(int boostId)
	{
		boostLib = BoostLibrary.instance.GetItem(boostId);
		marketLib = MarketLibrary.instance.GetItemByBoost(boostId);
	}

	void LoadViews()
	{
		viewLandscape.LoadBoostInfo(boostLib);
		viewPortrait.LoadBoostInfo(boostLib);

		string count = marketLib.price.count.ToString();
		string buyLabel = ConcatBuyText(marketLib);
		viewLandscape.BuyPanelView.Load(buyLabel, count);
		viewPortrait.BuyPanelView.Load(buyLabel, count);


		// When the player is not synchronized, the auth panel is offered in place of the ask
		// panel. When they are synchronized, the ask panel appears only if no boost has been asked
		// on this level yet.
		if (SettingsManager.IsSynchronized())
		{
			if (!LevelScene.levelData.boostAsked && UserDataManager.CheckFreebieRegisterDate())
			{
				LevelScene.levelData.TryLoadRandomFriendForInvite();
				CheckNeedeViralityTimeOut();
				viewLandscape.AskPanelView.Load();
				viewPortrait.AskPanelView.Load();

				// This reads a fixed child path under the button; the lookup depends on that
				// hierarchy staying the same.
				usualAskColor = viewLandscape.AskPanelView.ButtonObject.transform.Find("GameObject").Find("GameObject").gameObject.GetComponent<UISprite>().color;
				SetAskButtonState();
			}
		}
		else if (UserDataManager.CheckFreebieRegisterDate())
		{
			viewLandscape.AuthPanelView.TurnOn();
			viewPortrait.AuthPanelView.TurnOn();
		}
	}

	/// <summary>
	/// Sets the sprite colour and the UIButton hover and pressed colours together. Changing only
	/// the sprite colour would let hover or press bring back the normal look.
	/// </summary>
	void SetAskButtonState()
	{
		if (!canShowVirality)
		{
			viewLandscape.AskPanelView.ButtonObject.transform.Find("GameObject").Find("GameObject").gameObject.GetComponent<UISprite>().color = offColor;
			viewPortrait.AskPanelView.ButtonObject.transform.Find("GameObject").Find("GameObject").gameObject.GetComponent<UISprite>().color = offColor;


			viewLandscape.AskPanelView.ButtonObject.GetComponent<UIButton>().hover = offColor;
			viewPortrait.AskPanelView.ButtonObject.GetComponent<UIButton>().hover = offColor;
			viewLandscape.AskPanelView.ButtonObject.GetComponent<UIButton>().pressed = offColor;
			viewPortrait.AskPanelView.ButtonObject.GetComponent<UIButton>().pressed = offColor;
		}
		else
		{
			viewLandscape.AskPanelView.ButtonObject.transform.Find("GameObject").Find("GameObject").gameObject.GetComponent<UISprite>().color = usualAskColor;
			viewPortrait.AskPanelView.ButtonObject.transform.Find("GameObject").Find("GameObject").gameObject.GetComponent<UISprite>().color = usualAskColor;


			viewLandscape.AskPanelView.ButtonObject.GetComponent<UIButton>().hover = usualAskColor;
			viewPortrait.AskPanelView.ButtonObject.GetComponent<UIButton>().hover = usualAskColor;
			viewLandscape.AskPanelView.ButtonObject.GetComponent<UIButton>().pressed = usualAskColor;
			viewPortrait.AskPanelView.ButtonObject.GetComponent<UIButton>().pressed = usualAskColor;
		}
	}



	void SetButtons()
	{
		// Close listens to onPress rather than onClick, so OnCloseClick filters for the press-down
		// edge.
		UIEventListener.Get(viewLandscape.CloseBtn).onPress += OnCloseClick;
		UIEventListener.Get(viewLandscape.BuyPanelView.ButtonObject).onClick += OnBuyClick;
		UIEventListener.Get(viewLandscape.AskPanelView.ButtonObject).onClick += OnAskClick;
		UIEventListener.Get(viewLandscape.AuthPanelView.ButtonObject).onClick += OnAuthClick;

		UIEventListener.Get(viewPortrait.CloseBtn).onPress += OnCloseClick;
		UIEventListener.Get(viewPortrait.BuyPanelView.ButtonObject).onClick += OnBuyClick;
		UIEventListener.Get(viewPortrait.AskPanelView.ButtonObject).onClick += OnAskClick;
		UIEventListener.Get(viewPortrait.AuthPanelView.ButtonObject).onClick += OnAuthClick;
	}

	string ConcatBuyText(MarketLibItem market)
	{
		// Fills the {count} placeholder with the count of the first boost drop. A first drop count
		// of 3 puts 3 where {count} was, and the call fails if the drop list is empty.
		return LocaleManager.instance.GetItem("ask-boosts-in-level-buy-label").Replace("{count}", market.drops.GetBoostItems()[0].count.ToString());
	}

	//Events
	void OnBuyClick(GameObject btn)
	{
		// When money is short, the bank is opened only if the network is available; otherwise an
		// error is shown and the window stays open.
		if (!UserData.instance.money.TestCovers(marketLib.price))
		{
			if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
			{
				WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("internet-alert"));
				return;
			}
			Close(false, true);
			WindowsManager.instance.ShowBank();
			return;
		}

		// Money is subtracted before the drops are granted, and the purchase is logged under
		// MARKET for the transaction table but under BOOST for the Facebook event.
		UserData.instance.money.SubtractMoney(marketLib.price);
		UserData.instance.ApplyDrops(marketLib.drops);

		LogTable.AddTransactionBuy(UserData.instance.levelStatistics.currentLevel, LogTable.TransactionType.MARKET, marketLib.id, marketLib.price.count, "boost_buy");
		FacebookEventManager.LogMoneySpent(LogTable.TransactionType.BOOST, marketLib.id, marketLib.price.count);

		if (PlayPanel.instance.OnSmartBoostHide != null) {
			PlayPanel.instance.OnSmartBoostHide(this.gameObject);
		}

		CloseAndResume();
	}

	void OnAskClick(GameObject btn)
	{
		// The cooldown is checked before the network, so a blocked player sees the block message
		// even when offline.
		if (!canShowVirality)
		{
			WindowsManager.instance.ShowBlockVirality(LocaleManager.instance.GetItem("window-virality-block-title"), LocaleManager.instance.GetItem("window-virality-block-description"));
			return;
		}

		if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
		{
			WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("internet-alert"));
			return;
		}
		socialController.AskFriend(delegate {

			// Setting boostAsked stops LoadViews from offering the ask panel again on this level.
			// Exactly one boost of this id is granted, and only once the friend request succeeds.
			LevelScene.levelData.boostAsked = true;
			UserData.instance.TryBlockVirality();
			UserData.instance.AddBoost(boostLib.id, 1);
			LevelScene.levelData.onBoostAsk.Invoke();

			// Resume is called only in a level scene, unlike CloseAndResume, which always resumes.
			if (GlobalSceneManager.instance.IsLevelScene())
			{
				PlayPanel.instance.Resume();
			}
			Close(false, true);
		});
	}

	void OnAuthClick(GameObject btn)
	{
		// The id is captured before auth so it can be compared with the id after auth. A previous
		// id of "0" never counts as a change of account.
		string platformId = SettingsManager.GetId();
		socialController.Auth(btn, delegate(bool profileChange, string platform)
        {
			// A different account sends the player to the map. Otherwise friends are reloaded and
			// the window is reopened for the same boost, so the views are rebuilt with the new
			// sync state.
			if (platformId != "0" && platformId != SettingsManager.GetId())
			{
				Close(false, true);
				GlobalSceneManager.instance.ShowMap();
			}
			else
			{
				LevelScene.levelData.LoadFrendsForInvite();
				Close(false, true);
				WindowsManager.instance.ShowAskBoost(boostLib.id);
			}
		});
	}

	void OnCloseClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			CloseAndResume();
		}
	}

	void CloseAndResume()
	{
		Close(false, true);
		PlayPanel.instance.Resume();
	}
	protected override void OnClosed ()
	{
		base.OnClosed ();
	}
}

/*
 * Shows a tutorial window that grants a free boost, keeping a landscape view and a portrait view
 * filled alike. Load must be called with the boost id and a callback: it looks up the boost and
 * market items, fills both views and wires both buy buttons. A buy click calls UserData.AddBoost,
 * closes the window and runs the callback. Start subscribes Cancel to escape and opens the window.
 */
using System;
using UnityEngine;

public class AskBoostTutorialWindowController : OrientableWindowController
{
	private const string FREE_COUNT = "4";
	[SerializeField]
	private AskBoostTutorialWindowView viewLandscape;
	[SerializeField]
	private AskBoostTutorialWindowView viewPortrait;

	private BoostLibItem boostLib;
	private MarketLibItem marketLib;

	private SocialController socialController;

	private Action callback;
	private bool canShowVirality = true;
	private Color32 usualAskColor;
	private Color32 offColor = new Color32(128, 128, 128, 128);

	protected override void Start()
	{
		Main.instance.onEscapeClick += Cancel;
		base.Start();
		Open(true);
	}

	void Cancel()
	{
	}

	public void Load(int boostId, Action callback)
	{
		this.callback = callback;
		LoadLibs(boostId);
		LoadViews();
		SetButtons();
	}

	private void LoadLibs(int boostId)
	{
		boostLib = BoostLibrary.instance.GetItem(boostId);
		marketLib = MarketLibrary.instance.GetItemByBoost(boostId);
	}

	private void LoadViews()
	{
		viewLandscape.LoadBoostInfo(boostLib);
		viewPortrait.LoadBoostInfo(boostLib);

		string freeCount = LocaleManager.instance.GetItem("windows.askBostTutorial.getFreeLabel");
		string text = ConcatBuyText(marketLib);

		viewLandscape.BuyPanelView.Load(text, freeCount);
		viewPortrait.BuyPanelView.Load(text, freeCount);
	}

	private void SetButtons()
	{
		UIEventListener.Get(viewLandscape.BuyPanelView.ButtonObject).onClick += OnBuyClick;
		UIEventListener.Get(viewPortrait.BuyPanelView.ButtonObject).onClick += OnBuyClick;
	}

	private string ConcatBuyText(MarketLibItem market)
	{
			// Fills the {count} placeholder in the localised label with FREE_COUNT.
			return LocaleManager.instance.GetItem("ask-boosts-in-level-buy-label").Replace("{count}",FREE_COUNT);
	}



	private void OnBuyClick(GameObject btn)
	{
		// The callback stored by Load is called without a null check, so Load must be given one.
		UserData.instance.AddBoost(1, 4);
		Close(false, true);
		callback();
	}

	protected override void OnClosed()
	{
		base.OnClosed();
	}
}

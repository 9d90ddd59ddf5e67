/*
 * Runs the market screen. On start it swaps the level music for the looped map theme unless map
 * music is already playing, then adds one grid entry for each market item. Instance is set in
 * Awake so other code can reach the screen. If wasBought is set, OnDestroy saves user data. On an
 * orientation change, the screen hides behind a splash, resets the scroll view halfway through,
 * then replays its animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MarketUI : ScrollableUI 
{
	public static MarketUI Instance { get; private set; }
	private const string MARKET_ITEM_PREFAB_NAME = "Windows/WindowMarket/WindowMarketItem";

	private MarketWindowItemController[] marketItemControllerList;

	public bool wasBought;

	protected override void Awake()
	{
		base.Awake ();
		Instance = this;
	}

	protected override void Start ()
	{
		DebugLogger.StartTracking ("Market");
		base.Start ();
		AudioManager.instance.RemoveMusic ("level");
		if (!AudioManager.instance.HasMusic ("map"))
		{
			GameObject map_music = AudioManager.instance.PlayLooped ("map_theme_1_1", true, AudioManager.instance.gameObject);
			AudioManager.instance.AddMusic ("map", map_music);
		}
		
		LoadItems ();
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		if (wasBought)
		{
			wasBought = false;
			UserData.instance.Save (true);
		}
		DebugLogger.FinishTracking ("Market");
	}

	protected override IEnumerator ChangeOrientationCoroutine() 
	{
		GlobalSceneManager.instance.ShowSplash ();
		HideAnimatedElements ();
		
		yield return new WaitForSeconds (GlobalSceneManager.splashDuration / 2f);
		ResetScrollView ();
		
		yield return new WaitForSeconds (GlobalSceneManager.splashDuration / 2f);
		GlobalSceneManager.instance.HideSplash ();
		
		Array.ForEach (animatorsList, f => f.Restart ());
		scrollViewAnimator.AnimateToCurrentPosition (new Vector2(0f, -Screen.height * Ratio), 0f, 0.25f);
		ShowAnimatedElements ();
	}

	private void LoadItems()
	{
		DebugLogger.StepTracking ("Market", "LoadItems");
		
		List<MarketLibItem> items = MarketLibrary.instance.GetForMarket();

		foreach(MarketLibItem item in items)
		{
			GameObject grid = itemsGrid.gameObject ;
			GameObject itemPrefab = PrefabHelper.GetPrefab( MARKET_ITEM_PREFAB_NAME );
			// The prefab's own controller is set up before AddChild creates the child from that
			// prefab.
			MarketWindowItemController itemController = itemPrefab.GetComponent< MarketWindowItemController>();
			
			itemController.Initialize( item, scrollView );
			NGUITools.AddChild( grid, itemPrefab );
		}

		// This picks up every such controller in the scene, not only the ones under this grid.
		marketItemControllerList = FindObjectsOfType<MarketWindowItemController>();
	}

	public void RefreshBoostsCountLabels()
	{
		// This relies on the list filled in LoadItems, so it only works once Start has run.
		Array.ForEach (marketItemControllerList, f => f.RefreshBoostsCountLabel ());
	}
}

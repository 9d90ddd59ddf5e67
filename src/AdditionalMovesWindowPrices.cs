/*
 * Keeps per-level prices for the offers in the post-loss window, rising with each purchase. Each
 * AdditionalMovesWindowPriceItem starts at its market item's price, grows by a fixed delta on each
 * IncreasePrice and returns to the base on ResetPrice. AdditionalMovesWindowPrices builds five
 * such entries and maps boost ids to them.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdditionalMovesWindowPriceItem
{
	public MarketLibItem MarketLib { get; private set; }

	public int CurrentPrice { get; private set; }

	/// <summary>
	/// Set once from a Controls value in the constructor; added whole on each IncreasePrice.
	/// </summary>
	private int deltaPrice;

	public AdditionalMovesWindowPriceItem(MarketLibItem marketLib, int deltaPrice)
	{
		this.MarketLib = marketLib;
		this.deltaPrice = deltaPrice;
		this.CurrentPrice = MarketLib.price.count;
	}

	public void IncreasePrice()
	{
		CurrentPrice += deltaPrice;
	}

	public void ResetPrice()
	{
		CurrentPrice = MarketLib.price.count;
	}
}

public class AdditionalMovesWindowPrices
{
	/// <summary>
	/// Private keys; callers reach entries only through boost ids via GetValueByBoost.
	/// </summary>
	private enum ItemKeys { Turns, Time, TimerBomb, Catbomb, Glove }

	private Dictionary<ItemKeys, AdditionalMovesWindowPriceItem> items;

	public AdditionalMovesWindowPrices()
	{
		items = new Dictionary<ItemKeys, AdditionalMovesWindowPriceItem>();
		// For Turns and Time the first id's market item is used when present, otherwise the
		// second. Both ids later map to the same entry, so they share one rising price.
		items.Add(ItemKeys.Turns, new AdditionalMovesWindowPriceItem(
			MarketLibrary.instance.GetItemByBoost(12) ?? MarketLibrary.instance.GetItemByBoost(13),
			Controls.instance.turnRestrictionFailedBoostPriceDelta));
		items.Add(ItemKeys.Time, new AdditionalMovesWindowPriceItem(
			MarketLibrary.instance.GetItemByBoost(4) ?? MarketLibrary.instance.GetItemByBoost(15),
			Controls.instance.timeRestrictionFailedBoostPriceDelta));
		items.Add(ItemKeys.TimerBomb, new AdditionalMovesWindowPriceItem(
			MarketLibrary.instance.GetItemByBoost(22),
			Controls.instance.bombTimerReloadBoostPriceDelta));
		items.Add(ItemKeys.Catbomb, new AdditionalMovesWindowPriceItem(
			MarketLibrary.instance.GetItemByBoost(26),
			Controls.instance.catbombBoostPriceDelta));
		items.Add(ItemKeys.Glove, new AdditionalMovesWindowPriceItem(
			MarketLibrary.instance.GetItemByBoost(30),
			Controls.instance.gloveBoostPriceDelta));
	}

	/// <summary>
	/// Maps ids 12 and 13 to Turns, 4 and 15 to Time, and 22, 26 and 30 to their own entries. Any
	/// other id returns null.
	/// </summary>
	public AdditionalMovesWindowPriceItem GetValueByBoost(BoostLibItem boost)
	{
		switch (boost.id)
		{
			case 12: 	return items[ItemKeys.Turns];
			case 13: 	return items[ItemKeys.Turns];

			case 4: 	return items[ItemKeys.Time];
			case 15:	return items[ItemKeys.Time];

			case 22: 	return items[ItemKeys.TimerBomb];
			case 26:	return items[ItemKeys.Catbomb];
			case 30: 	return items[ItemKeys.Glove];
		}

		return null;
	}

	/// <summary>
	/// Puts every entry back to its market base price, undoing all rises.
	/// </summary>
	public void ResetAllPrices()
	{
		foreach (KeyValuePair<ItemKeys, AdditionalMovesWindowPriceItem> item in items)
		{
			item.Value.ResetPrice();
		}
	}
}

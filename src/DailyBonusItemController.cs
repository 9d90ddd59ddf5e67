/*
 * Fills one day's slot in the daily bonus strip from DailyBonusLibrary: a title with the day
 * number, an icon, an amount, and a highlighted look for the user's current day. SetAllDataByDay
 * is the single entry point and calls the private setters in order.
 */
using UnityEngine;
using System.Collections.Generic;
using BoostLibItemID = BoostLibrary.BoostLibItemID;

public class DailyBonusItemController : MonoBehaviour {

	[SerializeField]
	private UILabel title;
	[SerializeField]
	private UILabel dayTitle;
	[SerializeField]
	private UISprite icon;
	[SerializeField]
	private UISprite background;
	[SerializeField]
	private UILabel countTitle;
	private int day;

	public void SetAllDataByDay(int currentDay)
	{
		DailyBonusLibItem libItem = DailyBonusLibrary.instance.GetItemByDay (currentDay);
		string sprite = GetSpriteName (libItem);

		SetTitle (currentDay);
		SetSprite (sprite);

		// Shows the gold count if there is one, otherwise the first boost item's count, otherwise
		// 0. For example, drops with no gold and a first boost of count 2 show "x2".
		int countGold = libItem.drops.GetCurrency2Count ();
		if (countGold > 0) {
			SetCount (countGold);
		} else {
			int countBoost = libItem.drops.GetBoostItems ().Count > 0 ? libItem.drops.GetBoostItems () [0].count : 0;
			SetCount (countBoost);
		}

		// SetToday reads day, which SetTitle stored above, so SetTitle must run first.
		if (currentDay == UserData.instance.dailyBonusGrade) {
			SetToday ();
		} 
	}

	/// <summary>
	/// Gold takes priority over boosts, and only the first boost item decides the sprite. An
	/// unmapped boost id, or drops with neither gold nor boosts, yields an empty sprite name.
	/// </summary>
	private string GetSpriteName(DailyBonusLibItem data)
	{
		Drops itemDrops = data.drops;

		if (itemDrops.GetCurrency2Count () > 0) {
			return "ico_bank_86x86";
		}
		if (itemDrops.GetBoostItems ().Count > 0) {
			List<BoostDropItem> itemDropsList = itemDrops.GetBoostItems ();
			var itemDropType = BoostLibrary.instance.GetItem (itemDropsList[0].libItem);
			switch (itemDropType.id) {
			
			case ((int)BoostLibItemID.K):
				return "item_04_256x256";
			case ((int)BoostLibItemID.C):
				return "item_07_256x256";
			case ((int)BoostLibItemID.P):
				return "item_09_256x256";
			case ((int)BoostLibItemID.TNT):
				return "item_08_256x256";
			case ((int)BoostLibItemID.LC):
				return "item_03_256x256";
			case ((int)BoostLibItemID.S):
				return "item_06_256x256";
			case ((int)BoostLibItemID.LN):
				return "item_10_256x256";
			}
		}

		return string.Empty;
	}

	private void SetTitle(int currentDay)
	{
		title.text = LocaleManager.instance.GetItem ("window-daily-bonus-day") + currentDay;
		day = currentDay;
	}

	private void SetSprite(string sprite)
	{
		icon.spriteName = sprite;
	}

	private void SetCount(int count)
	{
		countTitle.text = "x" + count;
	}

	private void SetToday()
	{
		title.text = string.Empty;
		dayTitle.text = LocaleManager.instance.GetItem ("window-daily-bonus-today");
		// Day 5 gets its own background sprite and a width of 130. Every highlighted day gets a
		// height of 180.
		if(day == 5)
		{
			background.spriteName = "daily_03_01";
			background.width = 130;
		}
		else
		{
			background.spriteName = "daily_03";
		}

		background.height = 180;
	}

	private void SetTomorrow()
	{
		title.text = string.Empty;
		dayTitle.text = LocaleManager.instance.GetItem ("window-daily-bonus-tomorrow");
	}
}

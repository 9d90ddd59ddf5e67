/*
 * Fills the five day slots with days 1 to 5, so the list must hold at least five items in day
 * order.
 */
using UnityEngine;
using System.Collections.Generic;

public class DailyBonusWindowView : MonoBehaviour {

	[SerializeField]
	private List<DailyBonusItemController> bonusItemsList;

	public void SetBonusItems()
	{
		for(int i = 1; i <= 5; i++)
		{
			bonusItemsList[i-1].SetAllDataByDay (i);
		}
	}
}

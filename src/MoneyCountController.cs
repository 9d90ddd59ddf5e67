/*
 * Shows the player's count of currency item 2 in a label; the count is read once in Start and not
 * refreshed afterwards.
 */
using UnityEngine;

public class MoneyCountController : MonoBehaviour {

	[SerializeField]
	private UILabel moneyCount;

	private void Start () {
		RefreshMoneyCountLabel ();
	}

	private void RefreshMoneyCountLabel () 
	{
		CurrencyLibItem currencyLibItem = CurrencyLibrary.instance.GetItem (2);
		int count = UserData.instance.money.GetCount(currencyLibItem);
		moneyCount.text = count.ToString();
	}
}

/*
 * Fills a purchase popup for a boost, a market bundle or a buff, and passes its close and buy
 * buttons to the window's owner through two public callbacks. Each of the three entry points fills
 * the same name, price and icon widgets from a different kind of library item. Only the
 * market-item overload fills the grid, and it adds one prototype row per boost in the bundle.
 * Start wires the buttons, and the callbacks are read at click time, so the owner can assign them
 * after the view exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuyBoostWindowView : MonoBehaviour
{
	[SerializeField]
	private UISprite boostIcon;
	
	[SerializeField]
	private UILabel boostName;
	
	[SerializeField]
	private UILabel boostDescription;
	
	[SerializeField]
	private UIGrid boostsGrid;
	
	[SerializeField]
	private UILabel boostPrice;

    [SerializeField]
    private UILabel boostCountLabel;

    [SerializeField]
	private GameObject closeBtn;
	
	[SerializeField]
	private GameObject buyBtn;
	
	[SerializeField]
	private GameObject itemPrototype;
	
	public Action onCloseBtnClick;
	
	public Action onBuyBtnClick;

	/// <summary>
	/// The price comes from the market entry linked to this boost id. The count badge uses the
	/// first store entry whose drops hold exactly one boost item, and that item must be this boost;
	/// bundles with several boost items are skipped. For example, an entry that grants 3 of this
	/// boost shows "3". A single unit, or no matching entry, hides the badge.
	/// </summary>
	public void SetBoost(BoostLibItem boost)
	{
		MarketLibItem market = MarketLibrary.instance.GetItemByBoost(boost.id);
		
		boostName.text = LocaleManager.instance.GetItem(boost.title);
		
		boostDescription.text = LocaleManager.instance.GetItem(boost.description);

        boostPrice.text = market.price.count.ToString();
		
		boostIcon.spriteName = boost.GetSpriteName();

        List<MarketLibItem> market_list = MarketLibrary.instance.GetForMarket();
        List<BoostDropItem> boosts;
        int newCountOfBoost = 0;
        if (market_list != null) {
            for (int i = 0; i < market_list.Count; i++)
            {
                boosts = market_list[i].drops.GetBoostItems();
                if (boosts != null && boosts.Count == 1 && boosts[0].libItem == boost.id)
                {
                    newCountOfBoost = boosts[0].count;
                    break;
                }
            }
        }

        if (newCountOfBoost > 1) {
            boostCountLabel.text = newCountOfBoost.ToString();
            boostCountLabel.gameObject.SetActive(true);
        } else {
            boostCountLabel.gameObject.SetActive(false);
        }
	}

    /// <summary>
    /// The description is hidden and the grid's parent container is shown in its place. Each boost
    /// in the bundle then becomes one row.
    /// </summary>
    public void SetBoost(MarketLibItem marketItem) {
        boostName.text = LocaleManager.instance.GetItem(marketItem.title);

        boostPrice.text = marketItem.price.count.ToString();
        
        boostIcon.spriteName = marketItem.GetSpriteName();

        boostDescription.gameObject.SetActive(false);

        boostsGrid.transform.parent.gameObject.SetActive(true);
        LoadBoosts(marketItem.drops.GetBoostItems());
    }

    public void SetBuff(MarketLibItem market) {
        boostName.text = LocaleManager.instance.GetItem(market.title);

        boostPrice.text = market.price.count.ToString();
        
        boostIcon.spriteName = market.GetSpriteName();

        boostDescription.text = LocaleManager.instance.GetItem(market.description);
    }

	private void Start()
	{
		UIEventListener.Get(closeBtn).onPress += OnCloseBtnClick;
		UIEventListener.Get(buyBtn).onClick += OnBuyBtnClick;
	}

	/// <summary>
	/// Close fires on the press-down half of the press event, not on release.
	/// </summary>
	private void OnCloseBtnClick(GameObject button, bool isPressed)
	{
		if (isPressed && onCloseBtnClick != null)
			onCloseBtnClick();
	}

	private void OnBuyBtnClick(GameObject button)
	{
		if (onBuyBtnClick != null)
			onBuyBtnClick();
	}

	private void LoadBoosts(List<BoostDropItem> boosts)
	{	
		// Each boost drop becomes its own row in the order the list gives.
		foreach (BoostDropItem boost in boosts)
		{
			LoadBoost(boost);
		}
	}
	
	private void LoadBoost(BoostDropItem boost)
	{
		// The row is created under the grid and reset to its local origin. After that, only
		// WindowBoostBuyItem.Load fills its content.
		GameObject gameObject = PrefabHelper.InstantiatePrefab(itemPrototype, boostsGrid.gameObject, true);
		gameObject.transform.localPosition = Vector3.zero;
		
		WindowBoostBuyItem windowBoostBuyItem = gameObject.GetComponent<WindowBoostBuyItem>();
		windowBoostBuyItem.Load(boost);
	}
}

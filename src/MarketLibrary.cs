/*
 * Stores market entries and selects them for the market screen, by boost id and by lives count.
 * Init registers the items, publishes instance and fills a list of ids that GetForMarket and
 * GetLivePurchase leave out. GetItemByBoost and GetSmartBoostItemByBoost do not consult that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;


[System.Serializable]
public class MarketLibrary : BaseLibrary
{
    [UnityEngine.SerializeField]
    public List<MarketLibItem> items = new List<MarketLibItem>();

    private List<int> _itemsThatIDontWantToSeeInTheMarket = new List<int>();

    // Singleton
    public static MarketLibrary instance { get; private set; }

    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }

    public override void Init()
    {
        this.Init<MarketLibItem>(items);
        instance = this;

        // If Init is called again these ids are appended a second time, but Contains still gives
        // the same answers.
        _itemsThatIDontWantToSeeInTheMarket.Add(11);
        _itemsThatIDontWantToSeeInTheMarket.Add(19);
        _itemsThatIDontWantToSeeInTheMarket.Add(20);
        _itemsThatIDontWantToSeeInTheMarket.Add(52);
    }


    public MarketLibItem GetItem(int id)
    {
        return (MarketLibItem)this.GetBaseItem(id);
    }

    public List<MarketLibItem> GetForMarket()
    {
        var itemsForMarket = new List<MarketLibItem>();
        foreach (var item in this.items)
        {
            if (_itemsThatIDontWantToSeeInTheMarket.Contains(item.id))
                continue;

            if (item.showInMarket)
            {
                // An item whose drops hold no buff items keeps hasBuff true and is listed. The
                // check reads UserData.instance, which must be set up first.
                var hasBuff = true;
                foreach (var buff in item.drops.GetBuffItems())
                    hasBuff = !UserData.instance.buffs.ContainsKey(buff.id);

                if (hasBuff)
                    itemsForMarket.Add(item);
            }
        }

        return itemsForMarket;
    }

    // Get item by boost ID
    public MarketLibItem GetItemByBoost(int boostID)
    {
        foreach (var marketItem in items)
        {
            var boostItems = marketItem.drops.GetBoostItems();
            // Items whose drops hold more than one boost are skipped, so only single-boost items
            // can match, and then only if showOutsideMarket is set.
            if (boostItems.Count > 1)
                continue;

            foreach (var boostItems_ in boostItems)
            {
                if (boostID == boostItems_.libItem && marketItem.showOutsideMarket)
                    return marketItem;
            }
        }

        return null;
    }

    // Get Smart item by boost ID
    public MarketLibItem GetSmartBoostItemByBoost(int boostID)
    {
        foreach (var marketItem in items)
        {
            var boostItems = marketItem.drops.GetBoostItems();
            // Here only ids of 57 or more with at most one boost qualify, and showOutsideMarket is
            // not checked.
            if (boostItems.Count > 1 || marketItem.id < 57)
                continue;

            foreach (var boostItems_ in boostItems)
            {
                if (boostID == boostItems_.libItem)
                    return marketItem;
            }
        }

        return null;
    }


    // Get life purchase item
    public MarketLibItem GetLivePurchase(int lifeCount)
    {
        foreach (var item in items)
        {
            if (_itemsThatIDontWantToSeeInTheMarket.Contains(item.id))
                continue;

            var lifeItem = item.drops.GetLivesItem();
            // The first non-excluded item whose lives drop has exactly lifeCount wins; items
            // without a lives drop are passed over.
            if (lifeItem != null && lifeItem.count == lifeCount)
                return item;
        }

        return null;
    }

}

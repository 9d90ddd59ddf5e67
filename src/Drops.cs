/*
 * Parses one reward token into four typed lists: money per currency key, boosts and buffs per
 * array element, and at most one life entry. items flattens them into a fresh list in the fixed
 * order money, boosts, lives, buffs. The boost and buff getters hand out the stored lists
 * themselves, so a caller that changes them changes this Drops. GetIcon picks a sprite name from
 * the contents.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class Drops 
{
    [SerializeField]
    private List<MoneyDropItem> _money;

    [SerializeField]
    private List<BoostDropItem> _boosts;

    [SerializeField] 
    private List<LifeDropItem> _lifes;

    [SerializeField] 
    private List<BuffDropItem> _buff;

    public Drops(JToken source)
    {
        _money = new List<MoneyDropItem>();
        _boosts = new List<BoostDropItem>();
        _lifes = new List<LifeDropItem>();
        _buff = new List<BuffDropItem>();
        CreateAndLoadItems(source);
    }

    public List<BaseDropItem> items
    {
        get 
        {
            List<BaseDropItem> result = new List<BaseDropItem>();
            result.AddRange(_money.ToArray());
            result.AddRange(_boosts.ToArray());
            result.AddRange(_lifes.ToArray());
            result.AddRange(_buff.ToArray());
            return result;
        }
    }
    
    #region set-up

    private void CreateAndLoadItems(JToken source)
    {
        // Only currencies listed in CurrencyLibrary.CURRENCY are read; other keys in the token are
        // ignored.
        foreach(var kind in CurrencyLibrary.CURRENCY)
        {
            if (source.SelectToken(kind) != null)
                _money.Add(new MoneyDropItem(source, kind));
        }

        if (source.SelectToken("boost") != null)
            foreach (var token in source["boost"])
                _boosts.Add(new BoostDropItem(token));

        if (source.SelectToken("living") != null)
            _lifes.Add(new LifeDropItem(source));

        if (source.SelectToken("buff") != null)
            foreach (var token in source["buff"])
                _buff.Add(new BuffDropItem(token));
    }        

    #endregion

    #region functions

    public List<BoostDropItem> GetBoostItems()
    {
        return _boosts;
    }

    public List<BuffDropItem> GetBuffItems()
    {
        return _buff;
    }

    public LifeDropItem GetLivesItem()
    {
        // Returns the first life item or null; CreateAndLoadItems adds at most one.
        foreach (var life in _lifes)
            return life;

        return null;
    }

    public int GetCurrency2Count()
    {
        // The first money entry with currency "currency2" wins; if there is none the result is 0.
        foreach (var money in _money)
            if (money.currency == "currency2")
                return money.count;

        return 0;
    }

    public string GetIcon(string dropType = "")
    {
        // "money" and "buff" map to fixed icons; any other non-empty dropType falls through to the
        // content checks below.
        if (!String.IsNullOrEmpty(dropType))
        {
            switch (dropType)
            {
                case "money":
                    return "ico_bank_86x86";
                case "buff":
                    return "item_22_80x80";
            }
        }

        // The order of checks sets priority. A drop with 5 currency2 and two boosts gets the
        // currency icon, because currency2 is tested first.
        if (GetCurrency2Count() > 0)
        {
            return "ico_currency_104x104";
        }
        else if (GetBoostItems().Count > 0)
        {
            // Several boosts share one generic icon; a single boost is matched by the library id
            // of its libItem.
            if (GetBoostItems().Count > 1)
            {
                return "item_17_75x75";
            }
            else
            {
                var boosts = GetBoostItems();
                var b = BoostLibrary.instance.GetItem(boosts[0].libItem);
                var id = b.id;
                Debug.Log(id);
                switch (id)
                {
                    case 1:
                        return "item_04_100x100";
                    case 7:
                        return "item_09_100x100";
                    case 8:
                        return "item_08_100x100";
                    case 9:
                        return "item_03_100x100";
                    case 10:
                        return "item_06_100x100";
                    case 11:
                        return "item_10_100x100";
                }
            }
        }
        else if (GetBuffItems().Count > 0)
        {
            return "item_22_80x80";
        }
        
        // Also reached for a single boost whose id has no case above.
        return String.Empty;
    }

    #endregion
}

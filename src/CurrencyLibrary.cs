using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class CurrencyLibrary : BaseLibrary
{
    /// <summary>
    /// Currency names, separate from the items list.
    /// </summary>
    public static string[] CURRENCY = new string[]{"currency2"};
    [SerializeField]
    public List<CurrencyLibItem> items = new List<CurrencyLibItem>();

    public static new CurrencyLibrary instance
    {
        get;
        private set;
    }

    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }


    public override void Init()
    {
        base.Init<CurrencyLibItem>(items);
        instance = this;
    }

    public new CurrencyLibItem GetItem(int id)
    {
        return (CurrencyLibItem)base.GetBaseItem(id);
    }
}




[Serializable]
public class CurrencyLibItem : BaseLibItem
{
    [SerializeField]
    public string name;
}

/// <summary>
/// Currency ids in the catalogue
/// </summary>
public enum CurrencyID
{
    gold = 2
}

/// <summary>
/// Currency ids by kind of money, passed where a currency id is expected
/// </summary>
public static class MoneyType
{
    public const int Soft = (int)CurrencyID.gold;
}

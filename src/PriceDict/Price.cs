/*
 * Holds a price as a serializable map from currency name to amount, filled from a config token or
 * by calls to SetManual. The default currency is the one set most recently, and the count property
 * reads its amount. StringIntDict and StringIntPair fix the generic serializable dictionary to
 * string keys and int values, so Unity can store prices.
 */
using PriceDict;
using UnityEngine;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class Price
{
    [SerializeField]
    private string defaultCurrency;

    [SerializeField]
    public StringIntDict counts;

    public Price(JToken source = null)
    {
        counts = new StringIntDict();
        if (source == null) return;
        // As in PlayerMoneyData.Load, only currency names known to CurrencyLibrary are read.
        foreach (var curName in CurrencyLibrary.CURRENCY)
        {
            if (source[curName] == null) continue;
            SetManual(curName, (int)source[curName]);
        }
    }

    public void SetManual(string currency, int count)
    {
        // Zero and negative amounts are not stored and do not change the default currency.
        if (count > 0)
        {
            counts.Set(currency, count);
            defaultCurrency = currency;
        }
    }

    public int count
    {
        get
        {
            // Reads the amount of the default currency, which is the last one given a positive
            // amount.
            return counts.GetValue(defaultCurrency) != 0 ? counts.GetValue(defaultCurrency) : 0;
        }
    }

    public int GetCount(string currency)
    {
        return counts.GetValue(currency) != 0 ? counts.GetValue(currency) : 0;
    }


}

namespace PriceDict
{
    [System.Serializable]
    public class StringIntDict : SerializeDictionary<string, int, StringIntPair>
    {
        public StringIntDict()
            : base()
        {
        }

        public void Set(string key, int value)
        {
            // Wraps the key and value in a pair and passes it to the base class Set.
            Set(new StringIntPair(key, value));
        }
    }


    [System.Serializable]
    public class StringIntPair : SerializeKeyAndValue<string, int>
    {
        public StringIntPair(string key, int value)
            : base(key, value)
        {
        }

    }
}

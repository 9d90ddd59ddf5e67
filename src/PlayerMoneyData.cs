/*
 * Keeps the player's amount of each currency in a dictionary keyed by currency name, which starts
 * with "currency2" at zero. Amounts come from a config token via Load or from a save via
 * LoadFromSave, and ToJson writes them back out. Spending checks a Price with TestCovers, then
 * applies it with SubtractMoney, which goes through AddCount. Each AddCount call raises
 * onMoneyChange; SetCount and the loaders do not.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class PlayerMoneyData
{
    public delegate void MoneyChangeDelegate();
    public MoneyChangeDelegate onMoneyChange;

    private Dictionary<string, int> counts = new Dictionary<string, int>();

    public PlayerMoneyData()
    {
        counts.Add("currency2", 0);
    }

    public void Load(JToken source)
    {
        // Only names listed in CurrencyLibrary.CURRENCY are read, so any other keys in the token
        // are ignored.
        foreach (var curName in CurrencyLibrary.CURRENCY)
        {
            if (source[curName] == null) continue;
            counts[curName] = (int) source[curName];
        }
    }

    public void LoadFromSave(JToken source)
    {
        var obj = JObject.Parse(source.ToString());

        // Unlike Load, every key in the save is taken, so unknown currency names are added to the
        // dictionary.
        foreach (var item in obj)
        {
            int value = System.Convert.ToInt32(item.Value);
            counts[item.Key] = value;
        }
    }

    public int GetCount(CurrencyLibItem currency)
    {
        if (counts.ContainsKey(currency.name))
            return counts[currency.name];
        else
            return 0;
    }

    public int GetCount(string currencyName)
    {
        if (counts.ContainsKey(currencyName))
            return counts[currencyName];
        else
            return 0;
    }

    /// <summary>
    /// Unknown currencies are ignored rather than added, and listeners are not notified.
    /// </summary>
    public void SetCount(string currencyName, int val)
    {
        if (counts.ContainsKey(currencyName))
        {
            counts[currencyName] = val;
        }
    }

    public void AddCount(string currency, int delta)
    {
        // The currency must already be a key, because += reads the current value first.
        counts[currency] += delta;

        if (onMoneyChange != null)
        {
            onMoneyChange();
        }
    }

    /// <summary>
    /// Every currency in the price must already be held as a key. For example, holding 10 against a
    /// price of 12 returns false.
    /// </summary>
    public bool TestCovers(Price price)
    {
        foreach (var cur in price.counts.Keys)
        {
            if (counts[cur] < price.GetCount(cur))
                return false;
        }

        return true;
    }

    public void SubtractMoney(Price price)
    {
        foreach (var item in price.counts.Keys)
        {
            // Fires onMoneyChange once for each currency in the price, not once for the whole
            // purchase.
            AddCount(item, -price.GetCount(item));
        }
    }

    public JObject ToJson()
    {
        var result = new JObject();

        foreach (var pair in counts)
        {
            string key = pair.Key.ToString();
            // Values are written as strings; LoadFromSave converts them back with Convert.ToInt32.
            string val = pair.Value.ToString();
            result.Add(key, val);
        }

        return result;
    }
}

/*
 * Catalogue of purchasable bank offers, looked up by id or by store identifier. Load hands the
 * typed items list to BaseLibrary.Load<T>, which refills it and then calls Init. The id dictionary
 * and the static instance are therefore only valid after a load, while the identifier searches and
 * lists walk items in catalogue order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Library of BankLibItem instances
/// </summary>
[Serializable]
public class BankLibrary : BaseLibrary
{
    /// <summary>
    /// Singleton instance of library item
    /// </summary>
    public static BankLibrary instance { get; private set; }

    [SerializeField]
    public List<BankLibItem> items = new List<BankLibItem>();
    
    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }

    
    public override void Init()
    {
        Init(items);
        // Set only after the dictionary is filled; a duplicate id makes Dictionary.Add throw
        // first, so instance keeps the previous library.
        instance = this;
    }

    /// <summary>
    /// Get item using id
    /// </summary>
    /// <param name="id">Item id</param>
    /// <returns>Item</returns>
    public BankLibItem GetItem(int id)
    {
        return (BankLibItem) GetBaseItem(id);
    }

    public BankLibItem GetByIdentifier(string identifier)
    {
        // Linear scan where the first item with an equal identifier wins; null means no match.
        foreach (BankLibItem item in items)
        {
            if (item.identifier == identifier)
                return item;
        }

        return null;
    }

    public string GetInfiniteIdentifier()
    {
        const string identifier = @"infinite_?1_?hour";

        foreach (BankLibItem item in items)
        {
            // IsMatch is unanchored and both underscores are optional, so "infinite1hour" and
            // "x_infinite_1_hour" both match; the first hit in list order is returned.
            if (Regex.IsMatch(item.identifier, identifier))
            {
                return item.identifier;
            }
        }

        return string.Empty;
    }

    public List<string> identifiers
    {
        get
        {
            List<string> identifiers = new List<string>();
            foreach (BankLibItem item in items)
            {
                identifiers.Add(item.identifier);
            }

            return identifiers;
        }
    }

    public List<string> SortedIdentifiers
    {
        get
        {
            List<BankLibItem> copyItems = new List<BankLibItem>(items);
            // Sorts a copy so items keeps catalogue order. The sort is ascending by amount, and
            // List.Sort is unstable, so offers with equal amounts may come in any order.
            copyItems.Sort(Compare);
            
            List<string> identifiers = new List<string>();
            foreach (BankLibItem item in copyItems)
            {
                identifiers.Add(item.identifier);
            }

            return identifiers;
        }
    }

    private int Compare(BankLibItem a, BankLibItem b)
    {
        return a.amount.CompareTo(b.amount);
    }
}

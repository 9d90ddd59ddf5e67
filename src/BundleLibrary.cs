using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BundleLibrary : BaseLibrary
{
    public static BundleLibrary instance { get; private set; }
    [SerializeField]
    public List<BundleLibItem> items = new List<BundleLibItem>();

    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }


    public override void Init()
    {
        Init(items);
        instance = this;
    }


    public BundleLibItem GetItem(int id)
    {
        return (BundleLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// Get bundle item by globalMapID or last one if not found.
    /// </summary>
    /// <param name="mapID">Map ID.</param>
    public BundleLibItem GetItemByMapOrLast(int mapID)
    {
        BundleLibItem lastItem = null;
        // Sorting a copy keeps the order of items unchanged for the other lookups, which return
        // the first match in that order.
        List<BundleLibItem> tlist = new List<BundleLibItem>(items);
        tlist.Sort(delegate (BundleLibItem l1, BundleLibItem l2) {
            return l1.globalMapID.CompareTo(l2.globalMapID);
        });
        
       
        foreach (BundleLibItem biter in tlist )
        {
           
            // Adventure maps are skipped, and every globalMapID must resolve in MapLibrary. Both
            // libraries must be initialized first.
            if(MapLibrary.instance.GetItem(biter.globalMapID).type != MapLibItem.TYPE_ADV)
            {
                lastItem = biter;
                if (biter.globalMapID == mapID)
                    return biter;
                   
            }
            
        }
        // With no match this is the non-adventure item with the highest globalMapID, e.g. IDs 3,
        // 5, 9 and mapID 7 give 9. If none qualify, it is null.
        return lastItem;
    }

    /// <summary>
    /// Get bundle item by mapID or null if not found.
    /// </summary>
    /// <param name="mapID">Map ID.</param>
    public BundleLibItem GetItemByMap(int mapID)
    {
        foreach (BundleLibItem biter in items)
        {
            if (biter.globalMapID == mapID)
                return biter;
        }
        return null;
    }

    /// <summary>
    /// Get bundle item by its order in the trophy list or null if not found.
    /// </summary>
    public BundleLibItem GetItemByOrder(int order)
    {
        return items.Find(item => item.order == order);
    }

    /// <summary>
    /// Get bundle item holding the statue or null if not found.
    /// </summary>
    public BundleLibItem GetItemByStatue(int statueID)
    {
        return items.Find(item => item.statue == statueID);
    }
}

/*
 * Stores map entries, looks them up by id, order or zone, and reports each map's highest zone.
 * Init registers the items with the base lookup, publishes instance and builds an order index of
 * the non-advertising maps of world 1, so order lookups see only those maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


// World config
[System.Serializable]
public class MapLibrary : BaseLibrary
{
    [SerializeField]
    public List<MapLibItem> items = new List<MapLibItem>();

    private Dictionary<int, MapLibItem> mapByOrder;

    public MapLibrary()
    {
        this.mapByOrder = new Dictionary<int, MapLibItem>();
    }

    // Singleton
    public static MapLibrary instance { get; private set; }

    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }

    public override void Init()
    {
        this.Init<MapLibItem>(this.items);
        instance = this;

        foreach(var map in this.items)
        {
            // Maps that share an order value overwrite each other, so the last one in items wins.
            if (map.type != MapLibItem.TYPE_ADV && map.worldID == 1)
                mapByOrder[map.order] = map;
        }
    }

    public MapLibItem GetItem(int id)
    {
        if (this.GetBaseItem(id) != null)
            return (MapLibItem)this.GetBaseItem(id);

        // Steps down from id to 1 and returns the first map that exists; id 7 with maps 1 to 5
        // gives map 5. An id of 0 or below skips the loop and asks for map 1.
        for (int i = id; i > 0; i--)
        {
            if (this.GetBaseItem(i) != null)
                return (MapLibItem)this.GetBaseItem(i);
        }

        return (MapLibItem)this.GetBaseItem(1);
    }

    public MapLibItem GetItemRaw(int id)
    {
        if (this.GetBaseItem(id) != null)
            return (MapLibItem)this.GetBaseItem(id);

        return null;
    }

    public MapLibItem GetItemWithMaxOrderId()
    {
        return mapByOrder[this.GetMaxOrderId()];
    }

    public int GetMaxOrderId()
    {
        // Max throws on an empty index, so this and GetItemWithMaxOrderId need Init to have found
        // at least one qualifying map.
        return this.mapByOrder.Keys.Max();
    }

    public MapLibItem GetByOrder(int order)
    {
        if (this.mapByOrder.ContainsKey(order))
        {
            return this.mapByOrder[order];
        }
        return null;
    }

    public MapLibItem GetByZone(int zoneID)
    {
        // Returns the first map, in items order, whose zones contain zoneID, or null.
        foreach (var map in this.items)
        {
            foreach (var zone in map.zones)
            {
                if (zone == zoneID)
                    return map;
            }
        }

        return null;
    }
}


// Map library item
[System.Serializable]
public class MapLibItem : BaseLibItem
{
    public static string TYPE_USUAL = "usual";
    public static string TYPE_ADV = "advertising";

    // Order of display
    [SerializeField]
    public int order;

    // Type
    [SerializeField]
    public string type;

    // World ID
    [SerializeField]
    public int worldID;

    // List of zones
    [SerializeField]
    public List<int> zones;


    public MapLibItem()
    {
    }

    public ZoneLibItem LastZone
    {
        get
        {
            // Picks the highest zone id; an empty zones list leaves 0, which is then passed to
            // ZoneLibrary.
            int lastZoneId = 0;
            
            foreach (var zoneId in zones)
            {
                if (zoneId > lastZoneId) {
                    lastZoneId = zoneId;
                }
            }

            return ZoneLibrary.instance.GetItem(lastZoneId);
        }
    }
}

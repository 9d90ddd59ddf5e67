/*
 * Holds integration items loaded from JSON and finds them by zone, by text id, by level, and by
 * type within a live time window. The lookups return the first match in list order, or null when
 * none matches. GetZoneLevels and GetIntegrationByLevel go through ZoneLibrary, so that library
 * must be initialised too.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class IntegrationLibrary : BaseLibrary
{
    [SerializeField]
    public List<IntegrationLibItem> items = new List<IntegrationLibItem>();

    public static new IntegrationLibrary instance
    {
        get;
        private set;
    }

    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }


    public override void Init()
    {
        base.Init(items);
        instance = this;
    }

    public new IntegrationLibItem GetItem(int id)
    {
        return (IntegrationLibItem)base.GetBaseItem(id);
    }

    public IntegrationLibItem GetIntegrationByZone(int zoneId)
    {
        foreach (var item in items)
        {
            if (item.zoneId == zoneId)
            {
                return item;
            }
        }

        return null;
    }

    public IntegrationLibItem GetIntegrationByTextId(string id)
    {
        // A null or empty id returns null at once, without scanning.
        if (string.IsNullOrEmpty(id)) return null;
        
        foreach (var item in items)
        {
            if (item.integrationId == id)
            {
                return item;
            }
        }

        return null;
    }
    
    public List<IntegrationLibItem> GetCurrentLiveIntegrations(string type)
    {
        List<IntegrationLibItem> ret = new List<IntegrationLibItem>();
        foreach (var item in items)
        {
            TimeSpan start = TimeSpan.FromSeconds(item.dateStart);
            TimeSpan end = TimeSpan.FromSeconds(item.dateFinish);
            // now is measured from the local clock, and both bounds are inclusive; dateStart 100
            // and dateFinish 200 make the item live from second 100 through second 200.
            TimeSpan now = DateTime.Now - new DateTime(1970, 1, 1);
            if (item.type == type && now >= start && now <= end)
            {
                ret.Add(item);
            }
        }
        return ret;
    }
    
    public List<int> GetZoneLevels(int zoneId)
    {
        return ZoneLibrary.instance.GetItem(zoneId).levels;
    }

    public IntegrationLibItem GetIntegrationByLevel(int levelId)
    {
        // Resolves the level to its zone first, then returns the first integration for that zone,
        // as GetIntegrationByZone does.
        int zoneId = ZoneLibrary.instance.GetByLevel(levelId).id;
        foreach (var item in items)
        {
            if (item.zoneId == zoneId)
            {
                return item;
            }
        }

        return null;
    }
}

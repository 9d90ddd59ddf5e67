using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Catalog of map zones, read from the "zone" JSON key.
/// </summary>
[Serializable]
public class ZoneLibrary : BaseLibrary
{
    public static ZoneLibrary instance { get; private set; }

    public List<ZoneLibItem> items = new List<ZoneLibItem>();

    public override void Load(JToken source) { Load(items, source); }

    public override void Init()
    {
        items.Sort((a, b) => a.id.CompareTo(b.id));
        Init(items);
        instance = this;
    }

    public ZoneLibItem GetItem(int id)
    {
        return (ZoneLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// The zone whose level list holds the level, or null.
    /// </summary>
    public ZoneLibItem GetByLevel(int levelID)
    {
        return items.Find(zone => zone.levels.Contains(levelID));
    }

    /// <summary>
    /// The zone before this one, or null for the first zone or a null zone.
    /// </summary>
    public ZoneLibItem GetPrevZone(ZoneLibItem zone)
    {
        int index = items.IndexOf(zone);
        return index > 0 ? items[index - 1] : null;
    }
}

/// <summary>
/// A zone of the map: its levels, the quest levels that close it and what opens it.
/// </summary>
[Serializable]
public class ZoneLibItem : BaseLibItem
{
    public List<int> levels = new List<int>();
    public List<int> questLevels = new List<int>();
    public Needs needs;
    public bool isAdvertasing;
    public string googleAchievement;
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Catalog of levels, read from the "level" JSON key.
/// </summary>
[Serializable]
public class LevelLibrary : BaseLibrary
{
    /// <summary>
    /// Number of star grades; every level lists this many grading points.
    /// </summary>
    public const int GRADING_COUNT = 3;

    public static LevelLibrary instance { get; private set; }

    public List<LevelLibItem> items = new List<LevelLibItem>();

    public override void Load(JToken source) { Load(items, source); }

    public override void Init()
    {
        Init(items);
        instance = this;
    }

    public LevelLibItem GetItem(int id)
    {
        return (LevelLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// The level of that type at that place on the map, or null.
    /// </summary>
    public LevelLibItem FindLevel(string type, int dotID)
    {
        return items.Find(item => item.type == type && item.dotID == dotID);
    }

    /// <summary>
    /// The level that follows on the map (same type, next dot), or null after the last one.
    /// </summary>
    public LevelLibItem GetNextAvailableLevel(LevelLibItem level)
    {
        return level == null ? null : FindLevel(level.type, level.dotID + 1);
    }
}

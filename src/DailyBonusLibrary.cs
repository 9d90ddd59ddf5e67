using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Daily bonus gift per day of the streak, read from the "daily_bonus" JSON key.
/// </summary>
[Serializable]
public class DailyBonusLibrary : BaseLibrary
{
    public static DailyBonusLibrary instance { get; private set; }

    public List<DailyBonusLibItem> items = new List<DailyBonusLibItem>();

    public override void Load(JToken source) { Load(items, source); }

    public override void Init()
    {
        Init(items);
        instance = this;
    }

    /// <summary>
    /// The gift of that streak day (1 is the first), or null.
    /// </summary>
    public DailyBonusLibItem GetItemByDay(int day)
    {
        return items.Find(item => item.day == day);
    }
}

[Serializable]
public class DailyBonusLibItem : BaseLibItem
{
    public int day;
    public Drops drops;
}

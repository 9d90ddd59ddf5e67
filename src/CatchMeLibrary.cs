using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Settings and rewards of the CatchMe chase, read from the "catch_me" JSON key.
/// </summary>
[Serializable]
public class CatchMeLibrary : BaseLibrary
{
    public static CatchMeLibrary instance { get; private set; }

    public List<CatchMeLibItem> items = new List<CatchMeLibItem>();

    public override void Load(JToken source) { Load(items, source); }

    public override void Init()
    {
        Init(items);
        instance = this;
    }

    public CatchMeLibItem GetItem(int id)
    {
        return (CatchMeLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// The reward for the first of the player's targetings that has one, else the reward for everyone
    /// (targeting 0); null when neither exists.
    /// </summary>
    public TargetedDrops.TDrops GetDropByTargeting(List<TargetLibItem> targets)
    {
        TargetedDrops.TDrops common = null;
        foreach (CatchMeLibItem item in items)
        {
            foreach (TargetedDrops.TDrops drops in item.drops.tDrops)
            {
                if (targets.Exists(target => target.id == drops.targeting_id))
                    return drops;
                if (drops.targeting_id == 0 && common == null)
                    common = drops;
            }
        }
        return common;
    }
}

[Serializable]
public class CatchMeLibItem : BaseLibItem
{
    /// <summary>
    /// Seconds the chase lasts and seconds before the next one
    /// </summary>
    public int duration;
    public int cooldown;
    /// <summary>
    /// Levels the kitten runs ahead
    /// </summary>
    public int level_count;
    public TargetedDrops drops;
}

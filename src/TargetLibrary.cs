using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Player segments (targetings) that special offers and rewards are aimed at, read from the "target" JSON key.
/// </summary>
[Serializable]
public class TargetLibrary : BaseLibrary
{
    public static TargetLibrary instance { get; private set; }

    public List<TargetLibItem> items = new List<TargetLibItem>();

    public override void Load(JToken source) { Load(items, source); }

    public override void Init()
    {
        Init(items);
        instance = this;
    }

    public TargetLibItem GetItem(int id)
    {
        return (TargetLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// The targetings the player belongs to, in catalogue order.
    /// </summary>
    public List<TargetLibItem> FindAllSuitableItems()
    {
        return items.FindAll(item => item.needs.TestIsPlayerMeets(UserData.instance));
    }

    /// <summary>
    /// The first targeting of the player that has an offer in the bank; 0 when there is none.
    /// </summary>
    public int FindTargetId()
    {
        foreach (TargetLibItem item in FindAllSuitableItems())
        {
            if (BankLibrary.instance.items.Exists(bankItem => bankItem.targetId == item.id))
                return item.id;
        }
        return 0;
    }

    public bool IsAnySaleAvailable()
    {
        return FindTargetId() != 0;
    }
}

[Serializable]
public class TargetLibItem : BaseLibItem
{
    /// <summary>
    /// What the player must have done to belong to the targeting
    /// </summary>
    public Needs needs;
}

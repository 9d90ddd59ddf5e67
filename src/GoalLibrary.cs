using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Rewards for the player's goals (the bulbulyator tasks), read from the "prompt_referral" JSON key.
/// </summary>
[Serializable]
public class GoalLibrary : BaseLibrary
{
    public static GoalLibrary instance { get; private set; }

    public List<GoalLibItem> items = new List<GoalLibItem>();

    public override void Load(JToken source) { Load(items, source); }

    public override void Init()
    {
        Init(items);
        instance = this;
    }

    public GoalLibItem GetItem(int id)
    {
        return (GoalLibItem)GetBaseItem(id);
    }
}

[Serializable]
public class GoalLibItem : BaseLibItem
{
    public Drops drops;
}

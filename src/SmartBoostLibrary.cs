using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Boosts suggested during a level when the board or a goal calls for them, read from the "smart_boost" JSON key.
/// </summary>
[Serializable]
public class SmartBoostLibrary : BaseLibrary
{
    public static SmartBoostLibrary instance { get; private set; }

    public List<SmartBoostLibItem> items = new List<SmartBoostLibItem>();

    public override void Load(JToken source) { Load(items, source); }

    public override void Init()
    {
        Init(items);
        instance = this;
    }

    public SmartBoostLibItem GetItem(int id)
    {
        return (SmartBoostLibItem)GetBaseItem(id);
    }
}

[Serializable]
public class SmartBoostLibItem : BaseLibItem
{
    public int boost_id;
    /// <summary>
    /// false: suggested when the cell element element_id is on the board;
    /// true: suggested when the goal condition_id is done no further than progress percent
    /// </summary>
    public bool condition;
    public int condition_id;
    public int element_id;
    public int progress;
    /// <summary>
    /// Suggested only while at least this percent of the moves is left
    /// </summary>
    public int progression_to_finish;
    public int weight;
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Virality types named in code; the value is the item's type number.
/// </summary>
public enum ViralityType
{
    Invite = 14
}

/// <summary>
/// Catalog of virality items (invites, asks, gifts, wall posts), read from the "virality" JSON key.
/// </summary>
[Serializable]
public class ViralityLibrary : BaseLibrary
{
    public enum cacheType
    {
        FRIEND_NON_APP = 4,
        INVITE = 14,
        FRIEND = 19
    }

    public static ViralityLibrary instance { get; private set; }

    public List<ViralityLibItem> items = new List<ViralityLibItem>();

    public override void Load(JToken source) { Load(items, source); }

    public override void Init()
    {
        Init(items);
        instance = this;
    }

    public ViralityLibItem GetItem(int id)
    {
        return (ViralityLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// The first item of that type number, or null.
    /// </summary>
    public ViralityLibItem GetByType(int type)
    {
        string typeName = type.ToString();
        return items.Find(item => item.type == typeName);
    }

    public ViralityLibItem GetByType(ViralityType type)
    {
        return GetByType((int)type);
    }
}

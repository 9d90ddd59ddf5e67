using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The statues the player has started, each with the fragments collected. Saved as
/// {statue id: [fragment ids]}.
/// </summary>
public class UserStatuesData
{
    private readonly Dictionary<int, StatueItemStruct> statues = new Dictionary<int, StatueItemStruct>();

    /// <summary>
    /// Null when the player has no fragment of that statue.
    /// </summary>
    public StatueItemStruct GetStatueByID(int statueID)
    {
        StatueItemStruct statue;
        return statues.TryGetValue(statueID, out statue) ? statue : null;
    }

    /// <summary>
    /// The player's statue holding that fragment, or null.
    /// </summary>
    public StatueItemStruct GetStatueByFragmentIDUserData(int fragmentID)
    {
        foreach (StatueItemStruct statue in statues.Values)
        {
            if (statue.fragments.ContainsKey(fragmentID))
                return statue;
        }
        return null;
    }

    public JObject ToJson()
    {
        JObject result = new JObject();
        foreach (StatueItemStruct statue in statues.Values)
            result.Add(statue.id.ToString(), new JArray(statue.fragments.Keys));
        return result;
    }

    public void LoadFromSave(JToken source)
    {
        statues.Clear();
        if (source == null)
            return;
        foreach (var item in (JObject)source)
        {
            StatueItemStruct statue = new StatueItemStruct { id = Convert.ToInt32(item.Key) };
            foreach (JToken fragment in item.Value)
                statue.fragments[(int)fragment] = 1;
            statues[statue.id] = statue;
        }
    }
}

using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// Rewarded videos watched on the day of the month in CurrentDay; VideoAdsManager resets the count
/// when that day changes.
/// </summary>
public class UserVideoAdsData
{
    public int CountWatched { get; set; }
    public int CurrentDay { get; set; }

    public JObject ToJson()
    {
        return new JObject
        {
            { "countWatched", CountWatched },
            { "currentDay", CurrentDay }
        };
    }

    /// <summary>
    /// A missing record keeps the current values.
    /// </summary>
    public void LoadFromSave(JToken source)
    {
        if (source == null)
            return;
        CountWatched = Convert.ToInt32(source["countWatched"]);
        CurrentDay = Convert.ToInt32(source["currentDay"]);
    }
}

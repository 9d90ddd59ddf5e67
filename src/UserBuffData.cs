/*
 * Stores when a buff started and how long it lasts, in the units returned by
 * PFExtension.GetTimestamp. It saves to and loads from JSON under the keys buffStartTime and
 * buffDuration.
 */
using Newtonsoft.Json.Linq;
using PFExtensions;
using UnityEngine;

public class UserBuffData
{
    public UserBuffData()
    {
        BuffStartTime = 0;
        BuffDuration = 0;
    }

    public UserBuffData(int buffStartTime, int buffDuration)
    {
        BuffStartTime = buffStartTime;
        BuffDuration = buffDuration;
    }

    public int BuffStartTime { get; set; }
    public int BuffDuration { get; set; }
    
    public JObject ToJson()
    {
        var result = new JObject()
        {
            { "buffStartTime", BuffStartTime },
            { "buffDuration", BuffDuration },
        };

        return result;
    }

    public void LoadFromSave(JToken source)
    {
        // A null token leaves the current values unchanged.
        if (source != null)
        {
            BuffStartTime = System.Convert.ToInt32(source["buffStartTime"]);
            BuffDuration = System.Convert.ToInt32(source["buffDuration"]);
        }
    }

    public int GetTimeLeft()
    {
        // The result is clamped at zero. For example, a start of 1000, a duration of 600 and a
        // current time of 1300 give 300.
        return Mathf.Max(0, BuffStartTime + BuffDuration - PFExtension.GetTimestamp());
    }
}

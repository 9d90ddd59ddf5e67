/*
 * Holds the state of a chase, with its levels, start and end times, and cooldown flags, and saves
 * and loads it as JSON. Durations come from CatchMeManager settings rather than being stored, so
 * the settings must be available whenever a time is computed. After a chase ends,
 * CheckIfCooldownFinished clears the state once the cooldown has run out.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PFExtensions;
using UnityEngine;

public class UserCatchMeData
{
    public UserCatchMeData()
    {
        IsCooldown = false;
        IsStarted = false;
        KittenPath = new Dictionary<int, Vector3>();
    }

    public int CurrentLevel { get; set; }
    public int TargetLevel { get; set; }

    public int ChaseStartTime { get; set; }
    public int ChaseEndTime { get; set; }

    public int LevelsLeft { get; set; }

    public bool IsCooldown { get; set; }
    public bool IsStarted { get; set; }

    /// <summary>
    /// KittenPath, nextZoneContinue and canShow are not written by ToJson, so they are not saved.
    /// </summary>
    public Dictionary<int, Vector3> KittenPath { get; set; }

    public bool nextZoneContinue { get; set; }
    public bool canShow { get; set; }

    public JObject ToJson()
    {
        var result = new JObject()
        {
            { "currentLevel", CurrentLevel },
            { "targetLevel", TargetLevel },
            { "chaseStartTime", ChaseStartTime },
            { "chaseEndTime", ChaseEndTime },
            { "isCooldown", IsCooldown ? "yes" : "no" },
            { "isStarted", IsStarted ? "yes" : "no" },
            { "levelsLeft", LevelsLeft }
        };

        return result;
    }

    public void LoadFromSave(JToken source)
    {
        if (source != null)
        {
            CurrentLevel = System.Convert.ToInt32(source["currentLevel"]);
            TargetLevel = System.Convert.ToInt32(source["targetLevel"]);
            ChaseStartTime = System.Convert.ToInt32(source["chaseStartTime"]);
            ChaseEndTime = System.Convert.ToInt32(source["chaseEndTime"]);
            // Any value other than "yes", including a missing key, loads as false.
            IsCooldown = System.Convert.ToString(source["isCooldown"]) == "yes";
            IsStarted = System.Convert.ToString(source["isStarted"]) == "yes";
            LevelsLeft = System.Convert.ToInt32(source["levelsLeft"]);
        }
    }

    public bool IsTimeLeft()
    {
        return GetTimeLeft() > 0;
    }

    public void CheckIfCooldownFinished()
    {
        // The reset happens only while in cooldown. For example, an end time of 500, a cooldown of
        // 100 and a current time of 650 give 0 left, so the state is reset.
        if (GetCoolDownTimeLeft() == 0 && IsCooldown)
        {
            ResetChase();
        }
    }

    public int GetTimeLeft()
    {
        // The chase ends at its start time plus the configured duration, and the result is clamped
        // at zero.
        return Mathf.Max(0, ChaseStartTime + CatchMeManager.Instance.GetSettings().duration - PFExtension.GetTimestamp());
    }

    private void ResetChase()
    {
        CurrentLevel = 0;
        TargetLevel = 0;
        ChaseStartTime = 0;
        ChaseEndTime = 0;
        // After a reset the number of levels left returns to the configured level count rather
        // than to zero.
        LevelsLeft = CatchMeManager.Instance.GetSettings().level_count;
        IsCooldown = false;
        IsStarted = false;
        KittenPath.Clear();
    }

    private int GetCoolDownTimeLeft()
    {
        // The cooldown runs from ChaseEndTime, not from the start of the chase.
        return Mathf.Max(0, ChaseEndTime + CatchMeManager.Instance.GetSettings().cooldown - PFExtension.GetTimestamp());
    }
    
    public void setNextZoneParams()
    {
        Debug.Log(string.Empty);
    }
}

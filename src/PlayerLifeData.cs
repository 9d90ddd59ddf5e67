/*
 * Tracks life points that refill over time: autoIncrementDelta points every autoIncrementPeriod
 * seconds until count reaches baseMaxCount plus tempMaxCount. CheckAutoIncrement credits the whole
 * periods elapsed since lastAutoIncrementTime. While still below the max, it hands the seconds
 * left and itself to Main.instance.Invoke. The Change methods and DecrementTimeLife run that check
 * and then raise onLifesChange. LoadFromSave reads the keys ToJson writes and charges one life for
 * a recorded quit.
 */
using System;
using PFExtensions;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Represents info about player life points.
/// </summary>
public class PlayerLifeData 
{
    public delegate void LifesChangeDelegate();
    public LifesChangeDelegate onLifesChange;

    public PlayerLifeData()
    {
        // Defaults give 5 of 5 lives, with one restored every 1800 seconds.
        autoIncrementDelta = 1;
        autoIncrementPeriod = 1800;

        count = 5;
        baseMaxCount = 5;
        tempMaxCount = 0;
        quitTimestamp = 0;
    }

    /// <summary>
    /// Time in seconds between auto restore of life points. When life point is restored this 
    /// value starts decrementing each second and when == 0 new auto restore event raises.
    /// </summary>
    public int autoIncrementPeriod { get; set; }

    /// <summary>
    /// Delta in life points for auto restore.
    /// </summary>
    public int autoIncrementDelta;

    /// <summary>
    /// Current amount of life points.
    /// </summary>
    public int count { get; set; }

    /// <summary>
    /// Maximum life points that could be auto restore without level complete.
    /// </summary>
    public int baseMaxCount;

    /// <summary>
    /// Max life points for current level or session only.
    /// </summary>
    public int tempMaxCount;

    /// <summary>
    /// Timestamps of last auto restore event.
    /// </summary>
    public int lastAutoIncrementTime { get; set; }

    /// <summary>
    /// Nonzero only when a save recorded it; LoadFromSave consumes it and resets it to 0.
    /// </summary>
    public int quitTimestamp;

    /// <summary>
    /// Gets max life points TOTAL.
    /// </summary>
    public int maxCount
    {
        get
        {
            // For example, base 5 plus temp 3 gives 8.
            return baseMaxCount + tempMaxCount;
        }
    }

    public void ChangeBaseMaxCount(int delta)
    {
        baseMaxCount += delta;
        CheckAutoIncrement();
        if (onLifesChange != null)
            onLifesChange();
    }
    
    public void ChangeTempMaxCount(int delta)
    {    
        tempMaxCount += delta;

        // The cap means repeated grants never push maxCount beyond baseMaxCount + 3.
        if (tempMaxCount > 3)
            tempMaxCount = 3;

        CheckAutoIncrement();

        if (onLifesChange != null)
            onLifesChange();
    }

    public void ChangeCount(int delta)
    {
        if (delta == 0)
            return;

        // Checked before the change, so when lives drop from full the restore timer starts now
        // rather than from an old timestamp.
        if (isFull)
        {
            lastAutoIncrementTime = PFExtension.GetTimestamp();
        }

        count += delta;
        CheckAutoIncrement();

        // The floor at 0 is applied only after the auto-increment check has run.
        if (count < 0)
            count = 0;

        if (onLifesChange != null)
        {
            onLifesChange();
        }
    }

    public void UpdateLastAutoIncrementTime()
    {
        if (isFull)
        {
            lastAutoIncrementTime = PFExtension.GetTimestamp();
        }
    }

    public void LoadFromSave(JToken source)
    {
        autoIncrementPeriod = Convert.ToInt32(source["autoIncrementPeriod"]);
        autoIncrementDelta = Convert.ToInt32(source["autoIncrementDelta"]);
        baseMaxCount = Convert.ToInt32(source["baseMaxCount"]);
        tempMaxCount = Convert.ToInt32(source["tempMaxCount"]);
        if (tempMaxCount > 3)
            tempMaxCount = 3;
        count = Convert.ToInt32(source["count"]);
        if (count < 0)
        {
            // A negative saved count refills to maxCount; CheckAutoIncrement then returns at once
            // because lives are full.
            RestoreFully();
        }
        lastAutoIncrementTime = Convert.ToInt32(source["lastAutoIncrementTime"]);
        quitTimestamp = source["quitTimestamp"] != null ? Convert.ToInt32(source["quitTimestamp"]) : 0;
        if (quitTimestamp != 0)
        {
            // The restore timer resumes from the quit time, so time spent away counts toward
            // refills.
            lastAutoIncrementTime = quitTimestamp;
            quitTimestamp = 0;
            int a = -1;
            if (UserData.instance.buffs.ContainsKey(BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR))
            {
                a = 0;
            }
            // One life is taken for quitting unless the infinite-life buff is held; ChangeCount(0)
            // returns without effect.
            ChangeCount(a);
        }      
        CheckAutoIncrement();
    }

    public void CheckAutoIncrement()
    {
        if (isFull)
        {
            return;
        }

        // A lastAutoIncrementTime more than 10 seconds in the future is reset to now, and the
        // rerun check then passes.
        if (!CheckCurrentLastAutoIncrementTime())
        {
            CheckAutoIncrement();
            return;
        }

        int timestamp = lastAutoIncrementTime + autoIncrementPeriod - PFExtension.GetTimestamp();
        int lastCount = count;
        int currentCount = count;
        
        // x is the number of whole periods elapsed. With a period of 1800 and
        // lastAutoIncrementTime 4000 seconds ago, timestamp is -2200 and x is 2200/1800 + 1 = 2.
        // Both timestamp and lastAutoIncrementTime then advance by 3600, leaving 1400 seconds
        // until the next point.
        int x = timestamp > 0 ? 0 : -timestamp / autoIncrementPeriod + 1;

        if (x > 0)
        {
            // Capped at maxCount, so surplus periods still advance lastAutoIncrementTime but add
            // no points.
            currentCount = Mathf.Min(currentCount + x * autoIncrementDelta, maxCount);
            timestamp += autoIncrementPeriod * x;
            lastAutoIncrementTime += autoIncrementPeriod * x;
        }

        if (currentCount < maxCount)
        {           
            // One second is shaved off the wait when it is above 1.
            if (timestamp > 1)
            {
                timestamp -= 1;
            }
            Main.instance.Invoke(timestamp, CheckAutoIncrement);
        }

        // onLifesChange fires here only when points were actually added.
        if (currentCount != lastCount)
        {
            count = currentCount;
            if (onLifesChange != null)
                onLifesChange();
        }
    }
    
    private bool CheckCurrentLastAutoIncrementTime()
    {
        if (lastAutoIncrementTime > PFExtension.GetTimestamp() + 10)
        {
            lastAutoIncrementTime = PFExtension.GetTimestamp();
            return false;
        }
        return true;
    }

    public void RestoreFully()
    {
        if (isFull)
            return;

        count = maxCount;
        CheckAutoIncrement();
    }

    public int GetTimeToNextAutoIncrement()
    {
        if (isFull)
            return 0;

        // Seconds left in the current period, never negative.
        return Mathf.Max(0, lastAutoIncrementTime + autoIncrementPeriod - PFExtension.GetTimestamp());
    }

    public void DecrementTimeLife(int decrement)
    {
        // Moving the timer back makes CheckAutoIncrement see more elapsed time. A decrement equal
        // to the period grants one extra point while below the max.
        lastAutoIncrementTime -= decrement;
        CheckAutoIncrement();
        if(count<0)
            count = 0;
        if (onLifesChange != null)
            onLifesChange();
    }

    public bool isFull { get { return count >= maxCount; } }
        
    public JObject ToJson()
    {
        var item = new JObject
        {
            {"autoIncrementPeriod", autoIncrementPeriod},
            {"autoIncrementDelta", autoIncrementDelta},
            {"baseMaxCount", baseMaxCount},
            {"tempMaxCount", tempMaxCount},
            {"count", count},
            {"lastAutoIncrementTime" , lastAutoIncrementTime},
            {"quitTimestamp" , quitTimestamp}
        };
        return item;
    }
}

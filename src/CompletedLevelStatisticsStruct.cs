/*
 * Keeps one level's play record: best score, a star count derived from that score, completion
 * count and last completion time. CreateNew starts a record from a first result, and
 * AddCompletionResult folds in later ones; each refreshes the timestamp and recomputes stars
 * through LevelLibrary. There are two readers. Load takes the "id", "point", "count" and "stamp"
 * keys and derives the stars. LoadFromSave takes the exact keys ToJson writes, including the
 * stored star count.
 */
using System;
using UnityEngine;
using PFExtensions;
using Newtonsoft.Json.Linq;

public class CompletedLevelStatisticsStruct
{
    public int     level;
    public int     bestScore;
    public int     bestStarCount;
    public int     count;
    public int     lastTimestamp;

    public static CompletedLevelStatisticsStruct CreateNew(int level, int score)
    {
        CompletedLevelStatisticsStruct item = new CompletedLevelStatisticsStruct()
        {
            level = level,
            bestScore = score,
            count = 1,
        };
        // Must run after level and bestScore are set, because stars are looked up for that level
        // and derived from that score.
        item.UpdateBestStarCount();
        item.lastTimestamp = PFExtension.GetTimestamp();
        return item;
    }

    public CompletedLevelStatisticsStruct()
    {}

    public void Load(JToken source)
    {
        // On a failed parse TryParse leaves level at 0, which later skips the star calculation.
        if (!Int32.TryParse(source["id"].ToString(), out level))
        {
            Debug.LogError("Cant parse level = " + source["id"].ToString());
        }
        // A bad "point" value leaves bestScore at 0 without any log.
        Int32.TryParse(source["point"].ToString(), out bestScore);
        if (!Int32.TryParse(source["count"].ToString(), out count))
        {
            Debug.Log(string.Format("Cant parse count = {0}; level id = {1}",source["count"].ToString(),
                                                                             source["id"].ToString()));
        }
        if(!Int32.TryParse(source["stamp"].ToString(), out lastTimestamp))
        {
            Debug.Log(string.Format("Cant parse stamp = {0}; level id = {1}",source["stamp"].ToString(),
                                                                             source["id"].ToString()));
        }
 
        // calculate best count of stars
        if (level != 0)
        {
            UpdateBestStarCount();
        }
    }

    public void LoadFromSave(JToken source)
    {
        level = Convert.ToInt32(source["level"]);
        bestScore = Convert.ToInt32(source["bestScore"]);
        bestStarCount = Convert.ToInt32(source["bestStarCount"]);
        count = Convert.ToInt32(source["count"]);
        lastTimestamp = Convert.ToInt32(source["lastTimestamp"]);
    }

    private void UpdateBestStarCount()
    {
        // When the level is not in LevelLibrary, bestStarCount keeps its previous value instead of
        // being reset.
        if (LevelLibrary.instance.GetItem(level) == null)
        {
            Debug.Log("Level is null. ID: " + level);
            return;
        }
            
        bestStarCount = LevelLibrary.instance.GetItem(level).GetCompleteStarsCount(bestScore); 
    }

    public void AddCompletionResult(int score)
    {
        // count rises on every call, but bestScore only goes up. For example, a best of 1200 and a
        // new score of 900 gives count + 1, a best still at 1200, and stars recomputed from 1200.
        count++;

        if (score > bestScore)
        {
            bestScore = score;
        }

        lastTimestamp = PFExtension.GetTimestamp();

        UpdateBestStarCount();
    }

    public JObject ToJson()
    {
        var item = new JObject
        {
            { "level" , level},
            { "bestScore" , bestScore},
            { "bestStarCount" , bestStarCount },
            { "count" , count },
            { "lastTimestamp" , lastTimestamp }
        };
        return item;
    }

    public override string ToString()
    {
        string s = string.Format("level: {0}\nbestScore: {1}\nbestStarCount: {2}\ncount: {3}\nlastTimestamp: {4}"
                                 , level, bestScore, bestStarCount, count, lastTimestamp);
        return s;
    }

    public CompletedLevelStatisticsStruct Clone()
    {
        // All fields are ints, so the shallow copy is independent of the original.
        return (CompletedLevelStatisticsStruct)MemberwiseClone();
    }
}

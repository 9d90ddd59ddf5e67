using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The player's completed levels (best score and stars each), the current level (the next one to
/// play on the map) and the last passed one. The save holds "currentLevel", "lastPassedLevel" and
/// "lastData", a JSON string of {level id: record}; the server sends and takes a list of
/// {id, point, count, stamp}.
/// </summary>
public class LevelStatisticsData
{
    public Dictionary<int, CompletedLevelStatisticsStruct> dict { get; private set; }

    /// <summary>
    /// Device scores merged into a server profile, kept until their sync request completes.
    /// </summary>
    public Dictionary<int, CompletedLevelStatisticsStruct> levels { get; private set; }

    /// <summary>
    /// Results of this account not yet confirmed by the server.
    /// </summary>
    public Dictionary<int, CompletedLevelStatisticsStruct> levelsForSynchronize { get; private set; }

    public int currentLevel { get; private set; }
    public int lastPassedLevel { get; private set; }

    public LevelStatisticsData()
    {
        dict = new Dictionary<int, CompletedLevelStatisticsStruct>();
        levels = new Dictionary<int, CompletedLevelStatisticsStruct>();
        levelsForSynchronize = new Dictionary<int, CompletedLevelStatisticsStruct>();
        currentLevel = 1;
    }

    public void Load(JToken source)
    {
        dict.Clear();
        if (source == null)
            return;
        foreach (JToken item in source)
        {
            CompletedLevelStatisticsStruct stats = new CompletedLevelStatisticsStruct();
            stats.Load(item);
            if (stats.level != 0)
                dict[stats.level] = stats;
        }
    }

    public void LoadFromSave(JToken source)
    {
        dict.Clear();
        if (source == null)
            return;
        if (source["lastData"] != null)
        {
            foreach (var item in JObject.Parse(source["lastData"].ToString()))
            {
                CompletedLevelStatisticsStruct stats = new CompletedLevelStatisticsStruct();
                stats.LoadFromSave(item.Value);
                dict[stats.level] = stats;
            }
        }
        if (source["currentLevel"] != null)
            currentLevel = (int)source["currentLevel"];
        if (source["lastPassedLevel"] != null)
            lastPassedLevel = (int)source["lastPassedLevel"];
    }

    public JObject ToJson()
    {
        JObject lastData = new JObject();
        foreach (var stats in dict.Values)
            lastData.Add(stats.level.ToString(), stats.ToJson());

        return new JObject
        {
            { "currentLevel", currentLevel },
            { "lastPassedLevel", lastPassedLevel },
            { "lastData", lastData.ToString(Formatting.None) }
        };
    }

    public string ToAuthorizeJson()
    {
        return ToAuthorizeJson(dict.Values);
    }

    public static string ToAuthorizeJson(IEnumerable<CompletedLevelStatisticsStruct> list)
    {
        JArray result = new JArray();
        foreach (var stats in list)
        {
            result.Add(new JObject
            {
                { "id", stats.level },
                { "point", stats.bestScore },
                { "count", stats.count },
                { "stamp", stats.lastTimestamp }
            });
        }
        return result.ToString(Formatting.None);
    }

    /// <summary>
    /// Null for a level never completed.
    /// </summary>
    public CompletedLevelStatisticsStruct GetStatistics(int levelId)
    {
        CompletedLevelStatisticsStruct stats;
        return dict.TryGetValue(levelId, out stats) ? stats : null;
    }

    public int GetTotalStarCount()
    {
        int count = 0;
        foreach (var stats in dict.Values)
            count += stats.bestStarCount;
        return count;
    }

    /// <summary>
    /// The first level of the zone not yet completed, or its last level when all are done.
    /// </summary>
    public LevelLibItem GetCurrentLevelForZone(ZoneLibItem zone)
    {
        if (zone == null || zone.levels.Count == 0)
            return LevelLibrary.instance.GetItem(currentLevel);
        foreach (int levelId in zone.levels)
        {
            if (!dict.ContainsKey(levelId))
                return LevelLibrary.instance.GetItem(levelId);
        }
        return LevelLibrary.instance.GetItem(zone.levels[zone.levels.Count - 1]);
    }

    /// <summary>
    /// Keeps the best score (the record updates its stars from the level's grading points) and
    /// moves the current level on when a map level is passed.
    /// </summary>
    public void AddCompletionResult(LevelLibItem levelLib, int score)
    {
        CompletedLevelStatisticsStruct stats = GetStatistics(levelLib.id);
        if (stats == null)
        {
            stats = CompletedLevelStatisticsStruct.CreateNew(levelLib.id, score);
            dict.Add(levelLib.id, stats);
        }
        else
        {
            stats.AddCompletionResult(score);
        }
        levelsForSynchronize[levelLib.id] = stats.Clone();

        if (levelLib.isUsualType)
            LoadLastPassedAndCurrentLevels();
    }

    public void ClearLevelsForSync()
    {
        levelsForSynchronize.Clear();
    }

    /// <summary>
    /// The last passed level is the completed map level with the highest dot; the current one is
    /// the map level after it (the first one for a new player, the last one at the end of the map).
    /// </summary>
    public void LoadLastPassedAndCurrentLevels()
    {
        LevelLibItem last = null;
        foreach (int levelId in dict.Keys)
        {
            LevelLibItem level = LevelLibrary.instance.GetItem(levelId);
            if (level != null && level.isUsualType && (last == null || level.dotID > last.dotID))
                last = level;
        }

        lastPassedLevel = last != null ? last.id : 0;
        LevelLibItem next = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, last != null ? last.dotID + 1 : 1);
        if (next != null)
            currentLevel = next.id;
        else if (last != null)
            currentLevel = last.id;
    }
}

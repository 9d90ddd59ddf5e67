/*
 * Holds one level's snitch spawn limits and counters. WillGenerate allows a spawn only when some
 * of the total is left, the alive count is under its cap and a random roll is at or below the
 * probability; callers then report OnGenerated and OnDestroyed.
 */
using UnityEngine;

public class SnitchManager
{

    float probability;
    public int totalToSpawn;
    int maxAliveCount;
    public int spawned;
    public int alive;
    public int destroyed;

    public void Init(LevelData levelData)
    {
        probability = levelData.levelLib.probabilitySnitches;
        maxAliveCount = levelData.levelLib.aliveSnitches;
        totalToSpawn = levelData.levelLib.totalSnitches;
    }

    public bool HasSnitches
    {
        get { return probability > 0 && totalToSpawn > 0; }
    }

    public bool TestSnitchGoalDone()
    {
        return destroyed >= LevelScene.levelData.snitchCondition.count;
    }

    public bool WillGenerate()
    {
        return (totalToSpawn > spawned && maxAliveCount > alive && Random.value <= probability);
    }

    public void OnGenerated()
    {
        ++spawned;
        ++alive;
    }

    public void OnDestroyed()
    {
        // spawned is not lowered here, so a destroyed snitch never frees up part of the total.
        --alive;
    }
}

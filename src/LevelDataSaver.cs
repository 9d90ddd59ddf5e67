/*
 * Holds a snapshot of a level's state: counters, goals, generation queues, cells, gems and
 * mechanic states. The Save methods wrap or copy the live collections into this object, and the
 * constructor stamps it with the current timestamp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelDataSaver
{
	public int timestamp;

    /// <summary>
    /// Fields with initializers are never null on a new object. Other collection fields stay null
    /// until their Save method or a caller assigns them.
    /// </summary>
    public Dictionary<IvyMechanics, List<IvyMechanics.LinkType>> involvedCellViewsForRestore = new Dictionary<IvyMechanics, List<IvyMechanics.LinkType>>();
    public List<bool> snitchesWillGenerate = new List<bool>();
    public List<HungryCatSaveStruct> hungryCatStateList = new List<HungryCatSaveStruct>();		

	public int score;

	public int timeLeft;

	public int currentScore;

	public int turnLeftCount;

	public GemListDataSaver gems;

	public int birdCountToCollect;

	public int nextBirdTurnsCount;

	public int nextRuneTurnsCount;

	public int chestTreasureCount;

	public int burstBubbleCount;

	public int fishCountToCollect;

	public CellListDataSaver cells;

	public int birdAppearTurnsInterval;
	public int runeAppearTurnsInterval;

	public bool restrictionIsBoosted;

	public Dictionary<int, int> runeCountsToCollect;

	public GemListDataSaver birdToGenerate;

	public Dictionary<int, int> colorCountsToCollect;

	public GemListDataSaver runeToGenerate;

	public GemListDataSaver clewsToGenerate;

	public GemListDataSaver coinsToGenerate;

	public GemListDataSaver fishToGenerate;

	public Dictionary<int, int> colorBirdCountToCollect;

	public int timerBombDestroed;
	public int timerBombAppearTurnsInterval;
	public int nextTimerBombTurnsCount;

	public GemListDataSaver timerBombToGenerate;

	public int ivyMechanicsCollectedCount;

	public LevelDataSaver()
	{
		timestamp = PFExtensions.PFExtension.GetTimestamp();
	}

	/// <summary>
	/// Each Save call replaces the previous snapshot of that collection.
	/// </summary>
	public void SaveCells(List<CellData> list)
	{
		cells = new CellListDataSaver(list);
	}

	public void SaveGems(List<GemData> list)
	{
		gems = new GemListDataSaver(list);
	}

	public void SaveCoins(List<GemData> list)
	{
		coinsToGenerate = new GemListDataSaver(list);
	}

	public void SaveRunes(List<GemData> list)
	{
		runeToGenerate = new GemListDataSaver(list);
	}

	public void SaveClews(List<GemData> list)
	{
		clewsToGenerate = new GemListDataSaver(list);
	}

	public void saveBirds(List<GemData> list)
	{
		birdToGenerate = new GemListDataSaver(list);
	}

	public void saveBomb(List<GemData> list)
	{
		timerBombToGenerate = new GemListDataSaver(list);
	}

	public void saveColorCounts(Dictionary<int, int> targetDict)
	{
		// The dictionary is copied, so later changes to the live counts do not alter the saved
		// values.
		colorCountsToCollect = new Dictionary<int, int>(targetDict);
	}

	public void saveRuneCounts(Dictionary<int, int> targetDict)
	{
		runeCountsToCollect = new Dictionary<int, int>(targetDict);
	}

	public void saveColorBirdCounts(Dictionary<int, int> targetDict)
	{
		colorBirdCountToCollect = new Dictionary<int, int>(targetDict);
	}

	public void SaveFishes(List<GemData> list)
	{
		fishToGenerate = new GemListDataSaver(list);
	}

    public List<int[]> tornadoCounters;
    /// <summary>
    /// This holds the per-chest treasure counts that chests pop from the level.
    /// </summary>
    public Stack<int> treasureCountStack;

    public float whirlsCreationPeriod;
    public int createdWhirlsTotalCount;

    public bool hasEatingSnitches;
    public bool snitchesEatingFinished;
    public int spawnedSnitchesCount;
    public int aliveSnitchesCount;
    public int destroyedSnitchesCount;

    public int shellCollectedCount;
    public int currentLineOfFive;
    public int currentLineOfFourHor;
    public int currentLineOfFourVer;
    public int currentFigureOfFive;

    public int mousesCollectedCount;

    public void SaveHungryCatsState()
    {
        if (HungryCatManager.Instance != null)
        {
            // With no HungryCatManager instance, the list keeps its previous value, which is empty
            // on a new object.
            hungryCatStateList = HungryCatManager.Instance.SaveCatsState();
        }
    }
}

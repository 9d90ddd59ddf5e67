/*
 * Holds the whole mutable state of one running level: the level definition, the cell and gem
 * lists, score, turns or time left, goal progress counters and pools of special gems waiting to
 * enter the board. Load builds the state from a LevelLibItem and the chosen start boosts in a
 * fixed order. RestoreFromSave overlays saved values on an instance that has already been loaded,
 * and CreateSave writes the same values back out. During play, callers ask GenerateNewGem for each
 * new gem, report collections through the Increase, Remove and Notify methods, and poll
 * CheckAllCondition, TestVictory and TestOutOfMoves. Listeners learn of changes through the public
 * Action fields, and Clear releases pooled gems and resets the per-level counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PFExtensions;
using UnityEngine;

/// <summary>
/// data class for whole level lib data and numeric level state
/// </summary>
public class LevelData
{
    /// <summary>
    /// Change notifications for listeners. The int versions pass the updated count or, for
    /// OnAddScore, the new total score.
    /// </summary>
    public System.Action<int> OnAddScore;
    public System.Action<int> OnMoveCountChange;
	public System.Action onDropDownCountChange;
	public System.Action onColorCollectedCountChange;
	public System.Action onBirdCollectedCountChange;
	public System.Action onTimerBombCollectedCountChange;
    public System.Action<int> onShellCountChange;
	public System.Action onChestTreasureCollectedCountChange;
	public System.Action onBurstBubblesCollectedCountChange;
    public System.Action<int> onIvyCollectedCountChange;
    public System.Action<int> onSnitchesCollectedCountChange;
    public System.Action<int> onFeedCatCollectedCountChange;
    public System.Action<int> onLineOfFiveCollectedCountChange;
    public System.Action<int> onLineOfFourHorCollectedCountChange;
    public System.Action<int> onLineOfFourVerCollectedCountChange;
    public System.Action<int> onFigureOfFiveCollectedCountChange;
    public System.Action<int> onMousesCollectedCountChange;
    public System.Action onBoostAsk;

	/// <summary>
	/// Pools of pregenerated special gems. The Pop methods take gems out and the Push methods put
	/// them back; a null pool means the loaded level never set up that kind.
	/// </summary>
	private List<GemData> coinsToGenerate;
	private List<GemData> clewsToGenerate;
    private GemData colorBombToGenerate;
    private List<GemData> runesToGenerate;
    private List<GemData> birdsToGenerate;
    private List<GemData> timerBombToGenerate;
    private List<GemData> fishToGenerate;
    
    /// <summary>
    /// Invite candidates, filled by LoadFrendsForInvite and appended to rather than replaced.
    /// </summary>
    public List<BaseFriendData> notAppFriendsForInvite = new List<BaseFriendData>();
    public List<BaseFriendData> friendsForInvite = new List<BaseFriendData>();
    /// <summary>
    /// Timestamp of the moment the countdown last started. Zero means the timer is stopped, and in
    /// that case GetLeftTime, StopTimer and CreateSave treat timeLeft as the exact time remaining.
    /// </summary>
    int timeLeftStamp;
    public BaseFriendData friendForInvite;

    /// <summary>
    /// When not null, gem generation picks colours from this list instead of levelLib.colors.
    /// SetProhibitedColor fills it with the level colours minus one.
    /// </summary>
    private List<int> altColors = null;

    private bool restrictionIsBoosted;
    int currentScore;
    /// <summary>
    /// Extra seconds from the pre-start time boost. LoadRestrictions adds them to timeLeft, so
    /// LoadStartBoosts has to run first.
    /// </summary>
    int prestartTimeBoost;

    /// <summary>
    /// Each pair is a count of turns since the last spawn plus a random threshold. GenerateNewGem
    /// spawns once the count reaches the threshold, then rolls a new threshold and zeroes the
    /// count.
    /// </summary>
    int runeAppearTurnsInterval;
    int nextRuneTurnsCount;
    int birdAppearTurnsInterval;
    int nextBirdTurnsCount;

    private IvyMechanicsLevelCondition ivyCondition;
    private ShellLevelCondition shellCondition;
    private GuideLevelCondition guideCondition;
    private ColorLevelCondition colorCondition;
    private BirdLevelCondition birdCondition;
    private ColorBirdLevelCondition colorBirdCondition;
    private TimerBombLevelCondition timerBombCondition;
    private ComboLevelCondition comboCondition;
    private ChestLevelCondition chestCondition;
    private BubbleLevelCondition burstBubbleCondition;
    public  SnitchesLevelCondition snitchCondition;
    public FeedCatLevelCondition feedCatCondition;
    public  MouseMechanicsLevelCondition mousesCondition;
    
    /// <summary>
    /// Share of turns still left, in percent, recalculated by DecrementTurnCount.
    /// </summary>
    private float _percentsToCompleteLevelWhileTurnType;
    
    /// <summary>
    /// Combo progress for the percent table. _comboConditions counts calls to OnComboCountChanged,
    /// and _totalComboConditions is the sum of all combo targets read in TryLoadComboCondition.
    /// </summary>
    private int _comboConditions;
    private int _totalComboConditions;

    /// <summary>
    /// Remaining amounts per id (colour, rune or bird colour). Each is built with new Dictionary,
    /// so decrementing it leaves the condition's own counts untouched.
    /// </summary>
    private Dictionary<int, int> colorCountsToCollect;
    private Dictionary<int, int> runeCountsToCollect;
    private Dictionary<int, int> colorBirdCountsToCollect;
    /// <summary>
    /// birdCountToCollect counts down as birds are removed; birdTotalCount keeps the starting
    /// amount for the progress calculations.
    /// </summary>
    private int birdCountToCollect;
    private int birdTotalCount;

    public bool helpAsked;
    public bool adsShowed;
    public bool boostAsked;
    public bool restrictionPanelWatchBtnShowed;

    /// <summary>
    /// timerBombs holds the bombs currently tracked with their countdowns; timerBombsDestroyed
    /// counts destroyed bombs toward the timer bomb goal.
    /// </summary>
    private int timerBombAppearTurnsInterval;
    private int timerBombsDestroyed;
    private List<GemData> timerBombs;
    private int nextTimerBombTurnsCount;

    public int turnsCount;
    public bool useBoost;
    public bool useTurns;

    public int totalLineOfFive;
    public int totalLineOfFourHor;
    public int totalLineOfFourVer;
    public int totalFigureOfFive;
    public int currentLineOfFive;
    public int currentLineOfFourHor;
    public int currentLineOfFourVer;
    public int currentFigureOfFive;

    public int currentChestTreasureCount;
    public int currentBurstBubbleCount;

    public bool hasEatingSnitches;
    public bool snitchesEatingFinished;
    public SnitchManager snitchManager;
    public List<GemData> snitches;

    public int shellStartCount;
    public AdditionalMovesWindowPrices additionalMovesWindowPrices;
    /// <summary>
    /// Shuffled treasure amounts, one entry per chest cell, built by GenerateTreasureCountList and
    /// carried through saves.
    /// </summary>
    public Stack<int> treasureCountStack;

    /// <summary>
    /// _levelConditionsDict maps each loaded condition type to its target amount and is filled by
    /// the TryLoad methods. _percentsLevelConditionComplete maps a condition type to a whole
    /// percentage written by the On...Changed methods and IncrementColorCollection.
    /// </summary>
    private Dictionary<int, int> _levelConditionsDict = new Dictionary<int, int>();
    private Dictionary<int, int> _percentsLevelConditionComplete = new Dictionary<int, int>();

    /// <summary>
    /// Creates empty cell and gem containers, so cells and gems are already usable before Load
    /// fills them.
    /// </summary>
    public LevelData()
    {
        cells = new CellListData();
        gems = new GemListData();
    }

    public LevelLibItem levelLib {get; private set;}
    public CellListData cells {get; private set;}
    public GemListData gems {get; private set;}

    public int turnLeftCount {get; private set;}
    public int timeLeft {get; private set;}

    public int score {get; private set;}

    public bool hasClewStartBoost {get; private set;}
    public bool hasCoinStartBoost {get; private set;}
    public int fishCountToCollect {get; private set;}

    public int IvyGoalCount {get; private set;}
    public int IvyCollectedCount {get; private set;}
    public int MousesCollectedCount { get; private set; }
    /// <summary>
    /// True when either invite list holds at least one friend.
    /// </summary>
    public bool HasFriendsForInvite => notAppFriendsForInvite.Count > 0 || friendsForInvite.Count > 0;
    public int TotalTurnsCount { get; private set; }

    public float PercentsLeftToLevelCompleteWhileTurnType
    {
        get { return _percentsToCompleteLevelWhileTurnType; }
        private set { _percentsToCompleteLevelWhileTurnType = value; }
    }

    public Dictionary<int, int> GetLevelConditionsDictionary()
    {
        return _levelConditionsDict;
    }
    
    #region Field conditions
    
    /// <summary>
    /// Each combo increment raises its counter, passes the new value to the matching listener and
    /// reruns CheckAllCondition. The boolean that CheckAllCondition returns is not used here.
    /// </summary>
    public void IncreaseCurrentLineOfFive()
    {
        currentLineOfFive++;
        if (onLineOfFiveCollectedCountChange != null)
            onLineOfFiveCollectedCountChange(currentLineOfFive);
        CheckAllCondition();
    }

    public void IncreaseCurrentLineOfFourHor()
    {
        currentLineOfFourHor++;
        if (onLineOfFourHorCollectedCountChange != null)
            onLineOfFourHorCollectedCountChange(currentLineOfFourHor);
        CheckAllCondition();
    }

    public void IncreaseCurrentLineOfFourVer()
    {
        currentLineOfFourVer++;
        if (onLineOfFourVerCollectedCountChange != null)
            onLineOfFourVerCollectedCountChange(currentLineOfFourVer);
        CheckAllCondition();
    }

    public void IncreaseCurrentFigureOfFive()
    {
        currentFigureOfFive++;
        if (onFigureOfFiveCollectedCountChange != null)
            onFigureOfFiveCollectedCountChange(currentFigureOfFive);
       CheckAllCondition();
    }

    /// <summary>
    /// Adds v treasures with the cap applied, then notifies and rechecks the goals. Example: target
    /// 10, current 8, v = 5 gives 10, not 13.
    /// </summary>
    public void IncreaseCurrentChestTreasureCount(int v)
    {
        SilentlyIncreaseCurrentChestTreasureCount(v);

        if (onChestTreasureCollectedCountChange != null)
            onChestTreasureCollectedCountChange();
        
       CheckAllCondition();
    }
    /// <summary>
    /// Notifies and rechecks without changing the count. It pairs with
    /// SilentlyIncreaseCurrentChestTreasureCount when several additions should produce a single
    /// notification.
    /// </summary>
    public void UpdateCurrentChestTreasureCount()
    {
        if (onChestTreasureCollectedCountChange != null)
            onChestTreasureCollectedCountChange();
        CheckAllCondition();
    }


    /// <summary>
    /// Adds without notifying and caps the count at GetChestTreasureTotalCount. That total is 0
    /// when the level has no chest condition, so any positive v then leaves the count at 0.
    /// </summary>
    public void SilentlyIncreaseCurrentChestTreasureCount(int v)
    {
        currentChestTreasureCount += v;
        if (currentChestTreasureCount > GetChestTreasureTotalCount())
            currentChestTreasureCount = GetChestTreasureTotalCount();
    }

    /// <summary>
    /// Uses the same cap as the chest count, and the count stays at 0 without a bubble condition.
    /// Unlike the chest method it only notifies and does not rerun CheckAllCondition.
    /// </summary>
    public void IncreaseCurrentBurstBubbleCount(int v)
    {
        currentBurstBubbleCount+= v;
        if (currentBurstBubbleCount > GetBurstBubbleTotalCount())
            currentBurstBubbleCount = GetBurstBubbleTotalCount();
        if (onBurstBubblesCollectedCountChange != null)
            onBurstBubblesCollectedCountChange();
    }

	public void UpdateCurrentBurstBubblesCount()
	{
		if (onBurstBubblesCollectedCountChange != null)
			onBurstBubblesCollectedCountChange();
	}	
    /// <summary>
    /// Target number of timer bombs to destroy, or 0 when the level has no timer bomb condition.
    /// </summary>
    public int TimerBombsToDestroy()
    {
        return (timerBombCondition != null) ? timerBombCondition.value : 0;
    }

    #region load from LevelLibItem or from save
    /// <summary>
    /// The order matters. levelLib is set first because the start boosts and condition loaders read
    /// its colours. LoadStartBoosts runs before LoadRestrictions so prestartTimeBoost is known.
    /// Cells load before the conditions and gems, and GenerateTreasureCountList needs both
    /// cells.startChestCount and the chest condition.
    /// </summary>
    public void Load(LevelLibItem level, List<int> startBoosts)
    {
        levelLib = level;
        // for snitches
        snitches = new List<GemData>();
        snitchManager = new SnitchManager();
        snitchManager.Init(this);

        score = 0;

        currentScore = 0;
        restrictionIsBoosted = false;

        // Unity's integer Random.Range excludes the upper bound. With a maximum interval of 5, the
        // first rune threshold is between 1 and 4 turns.
        nextRuneTurnsCount = UnityEngine.Random.Range(1, Controls.instance.runeAppearTurnsMaxInterval);
        runeAppearTurnsInterval = 0;
       
        nextBirdTurnsCount = UnityEngine.Random.Range(1, Controls.instance.birdAppearTurnsMaxInterval);
        birdAppearTurnsInterval = 0;

        nextTimerBombTurnsCount = UnityEngine.Random.Range(1, levelLib.timerBombMaxInterval);
        timerBombAppearTurnsInterval = 0;
        timerBombs = new List<GemData>();

        // Coin, clew and colour bomb pools are built here, before any board gems exist.
        LoadStartBoosts(startBoosts);

        cells.Load(level);
        LoadConditions();
        // gems.Load receives the whole object after the condition pools exist.
        gems.Load(this);
        
        LoadRestrictions(startBoosts);

        GenerateTreasureCountList();
        additionalMovesWindowPrices = new AdditionalMovesWindowPrices();
        
        LoadFrendsForInvite();
    }

    /// <summary>
    /// Passes a callback to UserData.IsOnVirality. When settings are synchronized, the callback
    /// initializes the virality friends and, on the platforms checked here, appends
    /// FriendsManager's non-app and app friends to the two invite lists. It then raises
    /// onBoostCountChange.
    /// </summary>
    public void LoadFrendsForInvite()
    {
        UserData.IsOnVirality(() => {
                if (SettingsManager.IsSynchronized())
                {
                    UserData.instance.InitializeViralityFriends(FriendsManager.nonAppFriendsList, FriendsManager.appFriendsList);

                    if (SettingsManager.IsPlatform("vk") || SettingsManager.IsPlatform("ok"))
                    {
                        notAppFriendsForInvite.AddRange(FriendsManager.nonAppFriendsList);
                        friendsForInvite.AddRange(FriendsManager.appFriendsList);
                    }
                    else
                    if (SettingsManager.IsPlatform(PlatformFB.name))
                    {
                        notAppFriendsForInvite.AddRange(FriendsManager.nonAppFriendsList);
                        friendsForInvite.AddRange(FriendsManager.appFriendsList);
                    }

                    if (UserData.instance.onBoostCountChange != null)
                        UserData.instance.onBoostCountChange();
                }
            }, null);
    }

    /// <summary>
    /// Prefers a random friend from the non-app list and falls back to the app list only when the
    /// non-app list is empty.
    /// </summary>
    public void TryLoadRandomFriendForInvite()
    {
        friendForInvite  = notAppFriendsForInvite.Count > 0 ? notAppFriendsForInvite.GetRandomElement() : friendsForInvite.GetRandomElement();
    }

    /// <summary>
    /// Looks up each boost id in the list, so the order of the list does not matter and a
    /// duplicated id has no extra effect.
    /// </summary>
    private void LoadStartBoosts(List<int> boosts)
    {
        if (boosts.IndexOf(BoostLibrary.ID_GENERATE_COIN) >= 0)
            LoadCoinGeneration();

        if (boosts.IndexOf(BoostLibrary.ID_GENERATE_CLEW) >= 0)
            LoadClewGeneration();
        
        if (boosts.IndexOf(BoostLibrary.ID_GENERATE_COLOR_BOMB) >= 0)
            LoadColorBombGeneration();

        if (boosts.IndexOf(BoostLibrary.ID_PRESTART_ADD_TIME_BOOST) >= 0)
            prestartTimeBoost = BoostLibrary.instance.GetItem(BoostLibrary.ID_PRESTART_ADD_TIME_BOOST).effectCounter;
    }

	/// <summary>
	/// Fills the coin pool with Controls.instance.coinGenerationCount coins and marks the start
	/// boost. GenerateNewGem hands these out one at a time, and only while no coin is on the board.
	/// </summary>
	public void LoadCoinGeneration()
	{
		hasCoinStartBoost = true;
		
		coinsToGenerate = new List<GemData>();
		for (int i = 0, max = Controls.instance.coinGenerationCount; i < max; i++)
		{
			GemData gem = new GemData();
			gem.LoadCoin();
			coinsToGenerate.Add(gem);
		}
	}

	/// <summary>
	/// Each clew gets a random colour from levelLib.colors, which is why Load assigns levelLib
	/// before the start boosts run.
	/// </summary>
	public void LoadClewGeneration()
	{
		hasClewStartBoost = true;
		
		clewsToGenerate = new List<GemData>();
		for (int i = 0, max = Controls.instance.clewGenerationCount; i < max; i++)
		{
			GemData gem = new GemData();
			gem.LoadClew(ColorLibrary.instance.GetItem(levelLib.colors.GetRandomElement()));
			clewsToGenerate.Add(gem);
		}
	}

	/// <summary>
	/// Only one colour bomb is held. GenerateNewGem hands it out on the next call that gets past
	/// the earlier spawn checks.
	/// </summary>
	public void LoadColorBombGeneration()
	{
		colorBombToGenerate = new GemData();
		colorBombToGenerate.LoadColorBomb();
	}

    /// <summary>
    /// TryLoadColorBirdCondition and TryLoadBirdCondition both assign birdsToGenerate, and the
    /// plain bird loader runs second.
    /// </summary>
    private void LoadConditions()
    {
        TryLoadShellCondition();
        TryLoadGuideCondition();
        TryLoadColorCondition();
        TryLoadColorBirdCondition();
        TryLoadBirdCondition();
        TryLoadTimerBombCondition();
        TryLoadComboCondition();
        TryLoadChestCondition();
        TryLoadBubbleCondition();
        TryLoadIvyCondition();
        TryLoadSnitchCondition();
        TryLoadFeedCatCondition();
        TryLoadMousesCondition();
    }

    /// <summary>
    /// Each TryLoad method looks up a condition by its number and keeps it only if it has the
    /// expected class, because the as cast yields null otherwise. It then records the target in
    /// _levelConditionsDict.
    /// </summary>
    private void TryLoadMousesCondition()
    {
        mousesCondition = levelLib.FindCondition(13) as MouseMechanicsLevelCondition;
        if (mousesCondition != null)
        {
            _levelConditionsDict.Add(mousesCondition.type, mousesCondition.count);
        }
    }
    
    private void TryLoadSnitchCondition()
    {
        snitchCondition = levelLib.FindCondition(16) as SnitchesLevelCondition;
        if (snitchCondition != null)
        {
            _levelConditionsDict.Add(snitchCondition.type, snitchCondition.count);
        }
    }

    private void TryLoadIvyCondition()
    {
        ivyCondition = levelLib.FindCondition(14) as IvyMechanicsLevelCondition;
        if (ivyCondition != null)
        {
            _levelConditionsDict.Add(ivyCondition.type, ivyCondition.count);
        }
    }

    /// <summary>
    /// A condition 17 of the destroy-all kind takes precedence over condition 2, and it is passed
    /// the level through loadLibDependentParams before use. Both kinds end up in shellCondition,
    /// and the dictionary key is the type of whichever object was chosen.
    /// </summary>
    private void TryLoadShellCondition()
    {
        var destroyAllShellCondition = levelLib.FindCondition(17) as DestroyAllShellLevelCondition; 
        var destroySelectedShellCondition = levelLib.FindCondition(2) as ShellLevelCondition;
        if (destroyAllShellCondition != null)
        {
            destroyAllShellCondition.loadLibDependentParams(levelLib);
            shellCondition = destroyAllShellCondition;
        }
        else
        {
            shellCondition = destroySelectedShellCondition;
        }
        
        if (shellCondition != null)
        {
            _levelConditionsDict.Add(shellCondition.type, shellCondition.value);
        }
    }

    private void TryLoadChestCondition()
    {
        chestCondition = levelLib.FindCondition(12) as ChestLevelCondition;
        if (chestCondition != null)
        {
            _levelConditionsDict.Add(chestCondition.type, chestCondition.value);
        }
    }

    private void TryLoadBubbleCondition()
    {
        burstBubbleCondition = levelLib.FindCondition(10) as BubbleLevelCondition;
        if (burstBubbleCondition != null)
        {
            _levelConditionsDict.Add(burstBubbleCondition.type, burstBubbleCondition.value);
        }
    }

    /// <summary>
    /// Creates one rune gem per required unit. Counts {A: 2, B: 1} give three runes and a recorded
    /// target of 3, and the shuffle makes the drop order random.
    /// </summary>
    private void TryLoadGuideCondition()
    {
        guideCondition = levelLib.FindCondition(1) as GuideLevelCondition;
        if (guideCondition == null)
            return;

        runesToGenerate = new List<GemData>();
        runeCountsToCollect = new Dictionary<int, int>(guideCondition.counts.GetDict());

        foreach (var key in guideCondition.counts.Keys)
        {
            var valueCount = guideCondition.counts.GetValue(key);
            for(int j = 0; j < valueCount; j++){
                GemData gem = new GemData();
                gem.LoadRune(GemLibrary.instance.GetItem(key));
                runesToGenerate.Add(gem);
            }
        }
        
        _levelConditionsDict.Add(guideCondition.type, guideCondition.counts.Values.Sum());
        runesToGenerate.Shuffle();
    }

    private void TryLoadColorCondition()
    {
        colorCondition = levelLib.FindCondition(3) as ColorLevelCondition;
        if (colorCondition != null)
        {
            colorCountsToCollect = new Dictionary<int, int>(colorCondition.counts.GetDict());
            _levelConditionsDict.Add(colorCondition.type, colorCondition.counts.Values.Sum());
        }
    }

    /// <summary>
    /// Creates birdCondition.value birds with random colours, taken from altColors if
    /// SetProhibitedColor has already set it. birdCountToCollect rises once per bird, so with a
    /// value of 4 it goes from the 0 that Clear leaves behind to 4. birdTotalCount then keeps that
    /// starting amount.
    /// </summary>
    private void TryLoadBirdCondition()
    {
        birdCondition = levelLib.FindCondition(5) as BirdLevelCondition;
        if (birdCondition == null)
            return;
        
        birdsToGenerate = new List<GemData>();
        for (int i = birdCondition.value; i > 0; i--)
        {
            int id = (altColors != null) ? altColors.GetRandomElement() : levelLib.colors.GetRandomElement();
            GemData gem = new GemData();
            gem.LoadBird(ColorLibrary.instance.GetItem(id));
            birdsToGenerate.Add(gem);
            birdCountToCollect++;
        }
        
        birdTotalCount = birdCountToCollect;
        _levelConditionsDict.Add(birdCondition.type, birdCondition.value);
        birdsToGenerate.Shuffle();
    }

    /// <summary>
    /// Each coloured bird takes the colour of its counts key. colorBirdCountsToCollect then tracks
    /// the remaining amount per colour.
    /// </summary>
    private void TryLoadColorBirdCondition()
    {
        colorBirdCondition = levelLib.FindCondition(4) as ColorBirdLevelCondition;
        if (colorBirdCondition == null) 
            return;
        
        birdsToGenerate = new List<GemData>();
        colorBirdCountsToCollect = new Dictionary<int, int>(colorBirdCondition.counts.GetDict());

        foreach (var key in colorBirdCondition.counts.Keys)
        {
            var valueCount = colorBirdCondition.counts.GetValue(key);
            for(int j = 0; j < valueCount; j++){
                GemData gem = new GemData();
                gem.LoadBird(ColorLibrary.instance.GetItem(key));
                birdsToGenerate.Add(gem);
            }
        }
        
        _levelConditionsDict.Add(colorBirdCondition.type, colorBirdCondition.value);
        birdsToGenerate.Shuffle();
    }

    /// <summary>
    /// Pool of value timer bombs with random colours, recorded under the condition type.
    /// </summary>
    private void TryLoadTimerBombCondition()
    {
        timerBombCondition = levelLib.FindCondition(7) as TimerBombLevelCondition;
        if (timerBombCondition == null)
            return;
        
        timerBombToGenerate = new List<GemData>();
        for (int i = timerBombCondition.value; i > 0; i--)
        {
            int id = (altColors != null) ? altColors.GetRandomElement() : levelLib.colors.GetRandomElement();
            GemData gem = new GemData();
            gem.LoadTimerBomb(ColorLibrary.instance.GetItem(id));
            timerBombToGenerate.Add(gem);
        }
        
        _levelConditionsDict.Add(timerBombCondition.type, timerBombCondition.value);
        timerBombToGenerate.Shuffle();
    }

    /// <summary>
    /// Reads the combo targets from levelLib.conditions.combo. comboType 0, 1, 2 and 3 set the
    /// figure-of-five, vertical line-of-four, horizontal line-of-four and line-of-five targets;
    /// other types are ignored. Example: entries 3:2 and 0:1 give totalLineOfFive 2,
    /// totalFigureOfFive 1 and _totalComboConditions 3.
    /// </summary>
    private void TryLoadComboCondition()
    {
        comboCondition = levelLib.FindCondition(8) as ComboLevelCondition;
        if (comboCondition == null)
            return;

        foreach (var condition in levelLib.conditions.combo)
        {
            switch (condition.comboType)
            {
                case 0:
                    totalFigureOfFive = condition.comboCount;
                    _totalComboConditions += totalFigureOfFive;
                    break;
                case 3:
                    totalLineOfFive = condition.comboCount;
                    _totalComboConditions += totalLineOfFive;
                    break;
                case 2:
                    totalLineOfFourHor = condition.comboCount;
                    _totalComboConditions += totalLineOfFourHor;
                    break;
                case 1:
                    totalLineOfFourVer = condition.comboCount;
                    _totalComboConditions += totalLineOfFourVer;
                    break;
            }
        }
        
        _levelConditionsDict.Add(comboCondition.type, comboCondition.GetTotalCount());
    }

    /// <summary>
    /// Creates one fish per unit of GetTotalCount, and fishCountToCollect rises in step, so after
    /// loading from 0 it equals that total.
    /// </summary>
    private void TryLoadFeedCatCondition()
    {
        feedCatCondition = levelLib.FindCondition(11) as FeedCatLevelCondition;

        if (feedCatCondition == null)
            return;
        
        fishToGenerate = new List<GemData>();
        var fishCount = feedCatCondition.GetTotalCount();
        for (int i = fishCount; i > 0; i--)
        {
            int id = (altColors != null) ? altColors.GetRandomElement() : levelLib.colors.GetRandomElement();
            GemData gem = new GemData();
            gem.loadFish(ColorLibrary.instance.GetItem(id));
            fishToGenerate.Add(gem);
            fishCountToCollect++;
        }
        
        _levelConditionsDict.Add(feedCatCondition.type, feedCatCondition.GetTotalCount());
        fishToGenerate.Shuffle();
    }

    /// <summary>
    /// The restriction boost variable is overwritten, so if both stuck-friend boosts are present
    /// the later one in the list wins. Turn levels get restriction value + buffTurnsBonus + boost
    /// in both turnLeftCount and TotalTurnsCount; for example 20 + 3 + 5 = 28. Time levels also add
    /// prestartTimeBoost, and the timer stays stopped (stamp 0) until StartTimer.
    /// </summary>
    private void LoadRestrictions(List<int> startBoosts)
    {
        int prestartRestrictionBoost = 0;
        foreach (var boostId in startBoosts)
        {
            if (boostId == BoostLibrary.ID_ADDITIONAL_TURNS_FOR_STUCK_FRIEND)
            {
                prestartRestrictionBoost = BoostLibrary.instance.GetItem(BoostLibrary.ID_ADDITIONAL_TURNS_FOR_STUCK_FRIEND).effectCounter;
            }
            if (boostId == BoostLibrary.ID_ADDITIONAL_TIME_FOR_STUCK_FRIEND)
            {
                prestartRestrictionBoost = BoostLibrary.instance.GetItem(BoostLibrary.ID_ADDITIONAL_TIME_FOR_STUCK_FRIEND).effectCounter;
            }
        }

        if (levelLib.restriction.isTurnType)
        {
            turnLeftCount = levelLib.restriction.value + UserData.instance.buffTurnsBonus + prestartRestrictionBoost;
            TotalTurnsCount = levelLib.restriction.value + UserData.instance.buffTurnsBonus + prestartRestrictionBoost;
        }
        else
        {
            timeLeft = levelLib.restriction.value + prestartTimeBoost + UserData.instance.buffTurnsBonus + prestartRestrictionBoost;
            timeLeftStamp = 0;
        }
    }
    #endregion
    
	#endregion

    /// <summary>
    /// Adds delta to score and, unless notDispatch is set, passes the new total to OnAddScore.
    /// </summary>
    public void AddScore(int delta, bool notDispatch = false)
    {
        score += delta;
        if (!notDispatch)
            OnAddScore(score);
    }

    /// <summary>
    /// Turns never drop below 0. Example: with 30 total turns and 12 left after the decrement, the
    /// percentage is 40. TotalTurnsCount does not change after Load, so turns from ForcedAddTurns
    /// can push the figure above 100.
    /// </summary>
    public void DecrementTurnCount(int delta = 1)
    {
        turnLeftCount = Mathf.Max(0, turnLeftCount - delta);
        PercentsLeftToLevelCompleteWhileTurnType = turnLeftCount / (float) TotalTurnsCount * 100;

        if (OnMoveCountChange != null)
            OnMoveCountChange(turnLeftCount);
    }

    /// <summary>
    /// Advances the rune counter once for each type 1 condition and the bird counter once for each
    /// type 4 or 5 condition. The timer bomb counter advances whenever the level has timer bombs.
    /// </summary>
    public void IncrementAppearInterval()
    {	
        foreach(BaseLevelCondition condition in levelLib.conditions.allConditions){
            if (condition.type == 1)
            {
                runeAppearTurnsInterval++;
            }
            else if (condition.type == 4 || condition.type == 5)
            {
                birdAppearTurnsInterval++;
            }
        }
        if (hasTimerBombs)
        {
            timerBombAppearTurnsInterval++;
        }
    }
	
    /// <summary>
    /// Ignores colours that are not in the goal or are already at 0. The stored figure is remaining
    /// over total. Example: a goal of red 5 and blue 5 with 3 reds collected stores 7 / 10, which
    /// is 70.
    /// </summary>
    public void IncrementColorCollection(ColorLibItem color)
    {	
        if(colorCondition == null)
            return;
        
        var count = 0;
        colorCountsToCollect.TryGetValue(color.id, out count);
        if (count > 0)
        {
            colorCountsToCollect[color.id] = count - 1;
            float progressInPercents = (colorCountsToCollect.Values.Sum() / (float) colorCondition.counts.Values.Sum()) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(colorCondition.type))
                _percentsLevelConditionComplete[colorCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(colorCondition.type, (int) progressInPercents);
            
            if (onColorCollectedCountChange != null)
                onColorCollectedCountChange();
        }
    }

    /// <summary>
    /// True only when a rune pool exists and still holds gems.
    /// </summary>
    public bool hasRunesForGeneration
    {
        get { return runesToGenerate != null && runesToGenerate.Count > 0; }
    }

    /// <summary>
    /// GenerateNewGem checks hasRunesForGeneration before calling this.
    /// </summary>
    public GemData PopRuneForGeneration()
    {
        return runesToGenerate.Pop();
    }

    public void PushRuneForGeneration(GemData gem)
    {
        runesToGenerate.Add(gem);
    }

    /// <summary>
    /// lazy birds mode
    /// </summary>
    public bool hasBirdForGeneration
    {
        get { return birdsToGenerate != null && birdsToGenerate.Count > 0; }
    }
    /// <summary>
    /// lazy bombs mode
    /// </summary>
    public bool hasTimerBombForGeneration
    {
        get { return timerBombToGenerate != null && timerBombToGenerate.Count > 0; }
    }

    /// <summary>
    /// pregen birds mode
    /// </summary>
    public bool needBirdContentGeneration => levelLib.FindCondition(5) != null || levelLib.FindCondition(4) != null ;

    /// <summary>
    /// pregen bombs mode
    /// </summary>
    public bool needTimerBombsContentGeneration => hasTimerBombs;

    public int TimerBombsDestroyed => timerBombsDestroyed;


    /// <summary>
    /// Returns the first tracked bomb whose countdown is at or below 0, or null when there is none.
    /// </summary>
    public GemData getAnyExpiredTimerBomb()
    {
        if (timerBombs == null)
            return null;
        
        foreach (var item in timerBombs)
        {
            if (item.turnsTillExplosion <= 0)
                return item;
        }

        return null;
    }

    /// <summary>
    /// Resets every tracked bomb to levelLib.timerBombTurnsCount.
    /// </summary>
    public void restoreTimerBombs()
    {
        if (timerBombs == null)
            return;
        
        foreach (var item in timerBombs)
        {
            item.turnsTillExplosion = levelLib.timerBombTurnsCount;
        }
    }

    /// <summary>
    /// Rebuilds the snitch list by scanning the restored board gems with GemLibrary.IsSnitchItem,
    /// so gems.RestoreFromSave must run first.
    /// </summary>
    private void RestoreSnitchList(LevelDataSaver save)
    {
        snitches = new List<GemData>();

        for (int i = 0; i < gems.list.Count; i++) {
            if (GemLibrary.instance.IsSnitchItem(gems.list[i].libItem)) {
                snitches.Add(gems.list[i]);
            }
        }
    }

    /// <summary>
    /// Needs a timer bomb condition. TestTimerBombGoalDone gives the same answer and returns true
    /// when the condition is null.
    /// </summary>
    public bool chekTimerBombConditionDone()
    {
        return timerBombsDestroyed >= timerBombCondition.value;
    }

    /// <summary>
    /// lazy birds mode
    /// </summary>
    public GemData PopBirdForGeneration()
    {
        return birdsToGenerate.Pop();
    }
    /// <summary>
    /// lazy bombs mode
    /// </summary>
    public GemData PopTimerBombForGeneration()
    {
        var id = (altColors != null) ? altColors.GetRandomElement() : levelLib.colors.GetRandomElement();
        return PopTimerBombForGenerationByColor(ColorLibrary.instance.GetItem(id));
    }

    public void PushBirdForGeneration(GemData gem)
    {
        birdsToGenerate.Add(gem);
    }

    /// <summary>
    /// pregen bombs mode
    /// </summary>
    public void PushTimerBombForGeneration(GemData gem)
    {
        var index = timerBombs.IndexOf(gem);

        // pregenerate mechanics
        timerBombs.RemoveAt(index);

        gem.Cleanup();
    }

    /// <summary>
    /// bomb set to NotificationMarker
    /// </summary>
    public void onTimerBombTransformedOut(GemData gem)
    {
        timerBombs.RemoveAt(timerBombs.IndexOf(gem));
        notifyTimerBombIsDestroyed();
    }
    /// <summary>
    /// pregen bombs mode
    /// </summary>
    public List<GemData> TimerBombs
    {
        get { return timerBombs;  }
        set { timerBombs = value; }
    }

    /// <summary>
    /// pregen bombs mode
    /// </summary>
    public void DecrementTimerBombsTurns(int delta = 1)
    {
        if (timerBombs == null)
            return;

        foreach(var bomb in timerBombs)
        {
            if (!bomb.cell.HasDirt)
            {
                if (!bomb.skipTurnsDecrement)
                    bomb.turnsTillExplosion -= delta;
                else
                    bomb.skipTurnsDecrement = false;
            }
        }
    }

    /// <summary>
    /// Resets all countdowns and then refreshes PlayPanel's bomb display with the TimerBombs of
    /// PlayPanel.instance.level.
    /// </summary>
    public void ResetTimerBombsTurns()
    {
        if (timerBombs == null)
            return;

        foreach (var bomb in timerBombs)
        {
            bomb.turnsTillExplosion = levelLib.timerBombTurnsCount;
        }

        PlayPanel.instance.updateTimerBombs(PlayPanel.instance.level.TimerBombs);
    }

    /// <summary>
    /// Has the same test as getAnyExpiredTimerBomb, but answers only whether such a bomb exists.
    /// </summary>
    public bool hasExpiredTimerBombs()
    {
        if (timerBombs == null)
            return false;
        
		foreach(var bomb in timerBombs)
        {
			if (bomb.turnsTillExplosion <= 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Counts a destroyed bomb and notifies listeners. It does not change timerBombs.
    /// </summary>
    public void notifyTimerBombIsDestroyed()
	{
        timerBombsDestroyed++;
	    if (onTimerBombCollectedCountChange != null)
		    onTimerBombCollectedCountChange();
	}

    /// <summary>
    /// Searches from the end for a bird whose colour is the same ColorLibItem instance. If none
    /// matches and condition 5 exists, it takes any bird and recolours it. With only the
    /// coloured-bird condition it returns null.
    /// </summary>
    public GemData PopBirdForGenerationByColor(ColorLibItem color)
    {
        GemData gem = null;

        for(int i = birdsToGenerate.Count - 1; i>= 0; i--)
        {
            if (birdsToGenerate[i].color == color) {
                gem = birdsToGenerate[i];
                break;
            }
        }

        if (gem != null) {
            birdsToGenerate.Remove(gem);
        }
        else
        if (levelLib.FindCondition(5) != null)
        {
            gem = birdsToGenerate.Pop();
            gem.ChangeColor(color);
        }

        return gem;
    }

    /// <summary>
    /// Searches from the end for a rune with the given library id and removes it, or returns null
    /// when none matches.
    /// </summary>
    public GemData PopRuneForGenerationByID(int gemID)
    {
        GemData gem = null;

        for(int i = runesToGenerate.Count - 1; i >= 0; i--)
        {
            if (runesToGenerate[i].libItem.id == gemID) {
                gem = runesToGenerate[i];
                break;
            }
        }

        if (gem != null)
        {
            runesToGenerate.Remove(gem);
        }

        return gem;
    }

	public bool hasCoinsForGeneration
	{
		get { return coinsToGenerate != null && coinsToGenerate.Count > 0; }
	}

	public GemData PopCoinForGeneration()
	{
		return coinsToGenerate.Pop();
	}

	public void PushCoinForGeneration(GemData gem)
	{
		coinsToGenerate.Add(gem);
	}

	public bool hasClewForGeneration
	{
		get { return clewsToGenerate != null && clewsToGenerate.Count > 0; }
	}

	public GemData PopClewForGeneration()
	{
		return clewsToGenerate.Pop();
	}

	public void PushClewForGeneration(GemData gem)
	{
		clewsToGenerate.Add(gem);
	}

	/// <summary>
	/// A non-null slot means the single colour bomb is still waiting to be handed out.
	/// </summary>
	public bool hasColorBombsForGeneration
	{
		get { return colorBombToGenerate != null; }
	}

	/// <summary>
	/// True when the level flag, a movable garbage generator or a start position on the cells calls
	/// for movable garbage.
	/// </summary>
	public bool hasMovableGarbage
	{
		get { return levelLib.isGenerateMovableGarbage || levelLib.HasGeneratorID(LevelLibItem.ID_MOVABLE_GARBAGE_GENERATOR) || cells.hasMovableGarbageStartPosition; }
	}

	public bool hasAntilineGarbage
	{
		get { return levelLib.HasGeneratorID(LevelLibItem.ID_ANTILINE_GARBAGE_GENERATOR) || cells.hasAntilineGarbageStartPosition; }
	}

	public bool hasBubblesGenerator
	{
		get { return levelLib.HasGeneratorID(LevelLibItem.ID_BUBBLE_GENERATOR); }
	}
	
	public bool hasIvy	{
		get => cells.hasIvy;
		set => cells.hasIvy = value;
	}

    /// <summary>
    /// The getter combines four sources, but the setter only writes cells.hasSnitch, so setting
    /// false can still read back true.
    /// </summary>
    public bool HasSnitch {
		get => gems.HasSnitches || cells.hasSnitch || cells.hasSnitchGenerator || snitchManager.HasSnitches;
		set => cells.hasSnitch = value;
    }
	
	public bool HasSnitchGenerator {
		get => cells.hasSnitchGenerator;
		set => cells.hasSnitchGenerator = value;
    }

    /// <summary>
    /// Hands out the single colour bomb and empties the slot, so later calls return null until a
    /// bomb is pushed back.
    /// </summary>
    public GemData PopColorBombForGeneration()
	{
		var gem = colorBombToGenerate;
		colorBombToGenerate = null;
		return gem;
	}

	public void PushColorBombForGeneration(GemData gem)
	{
		colorBombToGenerate = gem;
	}

	/// <summary>
	/// Remaining time is timeLeft minus the seconds since the stamp, with a floor of 0; a stamp of
	/// 0 counts as no time elapsed. Example: timeLeft 60, started at 1000, asked at 1025 gives 35.
	/// Rounding up has no effect because the value is already whole.
	/// </summary>
	public int GetLeftTime(int stamp)
	{
		int delta = Mathf.Max(0, timeLeft - ((timeLeftStamp == 0) ? 0 : stamp - timeLeftStamp));
		return Mathf.CeilToInt(delta);
	}

	/// <summary>
	/// Example: 60 seconds started at 1000 and a call at 1050 leave 10, and count 15 makes timeLeft
	/// 25 with a new stamp of 1050. If time has run out and allowRestartTimer is false, nothing is
	/// added. If the timer is stopped and allowRestartTimer is false, the stamp stays 0 and the
	/// added time waits for StartTimer.
	/// </summary>
	public void ForcedAddTime(int count, bool allowRestartTimer = false)
	{
		int currentTimeStamp = PFExtension.GetTimestamp();
		int delta = Mathf.Max(0, timeLeft - ((timeLeftStamp == 0) ? 0 : currentTimeStamp - timeLeftStamp));
		
		if(delta == 0 && !allowRestartTimer)
			return;
		timeLeft = delta + count;

		if (timeLeftStamp != 0 || allowRestartTimer)
			timeLeftStamp = currentTimeStamp;

		// Refreshes the panel found in the scene, so its shown time matches the new timeLeft.
		RestrictionPanelController rpc = GameObject.FindObjectOfType<RestrictionPanelController>();
		rpc.ForcedUpdateTime();
	}

	/// <summary>
	/// The rune's library id must be a key of runeCountsToCollect, because the indexer throws
	/// KeyNotFoundException otherwise. The remaining count stops at 0, and the gem is removed from
	/// the board list before listeners are notified.
	/// </summary>
	public void RemoveRuneGem(GemData gem)
	{
		var total = runeCountsToCollect[gem.libItem.id];
		if (total > 0)
		{
			runeCountsToCollect[gem.libItem.id] = total - 1;
		}

		gems.RemoveGem(gem);
		
        if (onDropDownCountChange != null)
			onDropDownCountChange();
	}

	/// <summary>
	/// With a coloured-bird goal the gem's colour must be a key of the per-colour counts; otherwise
	/// the plain counter is lowered. In both cases the count stops at 0, listeners hear of it
	/// before the gem leaves the board list, and OnBirdCollectedChanged is not called from here.
	/// </summary>
	public void RemoveBirdGem(GemData gem)
	{
        if (colorBirdCondition != null) {
		    var total = colorBirdCountsToCollect[gem.color.id];
		    if (total > 0) {
			    colorBirdCountsToCollect[gem.color.id] = total - 1;
		    }
        }
        else
        if (birdCountToCollect > 0) {
            birdCountToCollect--;
        }

        if (onBirdCollectedCountChange != null)
            onBirdCollectedCountChange();

        gems.RemoveGem(gem);
	}

    /// <summary>
    /// Lowers the remaining fish count, stopping at 0, and removes the gem. Listeners get the
    /// collected amount as condition value minus the remaining count.
    /// </summary>
    public void RemoveFishGem(GemData gem)
    {
        if (fishCountToCollect > 0) {
            fishCountToCollect--;
        }
        gems.RemoveGem(gem);
        if (onFeedCatCollectedCountChange != null && feedCatCondition != null)
            onFeedCatCollectedCountChange(feedCatCondition.value - fishCountToCollect);
    }

	/// <summary>
	/// Returns exactly one gem per call and checks the options in a fixed priority. The order is
	/// bird, rune, timer bomb, coin, clew, colour bomb, movable garbage, antiline garbage and fish,
	/// with a plain gem as the fallback. All three turn counters are compared up front, so when a
	/// bird wins, a due rune waits for a later call and its counter keeps growing.
	/// </summary>
	public GemData GenerateNewGem()
	{
	    var canGenerateRune = runeAppearTurnsInterval >= nextRuneTurnsCount;
	    var canGenerateBird = birdAppearTurnsInterval >= nextBirdTurnsCount;
	    var canGenerateTimerBomb = timerBombAppearTurnsInterval >= nextTimerBombTurnsCount;
	    
	    
	    if (hasBirdForGeneration && canGenerateBird)
	    {
	        nextBirdTurnsCount = UnityEngine.Random.Range(1, Controls.instance.birdAppearTurnsMaxInterval);
	        birdAppearTurnsInterval = 0;
	        return PopBirdForGeneration();
	    }
	    
	    if (hasRunesForGeneration && canGenerateRune)
	    {
	        nextRuneTurnsCount = UnityEngine.Random.Range(1, Controls.instance.runeAppearTurnsMaxInterval);
	        runeAppearTurnsInterval = 0;
	        return PopRuneForGeneration();
	    }

	    // Timer bombs depend on levelLib.generateTimerBombs and not on a pool. The new bomb is
	    // flagged so that the next DecrementTimerBombsTurns leaves its countdown alone.
	    if (levelLib.generateTimerBombs && canGenerateTimerBomb)
        {
	        nextTimerBombTurnsCount = UnityEngine.Random.Range(1, levelLib.timerBombMaxInterval);
	        timerBombAppearTurnsInterval = 0;
            var gem = PopTimerBombForGeneration();
            gem.skipTurnsDecrement = true;
            gem.skipNextturnsTillExplosionUpdate = true;
            gem.isPregenerated = false;
            return gem;
        }

		// Coins and clews are released only while none of that kind is on the board, so at most
		// one of each comes from the pools at a time.
		if (hasCoinsForGeneration && gems.coinCount == 0)
		{
			return PopCoinForGeneration();
		}
		
		if (hasClewForGeneration && gems.clewCount == 0)
		{
			return PopClewForGeneration();
		}

		if (hasColorBombsForGeneration)
		{
            return PopColorBombForGeneration();
		}

		// -- MOVABLE GARBAGE GENERATOR ---- 
        if (Controls.instance.GenerateMovableGarbageGenerationDecision()) {
		    if (levelLib.HasGeneratorID(LevelLibItem.ID_MOVABLE_GARBAGE_GENERATOR) || levelLib.isGenerateMovableGarbage) {
		        GemData gem = new GemData();
		        gem.LoadMovableGarbage();
		        return gem;
		    }
		}
		if (Controls.instance.GenerateAntilineGarbageGenerationDecision()) {
			if (levelLib.HasGeneratorID(LevelLibItem.ID_ANTILINE_GARBAGE_GENERATOR)) {
				GemData gem = new GemData();
				gem.LoadAntilineGarbage();
				return gem;
			}
		}

		if (Controls.instance.GenerateFishGenerationDecision() && HasFishForGeneration)
        {
            return PopFishForGeneration();
        }
		
		GemData gem1 = new GemData();
        
		// A plain gem takes a random colour from altColors when set, otherwise from the level
		// colours.
		var id = (altColors != null) ? altColors.GetRandomElement() : levelLib.colors.GetRandomElement();
        
		// Only time-limited levels can produce extra-time gems, and Controls decides each time.
		bool isExtraTime = true;
		if (levelLib.restriction.isTurnType)
		{
			isExtraTime = false;
		}
		else
		{
			isExtraTime = Controls.instance.GenerateExtraTimeGenerationDecision();
		}
        
		gem1.LoadSimple(ColorLibrary.instance.GetItem(id), isExtraTime);
        
		return gem1;
	}
    
	/// <summary>
	/// Stays stopped while PlayPanel.isFreezeTime is set, so frozen time is not counted.
	/// </summary>
	public void StartTimer()
	{
        if (!PlayPanel.isFreezeTime)
			timeLeftStamp = PFExtension.GetTimestamp();
	}

	/// <summary>
	/// Folds the elapsed seconds into timeLeft and zeroes the stamp. Example: 40 seconds started at
	/// 500 and stopped at 512 leave timeLeft 28.
	/// </summary>
	public void StopTimer()
	{
		timeLeft = Mathf.Max(0, timeLeft - ((timeLeftStamp == 0) ? 0 : PFExtension.GetTimestamp() - timeLeftStamp));
		timeLeftStamp = 0;
	}

    /// <summary>
    /// A level with no conditions counts as complete only once its moves or time run out; otherwise
    /// every goal must be met.
    /// </summary>
    public bool TestConditionComplete(int stamp)
    {
        if (levelLib.conditions.allConditions.Count == 0)
        {
            return TestOutOfMoves(stamp);
        }

        return CheckAllCondition();
    }

    /// <summary>
    /// ANDs the goals of all loaded conditions, so with none loaded it returns true. Because of
    /// &amp;&amp;, once one goal fails the later tests are not evaluated.
    /// </summary>
    public bool CheckAllCondition()
    {
        var goalDone = true;
        
        if (shellCondition != null)
            goalDone = goalDone && TestShellGoalDone();
        if (guideCondition != null)
            goalDone = goalDone && TestGuideGoalDone();
        if (colorCondition != null)
            goalDone = goalDone && TestColorConditionComplete();
        if (birdCondition != null)
            goalDone = goalDone && TestBirdGoalDone();
        if (colorBirdCondition != null)
            goalDone = goalDone && TestColorBirdGoalDone();
        if (timerBombCondition != null)
            goalDone = goalDone && TestTimerBombGoalDone();
        if (chestCondition != null)
            goalDone = goalDone && TestChestTreasureGoalDone();
        if (burstBubbleCondition != null)
            goalDone = goalDone && TestBurstBubblesGoalDone();
        if (comboCondition != null)
        {
            // Combo types without a target keep a total of 0 and pass, since 0 >= 0.
            goalDone = goalDone && TestLineOfFiveGoalDone();
            goalDone = goalDone && TestLineOfFourHorGoalDone();
            goalDone = goalDone && TestLineOfFourVerGoalDone();
            goalDone = goalDone && TestFigureOfFiveGoalDone();
        }
        if (ivyCondition != null)
            goalDone = goalDone && TestIvyGoalDone();
        if (snitchCondition != null)
            goalDone = goalDone && snitchManager.TestSnitchGoalDone();
        if (feedCatCondition != null)
            goalDone = goalDone && TestFeedCatGoalDone();
        if (mousesCondition != null)
            goalDone = goalDone && TestMousesGoalDone();

        return goalDone;
    }

    /// <summary>
    /// True when the level generates timer bombs or the cells or gems have start positions for
    /// them.
    /// </summary>
    public bool hasTimerBombs
    {
        get { return levelLib.generateTimerBombs || cells.hasTimerBombsStartPositions || gems.hasTimerBombsStartPositions; }
    }

    /// <summary>
    /// Each of these indexers throws KeyNotFoundException when the id is not part of that goal.
    /// </summary>
    public int GetRuneCountToCollect(GemLibItem gem)
    {
        return runeCountsToCollect[gem.id];
    }

    public void SetRuneCountToCollect(GemLibItem gem, int value)
    {
        runeCountsToCollect[gem.id] = value;
    }

    public int GetTotalRuneCountToCollect()
    {
        return GetTotalCollectedCount(runeCountsToCollect);
    }
    
    public int GetColorCountToCollect(ColorLibItem color)
    {
        return colorCountsToCollect[color.id];
    }

    public int GetTotalColorCountToCollect()
    {
        return GetTotalCollectedCount(colorCountsToCollect);
    }
    public int GetColorBirdCountToCollect(ColorLibItem color)
    {
        return colorBirdCountsToCollect[color.id];
    }

    public bool HasFishForGeneration
    {
        get { return fishToGenerate != null && fishToGenerate.Count > 0; }
    }
    
    public GemData PopFishForGeneration()
    {
        return fishToGenerate.Pop();
    }
    
    public void PushFishForGeneration(GemData gem)
    {
        fishToGenerate.Add(gem);
    }

    public int GetTotalColorBirdCountToCollect()
    {
        return GetTotalCollectedCount(colorBirdCountsToCollect);
    }

    /// <summary>
    /// Returns true when the level has no timer bomb condition.
    /// </summary>
    public bool TestTimerBombGoalDone()
    {
        return (timerBombCondition == null || timerBombsDestroyed >= timerBombCondition.value);
    }

    public bool TestLineOfFiveGoalDone()
    {
        return currentLineOfFive >= totalLineOfFive;
    }

    public bool TestLineOfFourHorGoalDone()
    {
        return currentLineOfFourHor >= totalLineOfFourHor;
    }

    public bool TestLineOfFourVerGoalDone()
    {
        return currentLineOfFourVer >= totalLineOfFourVer;
    }

    public bool TestFigureOfFiveGoalDone()
    {
        return currentFigureOfFive >= totalFigureOfFive;
    }

    /// <summary>
    /// Returns true when the level has no chest condition.
    /// </summary>
    public bool TestChestTreasureGoalDone()
    {
        return (chestCondition == null || currentChestTreasureCount >= chestCondition.GetTotalCount());
    }

    public bool TestBurstBubblesGoalDone() {
        return (burstBubbleCondition == null || BurstBubbleCountRemainsToGoal()<=0);
    }

    /// <summary>
    /// Needs a bubble condition. The result is negative once more bubbles burst than required, and
    /// TestBurstBubblesGoalDone counts that as done.
    /// </summary>
    public int BurstBubbleCountRemainsToGoal() {
        return burstBubbleCondition.GetTotalCount()-currentBurstBubbleCount;
    }

    /// <summary>
    /// Also returns true for levels without fish, because the counter stays at 0.
    /// </summary>
    public bool TestFeedCatGoalDone()
    {
        return fishCountToCollect == 0;
    }

    public int GetChestTreasureTotalCount()
    {
        if (chestCondition != null)
        {
            return chestCondition.GetTotalCount();
        }

        return 0;
    }

    public int GetBurstBubbleTotalCount()
    {
        if (burstBubbleCondition != null)
        {
            return burstBubbleCondition.GetTotalCount();
        }

        return 0;
    }

    /// <summary>
    /// Needs a timer bomb condition. The result goes negative once more bombs are destroyed than
    /// required.
    /// </summary>
    public int CalculateTimerBombRemainingCount() {
        return timerBombCondition.value - timerBombsDestroyed;
    }

    /// <summary>
    /// Creates a bomb with the full countdown and adds it to timerBombs, so callers get a bomb that
    /// is already tracked.
    /// </summary>
    public GemData PopTimerBombForGenerationByColor(ColorLibItem color) {
        GemData gem = new GemData();
        gem.LoadTimerBomb(color);
        gem.turnsTillExplosion = levelLib.timerBombTurnsCount;
        timerBombs.Add(gem);
        return gem;
    }

    public bool CheckOutOfTurns()
    {
        return TestOutOfTurns();
    }
    
    /// <summary>
    /// Tests for exactly 0, which DecrementTurnCount reaches because of its floor.
    /// </summary>
    private bool TestOutOfTurns()
    {
        return turnLeftCount == 0;
    }

    public bool CheckOutOfMoves(int stamp)
    {
        return TestOutOfMoves(stamp);
    }
    
    /// <summary>
    /// An empty dictionary counts as complete.
    /// </summary>
    public bool TestColorConditionComplete()
    {
        foreach (var element in colorCountsToCollect.Values)
        {
            if (element > 0)
            {
                return false;
            }
        }
        return true;
    }

    public int CalculateColorRemainingCount()
    {
        var remainsCount = 0;
        foreach (var element in colorCountsToCollect.Values)
        {
            remainsCount += element;
        }

        return remainsCount;
    }

    /// <summary>
    /// Sums the values of any dictionary. Given one of the remaining-count dictionaries, it returns
    /// the amount still to collect.
    /// </summary>
    public int GetTotalCollectedCount(Dictionary<int, int> dict)
    {
        var count = 0;
        foreach (var element in dict.Values)
        {
            count += element;
        }
        
        return count;
    }

    /// <summary>
    /// The score goal is the first grading threshold, and IsAllStars checks the last one.
    /// </summary>
    public bool TestScoreGoalDone()
    {
        return score >= levelLib.gradingPoints[0];
    }

    public bool IsAllStars()
    {
        return score >= levelLib.gradingPoints[levelLib.gradingPoints.Count - 1];
    }

    /// <summary>
    /// Turn levels notify listeners; time levels only zero timeLeft, and GetLeftTime then floors at
    /// 0 whatever the stamp holds.
    /// </summary>
    public void SetCounterToZero()
    {
        if (levelLib.restriction.isTurnType)
        {
            turnLeftCount = 0;

            if (OnMoveCountChange != null)
                OnMoveCountChange(turnLeftCount);
        }
        else
        {
            timeLeft = 0;
        }
    }
    
    /// <summary>
    /// Turn levels check the turns left; time levels check the remaining time at the given stamp.
    /// </summary>
    private bool TestOutOfMoves(int stamp)
    {
        if (levelLib.restriction.isTurnType)
        {
            return turnLeftCount == 0;
        }

        return GetLeftTime(stamp) == 0;
    }

    /// <summary>
    /// Victory needs both the goals, as judged by TestConditionComplete, and the first score
    /// threshold.
    /// </summary>
    public bool TestVictory(int stamp)
    {
        return TestConditionComplete(stamp) && TestScoreGoalDone();
    }

    /// <summary>
    /// Needs a prior Load of the same level, because the pools, conditions and snitchManager it
    /// writes into are created there. Time levels restart the countdown immediately with a fresh
    /// stamp. Cells and gems are restored before RestoreSnitchList scans the gems, and
    /// RestoreConditions runs last so its notifications see the final state, after which callback
    /// is invoked.
    /// </summary>
    public void RestoreFromSave(LevelDataSaver save, Action callback)
    {
        score = save.score;
        currentScore = save.currentScore;
       
        restrictionIsBoosted = save.restrictionIsBoosted;

        nextRuneTurnsCount = save.nextRuneTurnsCount;
        runeAppearTurnsInterval = save.runeAppearTurnsInterval;
        nextBirdTurnsCount = save.nextBirdTurnsCount;
        birdAppearTurnsInterval = save.birdAppearTurnsInterval;

        timerBombAppearTurnsInterval = save.timerBombAppearTurnsInterval;
        timerBombsDestroyed = save.timerBombDestroed;

        hasEatingSnitches = save.hasEatingSnitches;
        snitchesEatingFinished = save.snitchesEatingFinished;

        snitchManager.destroyed = save.destroyedSnitchesCount;
        MousesCollectedCount = save.mousesCollectedCount;
        snitchManager.alive = save.aliveSnitchesCount;
        snitchManager.spawned = save.spawnedSnitchesCount;
        // The saved list may not be longer than PlayPanel.instance.snitchMechanicsList, since it
        // is indexed in step with it.
        for (int i = 0; i < save.snitchesWillGenerate.Count; i++) {
            PlayPanel.instance.snitchMechanicsList[i].willGenerateNextTurn = save.snitchesWillGenerate[i];            
        }

        nextTimerBombTurnsCount = save.nextTimerBombTurnsCount;
        if (hasTimerBombs && onTimerBombCollectedCountChange != null)
            onTimerBombCollectedCountChange();

		// Only pools that already exist for this level are refilled, and gems are rebuilt from
		// their saved form.
		TryRestoreSpecialGems(clewsToGenerate, save.clewsToGenerate);
		TryRestoreSpecialGems(coinsToGenerate, save.coinsToGenerate);
		TryRestoreSpecialGems(runesToGenerate, save.runeToGenerate);
		TryRestoreSpecialGems(birdsToGenerate, save.birdToGenerate);
        TryRestoreSpecialGems(fishToGenerate, save.fishToGenerate);

		if (levelLib.restriction.isTurnType)
		{
            turnLeftCount = save.turnLeftCount;

            if (OnMoveCountChange != null)
                OnMoveCountChange(turnLeftCount);
		}
		else
		{
			timeLeft = save.timeLeft;
			timeLeftStamp = PFExtension.GetTimestamp();
		}
        
		cells.RestoreFromSave(save);
		gems.RestoreFromSave(save);

        RestoreSnitchList(save);
        
        if (HungryCatManager.Instance != null && cells.hasFish) {
            HungryCatManager.Instance.SetSave(save.hungryCatStateList);
        }

        if (cells.tornadoModeLevel)
        {
            for (int i = 0; i < save.tornadoCounters.Count; i++)
            {
                PlayPanel.instance.tornadoList[i].SetCounters(save.tornadoCounters[i][0], save.tornadoCounters[i][1]);
            }
        }

        foreach (var ivyMechanics in PlayPanel.instance.ivyMechanicsList)
        {
            ivyMechanics.involvedCellViewsForRestore.Clear();
            // Every current ivy mechanic must be a key in the saved map, or the dictionary indexer
            // throws KeyNotFoundException.
            ivyMechanics.involvedCellViewsForRestore.AddRange(save.involvedCellViewsForRestore[ivyMechanics]);
        }

        if (save.treasureCountStack != null)
        {
            // new Stack<int>(stack) reverses the order, because a stack is enumerated from the top
            // and the constructor pushes the items in that order.
            treasureCountStack = new Stack<int>(save.treasureCountStack);
        }

        PlayPanel.instance.whirlsManager.RestoreFromSave(save);

	    RestoreConditions(save);
        callback();
	}
    
    /// <summary>
    /// Keeps the existing list object and replaces its contents, so other holders of the reference
    /// see the restored gems. It does nothing if either side is null.
    /// </summary>
    private void TryRestoreSpecialGems(List<GemData> targetArray, GemListDataSaver savedGemDataList)
    {
        if (targetArray == null || savedGemDataList == null)
            return;
        
        targetArray.Clear();
        foreach (var gemDataSaver in savedGemDataList.saveList)
        {
            GemData gem = new GemData();
            gem.RestoreFromSave(gemDataSaver);
            targetArray.Add(gem);
        }
    }
    
    /// <summary>
    /// Deals the chest target out round-robin across the chest cells, then raises every empty chest
    /// to 1. Example: 3 chests and a target of 7 give 3, 2, 2; a target of 2 gives 1, 1, 0 and then
    /// 1, 1, 1, so the sum can exceed the target. The shuffle randomizes which chest gets which
    /// amount.
    /// </summary>
    private void GenerateTreasureCountList()
    {
        var chestTotalCellCount = cells.startChestCount;

        if (chestTotalCellCount > 0)
        {
            var chestCount = GetChestTreasureTotalCount();
            var chestCountArray = new int[chestTotalCellCount]; 
            while (chestCount > 0)
            {
                for (int i = 0; i < chestTotalCellCount; i++)
                {
                    if (chestCount <= 0)
                        break;
                    
                    chestCountArray[i] += 1;
                    chestCount--;
                }
            }

            for (int i = 0; i < chestTotalCellCount; i++)
            {
                if (chestCountArray[i] == 0)
                    chestCountArray[i] = 1;
            }

            chestCountArray.Shuffle();
            // Built from the array, this stack has the last array element on top.
            treasureCountStack = new Stack<int>(chestCountArray);
        }
    }

    /// <summary>
    /// Overwrites the collected count and notifies; RestoreConditions uses it to put the saved
    /// value back.
    /// </summary>
    public void SetIvyCollectedCounts(int value)
    {
        IvyCollectedCount = value;
        if (onIvyCollectedCountChange != null)
            onIvyCollectedCountChange(IvyCollectedCount);
    }
    
    public void IncreaseIvyCollectedCounts()
    {
        IvyCollectedCount += 1;
        if (onIvyCollectedCountChange != null)
            onIvyCollectedCountChange(IvyCollectedCount);
    }
    
    /// <summary>
    /// The goal grows as ivy is registered. A goal of 0 counts as done, since 0 &gt;= 0.
    /// </summary>
    public void IncreaseIvyGoalCounts(int value = 1)
    {
        IvyGoalCount += value;
    }

    public bool TestIvyGoalDone()
    {
        return IvyCollectedCount >= IvyGoalCount;
    }

    /// <summary>
    /// Only overwrites counts that exist for the loaded level: non-null dictionaries and counters
    /// that are not 0 after loading. The saved dictionaries are taken over as they are, without
    /// copying. After that every listener is notified so the display matches the restored state.
    /// </summary>
    private void RestoreConditions(LevelDataSaver save)
    {
        if (birdCountToCollect != 0)
            birdCountToCollect = save.birdCountToCollect;
        
        if (colorCountsToCollect != null)
            colorCountsToCollect = save.colorCountsToCollect;
        
        if (runeCountsToCollect != null)
            runeCountsToCollect = save.runeCountsToCollect;
        
        if (colorBirdCountsToCollect != null)
            colorBirdCountsToCollect = save.colorBirdCountToCollect;

        if (ivyCondition != null)
            SetIvyCollectedCounts(save.ivyMechanicsCollectedCount);
        
        if (fishCountToCollect != 0)
            fishCountToCollect = save.fishCountToCollect;

        if (onSnitchesCollectedCountChange != null)
            onSnitchesCollectedCountChange(snitchManager.destroyed);

        // The shell listener gets the number destroyed, which is the total minus the shells left.
        if (onShellCountChange != null)
            onShellCountChange(cells.totalShell - cells.shellCount);
        
        if (onDropDownCountChange != null)
            onDropDownCountChange();
        
	    if (onColorCollectedCountChange != null)
		    onColorCollectedCountChange();

	    if (onBirdCollectedCountChange != null)
		    onBirdCollectedCountChange();

        if (onFeedCatCollectedCountChange != null)
            onFeedCatCollectedCountChange(feedCatCondition.value - fishCountToCollect);

        if (onMousesCollectedCountChange != null)
            onMousesCollectedCountChange(MousesCollectedCount);
        
        // Combo, chest and bubble counters are restored only for levels that have those
        // conditions.
        if (comboCondition != null)
        {
            currentLineOfFive = save.currentLineOfFive;
            currentLineOfFourHor = save.currentLineOfFourHor;
            currentLineOfFourVer = save.currentLineOfFourVer;
            currentFigureOfFive = save.currentFigureOfFive;
            if (onLineOfFiveCollectedCountChange != null)
                onLineOfFiveCollectedCountChange(currentLineOfFive);
            if (onLineOfFourHorCollectedCountChange != null)
                onLineOfFourHorCollectedCountChange(currentLineOfFourHor);
            if (onLineOfFourVerCollectedCountChange != null)
                onLineOfFourVerCollectedCountChange(currentLineOfFourVer);
            if (onFigureOfFiveCollectedCountChange != null)
                onFigureOfFiveCollectedCountChange(currentFigureOfFive);
        }

        if (chestCondition != null)
        {
            currentChestTreasureCount = save.chestTreasureCount;
            if (onChestTreasureCollectedCountChange != null)
                onChestTreasureCollectedCountChange();
        }

        if (burstBubbleCondition != null) {
            currentBurstBubbleCount = save.burstBubbleCount;
            if (onBurstBubblesCollectedCountChange != null)
                onBurstBubblesCollectedCountChange();
        }

        if (OnAddScore != null)
            OnAddScore(score);
    }

    /// <summary>
    /// Mirrors RestoreFromSave. The time left is worked out at this moment without stopping the
    /// timer, and the fish are saved from a copy of the pool list.
    /// </summary>
    public LevelDataSaver CreateSave()
    {
        LevelDataSaver save = new LevelDataSaver();

        save.currentScore = currentScore;
        save.restrictionIsBoosted = restrictionIsBoosted;

        save.nextRuneTurnsCount = nextRuneTurnsCount;
        save.runeAppearTurnsInterval = runeAppearTurnsInterval;
        save.nextBirdTurnsCount = nextBirdTurnsCount;
        save.nextTimerBombTurnsCount = nextTimerBombTurnsCount;

        save.timerBombAppearTurnsInterval = timerBombAppearTurnsInterval;
        save.timerBombDestroed = timerBombsDestroyed;

        save.birdAppearTurnsInterval = birdAppearTurnsInterval;
        save.chestTreasureCount = currentChestTreasureCount;
        save.burstBubbleCount = currentBurstBubbleCount;

        save.whirlsCreationPeriod = PlayPanel.instance.whirlsManager.creationPeriod;
        save.createdWhirlsTotalCount = PlayPanel.instance.whirlsManager.createdWhirlsTotalCount;

        save.hasEatingSnitches = hasEatingSnitches;
        save.snitchesEatingFinished = snitchesEatingFinished;

        save.spawnedSnitchesCount = snitchManager.spawned;
        save.aliveSnitchesCount = snitchManager.alive;
        save.destroyedSnitchesCount = snitchManager.destroyed;
        save.mousesCollectedCount = MousesCollectedCount;

        // The snitch flags are cleared before refilling, so they stay index-aligned with
        // PlayPanel.instance.snitchMechanicsList.
        save.snitchesWillGenerate.Clear();
        if (fishToGenerate != null)
        {
            save.SaveFishes(new List<GemData>(fishToGenerate));
        }
        
        for (int i = 0; i < PlayPanel.instance.snitchMechanicsList.Count; i++) {
            save.snitchesWillGenerate.Add(PlayPanel.instance.snitchMechanicsList[i].willGenerateNextTurn);
        }

        if (coinsToGenerate != null)
            save.SaveCoins(coinsToGenerate);

        if (clewsToGenerate != null)
            save.SaveClews(clewsToGenerate);

        if (runesToGenerate != null)
            save.SaveRunes(runesToGenerate);

        if (birdsToGenerate != null)
            save.saveBirds(birdsToGenerate);

        if (runesToGenerate != null)
            save.shellCollectedCount = cells.totalShell - cells.shellCount;

        save.score = score;

        save.turnLeftCount = turnLeftCount;
        // Uses the same elapsed-time subtraction as GetLeftTime.
        save.timeLeft = Mathf.Max(0, timeLeft - ((timeLeftStamp == 0) ? 0 : PFExtension.GetTimestamp() - timeLeftStamp));

        save.SaveGems(gems.list);
        save.SaveCells(cells.list);

        save.cells.shellCount = cells.shellCount;

        save.cells.currentChestCount = cells.currentChestCount;

        save.gems.runeCount = gems.runeCount;
        save.gems.coinCount = gems.coinCount;
        save.gems.clewCount = gems.clewCount;
        save.gems.birdCount = gems.birdCount;
        save.gems.timerBombCount = gems.timerBombCount;

        save.currentLineOfFive = currentLineOfFive;
        save.currentLineOfFourHor = currentLineOfFourHor;
        save.currentLineOfFourVer = currentLineOfFourVer;
        save.currentFigureOfFive = currentFigureOfFive;
        save.fishCountToCollect = fishCountToCollect;

        if (colorCountsToCollect != null)
            save.saveColorCounts(colorCountsToCollect);

        if (runeCountsToCollect != null)
            save.saveRuneCounts(runeCountsToCollect);
        
        if (colorBirdCountsToCollect != null)
            save.saveColorBirdCounts(colorBirdCountsToCollect);

        save.birdCountToCollect = birdCountToCollect;
        
        if (ivyCondition != null)
            save.ivyMechanicsCollectedCount = IvyCollectedCount;
        
        save.involvedCellViewsForRestore.Clear();
        // Maps each current ivy mechanic to a new list holding its involved cell links.
        foreach (var ivyMechanics in PlayPanel.instance.ivyMechanicsList)
        {
            save.involvedCellViewsForRestore.Add(ivyMechanics, new List<IvyMechanics.LinkType>());
            save.involvedCellViewsForRestore[ivyMechanics].AddRange(ivyMechanics.involvedCellViewsForRestore);
        }

        if (cells.tornadoModeLevel)
        {
            save.tornadoCounters = new List<int[]>();
            foreach (var tc in PlayPanel.instance.tornadoList)
                save.tornadoCounters.Add(tc.GetValuesForSave());
        }

        if (treasureCountStack != null)
        {
            // Copying reverses the stack order (see the note in RestoreFromSave).
            save.treasureCountStack = new Stack<int>(treasureCountStack);
        }

        save.SaveHungryCatsState();
        
        return save;
    }

    /// <summary>
    /// Marks the restriction as boosted whatever the boost kind. Time boosts add time and restart
    /// the countdown; turn boosts add turns; any other boost only sets the flag.
    /// </summary>
    public void ApplyRestrictionBoost(BoostLibItem boost, int count)
    {
        restrictionIsBoosted = true;

        if (boost.isAdditionalTimeAfterLose
            || boost.isAddTimeByFriendBoost || boost.isAddTimePlatformBoost)
        {
            ForcedAddTime(count, true);
        }
        
        else
            if (boost.isAdditionalTurnsAfterLose
            || boost.isAddTurnBoost || boost.isAddTurnByFriendBoost || boost.isAddTurnPlatformBoost || boost.isAdditionalTurnsByNotify
            || (boost.isCotobomb))
        {
            ForcedAddTurns(count);
        }
    }

    public bool TestPlayerCanMakeMoves(int stamp)
    {
        return !TestOutOfMoves(stamp);
    }
    
    /// <summary>
    /// With a shell condition, the goal is met once the shells left are at or below the start count
    /// minus the required amount. Example: 20 at the start and 12 required means done at 8 or
    /// fewer. Without the condition, done means no shell is left on the cells.
    /// </summary>
    public bool TestShellGoalDone()
    {
        if (shellCondition != null)
        {
            return (shellStartCount - shellCondition.value >= cells.shellCount);
        }

        return !cells.hasShell;
    }

    public int GetShellRemainingCount()
    {
        return cells.shellCount;
    }

    /// <summary>
    /// Runes count as collected only when none remain in the pool and none are on the board.
    /// </summary>
    public bool TestGuideGoalDone()
    {
        return (runesToGenerate.Count == 0 && gems.runeCount == 0);
    }

    public int CalculateGuideRemainingCount()
    {
        return runesToGenerate.Count+gems.runeCount;
    }

    public bool TestBirdGoalDone()
    {
        return (birdCountToCollect == 0);
    }

    public int GetBirdRemainingCount()
    {
        return birdCountToCollect;
    }

    /// <summary>
    /// Coloured birds follow the same rule: the pool and the board must both be empty.
    /// </summary>
    public bool TestColorBirdGoalDone()
    {
        return (birdsToGenerate.Count == 0 && gems.birdCount == 0);
    }

    public int CalculateColorBirdRemainingCount()
    {
        return birdsToGenerate.Count+gems.birdCount;
    }

    #region snitches

    /// <summary>
    /// Creates and tracks a new snitch on every call. Without a colour it picks one at random from
    /// altColors or the level colours.
    /// </summary>
    public GemData PopSnitch(ColorLibItem color = null) {
        if (color == null)
            color = ColorLibrary.instance.GetItem((altColors ?? levelLib.colors).GetRandomElement());
        GemData gem = new GemData();
        gem.LoadSnitch(color, this);
        snitches.Add(gem);
        return gem;
    }

    /// <summary>
    /// Same as PopSnitch with a random colour every time.
    /// </summary>
    public GemData PopSnitchStart() {
        var color = ColorLibrary.instance.GetItem((altColors ?? levelLib.colors).GetRandomElement());
        GemData gem = new GemData();
        gem.LoadSnitch(color, this);
        snitches.Add(gem);
        return gem;
    }

    public GemData PopSnitchForGeneration(ColorLibItem color = null) {
        return PopSnitch(color);
    }

    /// <summary>
    /// Stops tracking the snitch. A null or unknown gem is ignored.
    /// </summary>
    public void PushSnitchForGeneration(GemData gem = null) {
        if (snitches.Contains(gem)) {
            snitches.Remove(gem);
        }
    }

    /// <summary>
    /// Sorts the snitches into reading order and returns the first one that has not moved this turn
    /// and whose cell has no dirt or fetter, or null if none qualifies. A snitch without a cell is
    /// logged and counted as destroyed.
    /// </summary>
    public GemData GetSnitchToMove() {
        snitches.Sort(SortSnitches);
        
        for (int i = 0; i < snitches.Count; i++) {
            if (snitches[i].cell != null) {
                if (!snitches[i].movedThisTurn && !snitches[i].cell.HasDirt && !snitches[i].cell.hasFetter) {
                    return snitches[i];
                }
            }
            else {
                Debug.LogError("SMTH WRONG WITH SNITCHS, it's don't be call, if all OK");
                NotifySnitchIsDestroyed(snitches[i]);
            }
        }

        return null;
    }
    
    /// <summary>
    /// Snitches without a cell sort first, the rest by row and then by column.
    /// </summary>
    private int SortSnitches (GemData a, GemData b) {
        if (a.cell == null && b.cell == null) {
            return 0;
        }
        
        if (a.cell == null || b.cell == null) {
            return a.cell == null ? -1 : 1;
        }
        if (a.cell.row == b.cell.row) {
            return a.cell.col < b.cell.col ? -1 : 1;
        }

        return a.cell.row < b.cell.row ? -1 : 1;
    }

    /// <summary>
    /// Clears every movedThisTurn flag, so each snitch can be picked again by GetSnitchToMove.
    /// </summary>
    public void ResetSnitchMoves() {        
        for (int i = 0; i < snitches.Count; i++) {
            snitches[i].movedThisTurn = false;
        }
    }

    /// <summary>
    /// Counts the snitch as destroyed, stops tracking it, notifies listeners with the new total and
    /// then lets snitchManager react.
    /// </summary>
    public void NotifySnitchIsDestroyed(GemData gem) {
        snitchManager.destroyed++;
        PushSnitchForGeneration(gem);
        if (onSnitchesCollectedCountChange != null)
            onSnitchesCollectedCountChange(snitchManager.destroyed);
        
        snitchManager.OnDestroyed();
    }

    /// <summary>
    /// The count rises at once, but listeners hear of it one frame later and only while the
    /// PlayPanel object is active.
    /// </summary>
    public void IncreaseMousesCollectedCount()
    {
        MousesCollectedCount++;
        
        if (onMousesCollectedCountChange != null && PlayPanel.instance.gameObject.activeInHierarchy)
            PlayPanel.instance.InvokeAfterWaitFrame(() =>
            {
                onMousesCollectedCountChange(MousesCollectedCount);
            }, 1);
    }

    public bool TestMousesGoalDone()
    {
        return MousesCollectedCount >= mousesCondition.GetTotalCount();
    }

    /// <summary>
    /// Returns a new list, so callers may change it without touching snitches.
    /// </summary>
    public List<GemData> GetEatingSnitches() {
        var eatingSnitches = new List<GemData>();
        foreach (var snitch in snitches)
        {
            if (snitch.isEating)
                eatingSnitches.Add(snitch);
        }
        return eatingSnitches;
    }

    #endregion
    
    /// <summary>
    /// A colour removes that id from a copy of the level colours, and null restores the full
    /// palette. Pools that were built earlier keep their colours.
    /// </summary>
    public void SetProhibitedColor(ColorLibItem color)
    {
        if (color != null)
        {
            altColors = new List<int>(levelLib.colors);
            altColors.Remove(color.id);
        }
        else
        {
            altColors = null;
        }
    }

    /// <summary>
    /// Adds turns without an upper cap and leaves TotalTurnsCount unchanged.
    /// </summary>
    public void ForcedAddTurns(int count)
    {
        turnLeftCount += count;

        if (OnMoveCountChange != null)
            OnMoveCountChange(turnLeftCount);
    }

    public bool ChckOutOfMoves(int stamp)
    {
        return TestOutOfMoves(stamp);
    }

    public int GetBirdTotalCount()
    {
        return birdTotalCount;
    }

    /// <summary>
    /// destroy gems obj and clean up controls reference to current level data
    /// </summary>
    public void Clear()
    {
        // Removes the whirls first, with an argument of true, before any other state is reset.
        PlayPanel.instance.whirlsManager.RemoveAllWhirls(true);

        // The helper cleans up each gem in a list and returns null. Assigning its result clears
        // the pool field. A null list is skipped.
        var cleanupGemList = new Func<List<GemData>, List<GemData>>((List<GemData> list) =>
        {
            if (list == null)
                return null;

            foreach (GemData gem in list)
            {
                gem.Cleanup();
            }

            return null;
        });
        
        // Stops the timer so timeLeft holds the final remaining time and the stamp is 0.
        StopTimer();

        nextRuneTurnsCount = 0;
        runeAppearTurnsInterval = 0;
        nextBirdTurnsCount = 0;
        birdAppearTurnsInterval = 0;

        currentScore = 0;

        nextTimerBombTurnsCount = 0;
        cells.Clear();
        gems.Clear();

        // Each pool's gems are cleaned up and the field ends as null, so every has...ForGeneration
        // check returns false afterwards.
        runesToGenerate = cleanupGemList(runesToGenerate);
        clewsToGenerate = cleanupGemList(clewsToGenerate);
        coinsToGenerate = cleanupGemList(coinsToGenerate);
        birdsToGenerate = cleanupGemList(birdsToGenerate);
        fishToGenerate = cleanupGemList(fishToGenerate);
        fishCountToCollect = 0;

        birdCountToCollect = 0;

        if (colorBombToGenerate != null)
        {
            colorBombToGenerate.Cleanup();
            colorBombToGenerate = null;
        }

        // Any later call that reads levelLib fails until the next Load.
        levelLib = null;

        timerBombAppearTurnsInterval = 0;
        timerBombCondition = null;
        timerBombsDestroyed = 0;
        timerBombs = cleanupGemList(timerBombs);

        chestCondition = null;
        currentChestTreasureCount = 0;

        burstBubbleCondition = null;
        currentBurstBubbleCount = 0;

        hasEatingSnitches = false;
        snitches = new List<GemData>();
    }

    public Dictionary<int, int> GetConditionsPercentsCompletion()
    {
        return _percentsLevelConditionComplete;
    }

    /// <summary>
    /// Collects the distinct element ids over all level cells, in the order they are first seen.
    /// </summary>
    public List<int> GetAllCellEmements()
    {
        var allCells = levelLib.cells;
        List<int> allElements = new List<int>();
        for (int i = 0; i < allCells.Count; i++)
        {
            for (int j = 0; j < allCells[i].elements.Count; j++)
            {
                if (!allElements.Contains(allCells[i].elements[j]))
                    allElements.Add(allCells[i].elements[j]);
            }
        }

        return allElements;
    }

    /// <summary>
    /// Uses the same combo type mapping as TryLoadComboCondition and returns false for any other
    /// type.
    /// </summary>
    public bool TestComboGoalDone(int comboType)
    {
        switch (comboType)
        {
            case 0:
                return TestFigureOfFiveGoalDone();
            case 3:
                return TestLineOfFiveGoalDone();
            case 2:
                return  TestLineOfFourHorGoalDone();
            case 1:
                return  TestLineOfFourVerGoalDone();
        }

        return false;
    }

    /// <summary>
    /// Stores the share of birds still to collect. Example: 8 plain birds with 6 left means 2
    /// collected, and 100 - 2 / 8 × 100 stores 75.
    /// </summary>
    public void OnBirdCollectedChanged()
    {
        if (birdCondition != null)
        {
            var collected = GetBirdTotalCount() - GetBirdRemainingCount();
            float progressInPercents = 100-((float)collected / (float)GetBirdTotalCount()) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(birdCondition.type))
                _percentsLevelConditionComplete[birdCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(birdCondition.type, (int) progressInPercents);
        }
        else if (colorBirdCondition != null)
        {
            var collected = GetTotalColorBirdCountToCollect() - CalculateColorBirdRemainingCount();
            float progressInPercents =  100-((float) collected / (float) colorBirdCondition.counts.Values.Sum())* 100;
            if (_percentsLevelConditionComplete.ContainsKey(colorBirdCondition.type))
                _percentsLevelConditionComplete[colorBirdCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(colorBirdCondition.type, (int) progressInPercents);
        }
    }

    /// <summary>
    /// Remaining bombs have a floor of 0, so over-destroying still stores 0. Example: target 5 with
    /// 2 destroyed stores 100 - 2 / 5 × 100 = 60.
    /// </summary>
    public void OnBombsCountChanged()
    {
        if (timerBombCondition != null)
        {
            var remainingBombs= Mathf.Max(0, TimerBombsToDestroy() - TimerBombsDestroyed);
            var collected = TimerBombsToDestroy() - remainingBombs;
            float progressInPercents = 100 - ((float) collected / (float) TimerBombsToDestroy()) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(timerBombCondition.type))
                _percentsLevelConditionComplete[timerBombCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(timerBombCondition.type, (int) progressInPercents);
        }
    }

    /// <summary>
    /// Example: 20 shells in total and count 5 store 75. The (int) cast truncates toward zero.
    /// </summary>
    public void OnshellCountChanged(int count)
    {
        if (shellCondition != null)
        {
            float progressInPercents = 100 - ((float) count / (float) cells.totalShell) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(shellCondition.type))
                _percentsLevelConditionComplete[shellCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(shellCondition.type, (int) progressInPercents);
        }
    }

    /// <summary>
    /// Stores the remaining rune amount over the original total. Example: 3 of 10 left stores 30.
    /// </summary>
    public void OnGuideCountChanged()
    {
        if (guideCondition != null)
        {
            float progressInPercents = (GetTotalRuneCountToCollect() / (float) guideCondition.counts.Values.Sum()) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(guideCondition.type))
                _percentsLevelConditionComplete[guideCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(guideCondition.type, (int) progressInPercents);
        }
    }

    /// <summary>
    /// Like the other handlers, it stores 100 minus count over the goal total, as a whole number.
    /// </summary>
    public void OnMouseCountChanged(int count)
    {
        if (mousesCondition != null)
        {
            float progressInPercents = 100-((float) count / (float) mousesCondition.GetTotalCount()) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(mousesCondition.type))
                _percentsLevelConditionComplete[mousesCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(mousesCondition.type, (int) progressInPercents);
        }
    }

    /// <summary>
    /// Stores the share of bubbles still to burst. Example: 6 of 8 burst stores 25.
    /// </summary>
    public void OnBubleCountChanged()
    {
        if (burstBubbleCondition != null)
        {
            float progressInPercents = 100 - ((float) currentBurstBubbleCount / (float) burstBubbleCondition.GetTotalCount()) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(burstBubbleCondition.type))
                _percentsLevelConditionComplete[burstBubbleCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(burstBubbleCondition.type, (int) progressInPercents);
        }
    }

    /// <summary>
    /// Stores the share of treasure still to collect, using the current chest count over the
    /// target.
    /// </summary>
    public void OnChestCountChanged()
    {
        if (chestCondition != null)
        {
            float progressInPercents = 100 -((float)currentChestTreasureCount / (float)chestCondition.GetTotalCount()) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(chestCondition.type))
                _percentsLevelConditionComplete[chestCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(chestCondition.type, (int) progressInPercents);
        }
    }

    public void OnIvyCountChanged(int count)
    {
        if (ivyCondition != null)
        {
            float progressInPercents = 100 -((float) count / (float) ivyCondition.GetTotalCount()) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(ivyCondition.type))
                _percentsLevelConditionComplete[ivyCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(ivyCondition.type, (int) progressInPercents);
        }
    }

    public void OnSnichCountChanged(int count)
    {
        if (snitchCondition != null)
        {
            float progressInPercents = 100 - ((float) count / (float) snitchCondition.GetTotalCount()) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(snitchCondition.type))
                _percentsLevelConditionComplete[snitchCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(snitchCondition.type, (int) progressInPercents);
        }
    }

    public void OnCatFeedCountChanged(int count)
    {
        if (feedCatCondition != null)
        {
            float progressInPercents = 100 -((float) count / (float) feedCatCondition.GetTotalCount()) * 100;
            if (_percentsLevelConditionComplete.ContainsKey(feedCatCondition.type))
                _percentsLevelConditionComplete[feedCatCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(feedCatCondition.type, (int) progressInPercents);
        }
    }

    /// <summary>
    /// Each call counts as one more combo, whatever count is passed in. Example: a total of 3 after
    /// two calls gives 100 - 66.67, which the cast truncates to 33.
    /// </summary>
    public void OnComboCountChanged(int count)
    {
        if (comboCondition != null)
        {
            _comboConditions += 1;
            float progressInPercents = 100 -((float) _comboConditions / (float) _totalComboConditions)* 100;
            if (_percentsLevelConditionComplete.ContainsKey(comboCondition.type))
                _percentsLevelConditionComplete[comboCondition.type] = (int) progressInPercents;
            else
                _percentsLevelConditionComplete.Add(comboCondition.type, (int) progressInPercents);
        }
    }
}

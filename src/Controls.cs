/*
 * Holds the game's tunable settings as serialized fields and makes one object reachable through a
 * static instance that Init sets. Other code reads these fields directly; for example,
 * CellElementLibItem splits the comma-separated id lists for its classification properties. The
 * Generate...Decision methods turn a probability field into a yes-or-no draw.
 * GetSmartBoostShowRange turns two parallel string arrays into counter and range pairs, using the
 * small inclusive Range<T> type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Controls
{
    [SerializeField]
    public int moneyForFirstLogin;
    /// <summary>
    /// Comma-separated element ids read by CellElementLibItem.isShell; entries are compared as
    /// exact text, so a space around a comma stops that id from matching.
    /// </summary>
    [SerializeField]
    public string shellIDs;
    /// <summary>
    /// Comma-separated ids read by CellElementLibItem.isBlock, matched as exact text.
    /// </summary>
    [SerializeField]
    public string blockIDs;
    /// <summary>
    /// Comma-separated ids read by CellElementLibItem.isDirt, matched as exact text.
    /// </summary>
    [SerializeField]
    public string dirtIDs;
    /// <summary>
    /// Comma-separated ids read by CellElementLibItem.isChest, matched as exact text.
    /// </summary>
    [SerializeField]
    public string chestIDs;
    [SerializeField]
    public int extraTimeBonus;
    [SerializeField]
    public int runeAppearTurnsMaxInterval;
    [SerializeField]
    public int birdAppearTurnsMaxInterval;
    /// <summary>
    /// Chance from 0 to 1 used by GenerateMovableGarbageGenerationDecision.
    /// </summary>
    [SerializeField]
    public float movableGarbageGenerationProbability;
    /// <summary>
    /// Chance from 0 to 1 used by GenerateExtraTimeGenerationDecision.
    /// </summary>
    [SerializeField]
    public float extraTimeGenerationProbability;
    [SerializeField]
    public int blowClewCount;
    [SerializeField]
    public int clewHitScoreCoef;
    [SerializeField]
    public int lineHitScoreCoef;
    [SerializeField]
    public int bombHitScoreCoef;
    [SerializeField]
    public int colorBombHitScoreCoef;
    [SerializeField]
    public int shellHitScore;
    [SerializeField]
    public int blockHitScore;
    [SerializeField]
    public int fetterHitScore;
    [SerializeField]
    public int runeGoalScore;
    [SerializeField]
    public int quicksandHitScore;
    [SerializeField]
    public int movableGarbageHitScore;
    [SerializeField]
    public int convertingTurnsToLineGemCoef;
    [SerializeField]
    public int convertingTimeToLineGemCoef;
    [SerializeField]
    public int convertingTurnsToScore;
    [SerializeField]
    public int convertingTimeToScore;
    [SerializeField]
    public int lifeAutoIncrementPeriod;
    [SerializeField]
    public int antilineGarbageHitScore;
    /// <summary>
    /// Chance from 0 to 1 used by GenerateAntilineGarbageGenerationDecision.
    /// </summary>
    [SerializeField]
    public float antilineGarbageGenerationProbability;
    /// <summary>
    /// Comma-separated ids that CellElementLibItem treats as coloured and also as shells.
    /// </summary>
    [SerializeField]
    public string colorShellCellElementIDs;
    [SerializeField]
    public int coinGenerationCount;
    [SerializeField]
    public int clewGenerationCount;
    [SerializeField]
    public int gemHintDelayTime;
    [SerializeField]
    public float gemFallAcceleration;
    [SerializeField]
    public float gemFallMaxSpeed;
    [SerializeField]
    public float gemFallMaxDiagonalSpeed;
    [SerializeField]
    public int timeRestrictionFailedBoostPriceDelta;
    [SerializeField]
    public int turnRestrictionFailedBoostPriceDelta;
    [SerializeField]
    public int bombTimerReloadBoostPriceDelta;
    [SerializeField]
    public int catbombBoostPriceDelta;
    [SerializeField]
    public int gloveBoostPriceDelta;
    [SerializeField]
    public bool secondaryGoalPanelEnabled;
    [SerializeField]
    public int viralityLifetime;
    [SerializeField]
    public int sendRequestLimit;
    [SerializeField]
    public bool showNotificationPopup;
    [SerializeField]
    public bool viralityLevelWon;
    [SerializeField]
    public bool viralityLevelWonOutran;
    [SerializeField]
    public bool viralityLevelWonBest;
    [SerializeField]
    public int window_return_friend_reward_count;
    [SerializeField]
    public int secondary_goal_panel_limit;
    [SerializeField]
    public int level_design;
    [SerializeField]
    public int zone_in_design;
    [SerializeField]
    public bool daily_bonus_invite_enabled;
    [SerializeField]
    public int daily_bonus_invite_reward;
    [SerializeField]
    public bool bulbulyatorOnAwake;
    [SerializeField]
    public bool free_moves_enabled;
    [SerializeField]
    public int windowReturnFriendRewardCount;
    [SerializeField]
    public bool logAvailable;
    [SerializeField]
    public bool logKibanaAvailable;
    [SerializeField]
    public bool technicalWorks;
    [SerializeField]
    public bool bulbEnabled;
    [SerializeField]
    public bool bongTriggerEnabled;
    [SerializeField]
    public int bongTriggerLevel;
    [SerializeField]
    public bool authTriggerEnabled;
    [SerializeField]
    public int authTriggerLevel;

    [SerializeField]
    public bool rateTriggerEnabled;
    [SerializeField]
    public int rateTriggerLevel;

    [SerializeField]
    public int showRateApp;

    [SerializeField]
    public bool isOnVirality;

    [SerializeField]
    public int LevelStartADS;

    [SerializeField]
    public int bubbleLayerDecrementValue;
    [SerializeField]
    public int bubbleLayerDecrementValueByMatch;
    [SerializeField]
    public string appUpdateReward;
    /// <summary>
    /// Chance from 0 to 1 used by GenerateFishGenerationDecision.
    /// </summary>
    [SerializeField]
    public float fishGenerationProbability;
    [SerializeField]
    public string integrationIDs;
    [SerializeField]
    public int deltaShowSpecialOffer;
    [SerializeField]
    public int deltaHideSpecialOffer;
    [SerializeField]
    public int deltaHideAfterCancelSpecialOffer;
    [SerializeField]
    public int supersaleRewardValue;
    [SerializeField]
    public string supersaleAndroidBundleId;
    [SerializeField]
    public string supersaleIosUrlScheme;
    [SerializeField]
    public bool supersaleIsOn;
    [SerializeField]
    public string supersaleIosAppId;
    [SerializeField]
    public int appodealNonskippableVideoShowLimit;
    [SerializeField]
    public int countOfGenerateGemsAfterWin;
    
    [SerializeField]
    public int minLevelToShowSmartBoost;
    /// <summary>
    /// Integer strings paired by index with smartBoostShowRange, in the form GetSmartBoostShowRange
    /// expects.
    /// </summary>
    [SerializeField]
    public string[] smartBoostShowCounter;
    /// <summary>
    /// Strings of the form "min-max", such as "3-7", one for each entry of smartBoostShowCounter.
    /// </summary>
    [SerializeField]
    public string[] smartBoostShowRange;

    [SerializeField] 
    public int feedbackPrizeCount;

    [SerializeField] 
    public int promoBuyCooldown;

    [SerializeField]
    public int promoSkipCooldown;

    [SerializeField] 
    public bool promoShow;

    [SerializeField]
    public int freeBows;

    [SerializeField]
    public int deltaWatch;

    [SerializeField]
    public int advShowDeltaTimeForLifes;

    [SerializeField]
    public int decrementTime;

    [SerializeField]
    public int addTurns;

    [SerializeField]
    public int addTimes;

    [SerializeField]
    public bool hyperadxWin;
    [SerializeField]
    public bool hyperadxLose;
    [SerializeField]
    public int hyperadxCooldown;
    [SerializeField]
    public int viralitySendMaxCount;
    [SerializeField]
    public string[] appodealAds;

    [SerializeField]
    public int registerDateForFreebie;

    [SerializeField]
    public bool doNotShowVideo;

    /*### Singleton ###*/
    public static Controls instance
    {
        get;
        private set;
    }
    /*### Methods ###*/
    public void Init()
    {
        // Every later read of Controls.instance, including the CellElementLibItem properties, sees
        // this object. Before Init runs, instance is null and those reads throw.
        instance = this;
    }

    /// <summary>
    /// Each decision is an independent draw on every call. Random.value lies in [0, 1], so a
    /// probability of 0.25 returns true on about a quarter of calls, 0 never returns true, and 1
    /// returns true on almost every draw.
    /// </summary>
    public bool GenerateMovableGarbageGenerationDecision()
    {
        return UnityEngine.Random.value < movableGarbageGenerationProbability;
    }

    public bool GenerateAntilineGarbageGenerationDecision()
    {
        return UnityEngine.Random.value < antilineGarbageGenerationProbability;
    }

    public bool GenerateExtraTimeGenerationDecision()
    {
        return UnityEngine.Random.value < extraTimeGenerationProbability;
    }

    public bool GenerateFishGenerationDecision()
    {
        return UnityEngine.Random.value < fishGenerationProbability;
    }
    
    /// <summary>
    /// Pairs the i-th counter with the i-th range string. For example, counters {"2","5"} and
    /// ranges {"1-3","4-10"} give (2, [1 - 3]) and (5, [4 - 10]). The range array must be at least
    /// as long as the counter array, and each entry needs integers on both sides of '-', or the
    /// index or parse step throws.
    /// </summary>
    public List<SmartBoostRange> GetSmartBoostShowRange(string[] smartBoostCounters, string[] smartBoostRange)
    {
        var range = new List<SmartBoostRange>();
        for (var i = 0; i < smartBoostCounters.Length; i++)
        {
            var interval = smartBoostRange[i].Split('-');
            range.Add(new SmartBoostRange(int.Parse(smartBoostCounters[i]), new Range<int>()
            {
                Minimum = int.Parse(interval[0]), Maximum = int.Parse(interval[1])
            }));
        }

        return range;
    }


    /// <summary>
    /// Pairs one counter value with the inclusive range parsed for it.
    /// </summary>
    public class SmartBoostRange
    {
        public int _counter;
        public Range<int> _range;

        public SmartBoostRange(int counter, Range<int> range)
        {
            _counter = counter;
            _range = range;
        }
    }
    /// <summary>
    /// Inclusive interval compared through IComparable. The bounds are not checked when set, so the
    /// checks below first use IsValid to see whether Minimum is no greater than Maximum.
    /// </summary>
    public class Range<T> where T : IComparable<T>
    {
        /// <summary>
        /// Minimum value of the range.
        /// </summary>
        public T Minimum { get; set; }

        /// <summary>
        /// Maximum value of the range.
        /// </summary>
        public T Maximum { get; set; }

        /// <summary>
        /// Presents the Range in readable format.
        /// </summary>
        /// <returns>String representation of the Range</returns>
        public override string ToString()
        {
            return string.Format("[{0} - {1}]", Minimum, Maximum);
        }

        /// <summary>
        /// Determines if the range is valid.
        /// </summary>
        /// <returns>True if range is valid, else false</returns>
        public bool IsValid()
        {            
            // Equal bounds count as valid, as in [4 - 4].
            return this.Minimum.CompareTo(this.Maximum) <= 0;
        }

        /// <summary>
        /// Determines if the provided value is inside the range.
        /// </summary>
        /// <param name="value">The value to test</param>
        /// <returns>True if the value is inside Range, else false</returns>
        public bool ContainsValue(T value)
        {
            // Both ends are inclusive: [1 - 3] contains 1 and 3 but not 4.
            return (this.Minimum.CompareTo(value) <= 0) && (value.CompareTo(this.Maximum) <= 0);
        }

        /// <summary>
        /// Determines if this Range is inside the bounds of another range.
        /// </summary>
        /// <param name="range">The parent range to test on</param>
        /// <returns>True if range is inclusive, else false</returns>
        public bool IsInsideRange(Range<T> range)
        {
            // Returns false if either range is inverted, even when both values would otherwise
            // compare as inside.
            return this.IsValid() && range.IsValid() && range.ContainsValue(this.Minimum) && range.ContainsValue(this.Maximum);
        }

        /// <summary>
        /// Determines if another range is inside the bounds of this range.
        /// </summary>
        /// <param name="range">The child range to test</param>
        /// <returns>True if range is inside, else false</returns>
        public bool ContainsRange(Range<T> range)
        {
            // Mirror of IsInsideRange: a.ContainsRange(b) gives the same answer as
            // b.IsInsideRange(a).
            return this.IsValid() && range.IsValid() && this.ContainsValue(range.Minimum) && this.ContainsValue(range.Maximum);
        }
    }
}

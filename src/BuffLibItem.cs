using System;
using UnityEngine;

/// <summary>
/// Item of library of buffs
/// </summary>
[Serializable]
public class BuffLibItem : BaseLibItem
{
    /// <summary>
    /// Buff description
    /// </summary>
    [SerializeField] public string description;

    [SerializeField] public Bonus bonus;

    [SerializeField] public int maxCount;

    [SerializeField] public int time;

    [SerializeField] public Price mobilePrice;

    /// <summary>
    /// Is max lifes count
    /// </summary>
    public bool isMaxLife { get { return id == BuffLibrary.ID_MAX_LIFE; } }

    /// <summary>
    /// Is additional time for player
    /// </summary>
    public bool isTimeAllLevel { get { return id == BuffLibrary.ID_TIME_ALL_LEVEL; } }

    /// <summary>
    /// Is additional turn for player
    /// </summary>
    public bool isMovesAllLevel { get { return id == BuffLibrary.ID_MOVES_ALL_LEVEL; } }

    /// <summary>
    /// Is infinity lifes buff for 24 hours
    /// </summary>
    public bool isInfinityLifeDay { get { return id == BuffLibrary.ID_INFINITY_LIFE_DAY; } }

    /// <summary>
    /// Is infinity lifes buff for 3 days
    /// </summary>
    public bool isInfinityLife3Day { get { return id == BuffLibrary.ID_INFINITY_LIFE_3DAY; } }

    /// <summary>
    /// Is infitity lifes buff for week
    /// </summary>
    public bool isInfinityLifeWeekly { get { return id == BuffLibrary.ID_INFINITY_LIFE_WEEKLY; } }

    /// <summary>
    /// Is infinity lifes buff for 1 hour
    /// </summary>
    public bool isInfinityLifeOneHour { get { return bonus.isInfiniteLives && time == 3600 && (id == 9 || id == 11); } }

    /// <summary>
    /// Is infinity lifes are buff for 3 hours
    /// </summary>
    public bool isInfinityLifeThreeHours
    {
        get { return id == BuffLibrary.ID_INFINITY_LIFE_THREE_HOURS; }
    }
}

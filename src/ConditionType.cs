/// <summary>
/// Level goal types, numbered as LevelConditions reads them from the level data.
/// </summary>
public enum ConditionType
{
    CELL = 1,
    SHELL = 2,
    COLOR = 3,
    COLOR_BIRD = 4,
    BIRD = 5,
    TIMER_BOMB = 7,
    COMBO = 8,
    BUBBLE = 10,
    FEED_CAT = 11,
    CHEST = 12,
    MOUSE = 13,
    IVY = 14,
    SNITCHES = 16,
    DESTROY_SHELLS = 17
}

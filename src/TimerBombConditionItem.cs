/*
 * Tracks how many timer bombs a level needs destroyed and shows the progress on a condition item.
 * The item refreshes on the level data's timer-bomb count event until Clear unsubscribes it.
 */
using UnityEngine;

public class TimerBombConditionItem : BaseConditionItem
{
    private int totalCount;

    private bool conditionComplete;

    public TimerBombConditionItem(BaseLevelCondition condition)
        : base(condition)
    {
    }

    public override void Load(LevelData level)
    {
        base.Load(level);
        this.level = level;

        totalCount = this.level.TimerBombsToDestroy();

        item.SetIcon("timer_bomb_50x50");
        item.SetTotalValue(totalCount);

        updateCount();

        LevelScene.levelData.onTimerBombCollectedCountChange += updateCount;
        LevelScene.levelData.onTimerBombCollectedCountChange += level.OnBombsCountChanged;
    }

    private void updateCount()
    {
        // The remaining count is clamped at zero, and progress is shown as the total minus the
        // remaining count. With 5 to destroy and 2 destroyed, 3 remain and 2 is shown.
        int value = Mathf.Max(0, (level.TimerBombsToDestroy() - level.TimerBombsDestroyed));
        item.SetCurrentValue(totalCount - value);

        if (value == totalCount && !conditionComplete)
        {
            conditionComplete = true;
        }
    }

    public override void Clear()
    {
        base.Clear();
        LevelScene.levelData.onTimerBombCollectedCountChange -= updateCount;
        LevelScene.levelData.onTimerBombCollectedCountChange -= level.OnBombsCountChanged;

        // level is cleared only after the unsubscribes, because they still need it.
        this.level = null;
        this.conditionComplete = false;
    }
}

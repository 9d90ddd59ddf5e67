/*
 * Shows a level's snitch-collection goal as a condition item. Load sets the icon, the target count
 * and the current destroyed count, and subscribes this item and the level to the collected-count
 * event. Clear removes both handlers.
 */
using UnityEngine;

public class SnitchesConditionItem : BaseConditionItem
{
    public SnitchesConditionItem(BaseLevelCondition condition) : base(condition)
    {
    }

    public override void Load(LevelData level)
    {
        base.Load(level);

        item.SetIcon("ico_condition_snitch_70x70");
        item.SetTotalValue(LevelScene.levelData.snitchCondition.count);
        item.SetCurrentValue(level.snitchManager.destroyed);

        // Clear removes these two handlers as a pair, so loading twice without a Clear in between
        // would subscribe each of them twice.
        LevelScene.levelData.onSnitchesCollectedCountChange += Update;
        LevelScene.levelData.onSnitchesCollectedCountChange += level.OnSnichCountChanged;
    }

    public void Update(int count)
    {
        item.SetCurrentValue(count);
        if (item.currentValue < item.totalValue)
        {
            item.label.gameObject.SetActive(true);
            item.tick.gameObject.SetActive(false);
        }
    }

    public override void Clear()
    {
        base.Clear();
        LevelScene.levelData.onSnitchesCollectedCountChange -= Update;
        LevelScene.levelData.onSnitchesCollectedCountChange -= level.OnSnichCountChanged;
    }
}

/*
 * Shows the level's chest-treasure condition. After base.Load, it sets the chest icon, the target
 * count and the current count. It then follows LevelScene.levelData's chest-count event to refresh
 * the display and forward each change to the level's OnChestCountChanged. Clear removes both
 * handlers again.
 */
using UnityEngine;
using PFExtensions;

public class ChestConditionItem : BaseConditionItem
{
    private int totalCount;

    public ChestConditionItem(int totalCount)
    {
        this.totalCount = totalCount;
    }
    public override void Load(LevelData level)
    {
        base.Load(level);

        var iconPath = "ico_condition_chest_70x70";

        item.SetIcon(iconPath);
        item.SetTotalValue(totalCount);
        item.SetCurrentValue(this.level.currentChestTreasureCount, true);

        LevelScene.levelData.onChestTreasureCollectedCountChange += Update;
        LevelScene.levelData.onChestTreasureCollectedCountChange += level.OnChestCountChanged;
    }

    void Update()
    {
        item.SetCurrentValue(level.currentChestTreasureCount, true);
    }

    public override void Clear()
    {
        base.Clear();
        LevelScene.levelData.onChestTreasureCollectedCountChange -= Update;
        LevelScene.levelData.onChestTreasureCollectedCountChange -= level.OnChestCountChanged;
    }
}

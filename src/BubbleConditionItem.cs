/*
 * Shows the level's burst-bubble condition. After base.Load, it sets the bubble icon, the target
 * count and the current count. It then follows LevelScene.levelData's bubble-count event to
 * refresh the display and forward each change to the level's OnBubleCountChanged. Clear removes
 * both handlers again.
 */
using UnityEngine;
using PFExtensions;


public class BubbleConditionItem : BaseConditionItem
{
    private int totalCount;

    public BubbleConditionItem(int totalCount)
    {
        this.totalCount = totalCount;
    }

    public override void Load(LevelData level)
    {
        base.Load(level);

        var iconPath = "ico_condition_bubble_70x70";

        item.SetIcon(iconPath);
        item.SetTotalValue(totalCount);
        item.SetCurrentValue(this.level.currentBurstBubbleCount, true);

        LevelScene.levelData.onBurstBubblesCollectedCountChange += Update;
        LevelScene.levelData.onBurstBubblesCollectedCountChange += level.OnBubleCountChanged;
    }

    void Update()
    {
        item.SetCurrentValue(level.currentBurstBubbleCount, true);
    }

    public override void Clear()
    {
        base.Clear();
        LevelScene.levelData.onBurstBubblesCollectedCountChange -= Update;
        LevelScene.levelData.onBurstBubblesCollectedCountChange -= level.OnBubleCountChanged;
    }
}

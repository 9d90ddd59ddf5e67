/*
 * Shows the mouse goal using LevelScene.levelData's collected count and the mouse condition's
 * total. It subscribes to the mouse-collected event, and Clear unsubscribes both handlers.
 */
using UnityEngine;

public class MouseMechanicsConditionItem : BaseConditionItem
{

    public MouseMechanicsConditionItem(BaseLevelCondition condition)
    {

    }
    
    public override void Load(LevelData level)
    {
        base.Load(level);

        item.SetIcon("ico_condition_mouse_70x70");
		// The current value is set while the total is still 0 from the prefab, so the tick may
		// show because current ≥ 0. The Update call after the total is set recomputes label and
		// tick against the real goal.
		item.SetCurrentValue(LevelScene.levelData.MousesCollectedCount);
		item.SetTotalValue(LevelScene.levelData.mousesCondition.GetTotalCount());
        Update(LevelScene.levelData.MousesCollectedCount);

        LevelScene.levelData.onMousesCollectedCountChange += Update;
        LevelScene.levelData.onMousesCollectedCountChange += level.OnMouseCountChanged;
    }

    public void Update(int count)
    {
		item.SetCurrentValue(count);
    }

    public override void Clear()
    {
        base.Clear();
        LevelScene.levelData.onMousesCollectedCountChange -= Update;
        LevelScene.levelData.onMousesCollectedCountChange -= level.OnMouseCountChanged;
    }

}

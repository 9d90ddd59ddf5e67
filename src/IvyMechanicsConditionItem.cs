/*
 * Shows the ivy goal. Load reads goal and collected counts from LevelScene.levelData and
 * subscribes to its ivy event. Update shows the passed count and Clear unsubscribes.
 */
using UnityEngine;

public class IvyMechanicsConditionItem : BaseConditionItem {

    public IvyMechanicsConditionItem(BaseLevelCondition condition) {

    }

	public override void Load(LevelData level) {
		base.Load(level);

		item.SetIcon("ico_condition_mummy_34x70");
        item.SetTotalValue(LevelScene.levelData.IvyGoalCount);
		item.SetCurrentValue(LevelScene.levelData.IvyCollectedCount);
        
		LevelScene.levelData.onIvyCollectedCountChange += Update;
        LevelScene.levelData.onIvyCollectedCountChange += level.OnIvyCountChanged;
    }

	/// <summary>
	/// SetCurrentValue already ticks once count ≥ total. This extra check brings back the label
	/// whenever count and total differ, so an overshoot such as 6 of 5 shows the label instead of
	/// the tick.
	/// </summary>
	public void Update(int count) {
		item.SetCurrentValue(count);
		if (item.currentValue != item.totalValue)
		{
			item.label.gameObject.SetActive(true);
			item.tick.gameObject.SetActive(false);
		}
    }

    public override void Clear() {
		base.Clear();
		LevelScene.levelData.onIvyCollectedCountChange -= Update;
        LevelScene.levelData.onIvyCollectedCountChange -= level.OnIvyCountChanged;
    }

}

/*
 * Shows progress toward breaking a number of shells. The target is condition.value and the count
 * starts at 0. Update shows each count from the shell event. Clear removes both handlers.
 */
using UnityEngine;

public class ShellConditionItem : BaseConditionItem {

    BaseLevelCondition condition;

	public ShellConditionItem(BaseLevelCondition condition) {
        this.condition = condition;
	}

	public override void Load(LevelData level) {
		base.Load(level);

		item.SetIcon("ico_condition_1_50x50");
        // Loading also records the board's current shell total in the level as its starting count.
        level.shellStartCount = level.cells.totalShell;
        item.SetTotalValue(condition.value);
		item.SetCurrentValue(0);

		LevelScene.levelData.onShellCountChange += Update;
        LevelScene.levelData.onShellCountChange += level.OnshellCountChanged;
    }

	private void Update(int count) {
		item.SetCurrentValue(count);
    }

    public override void Clear() {
		base.Clear();
        LevelScene.levelData.onShellCountChange -= Update;
        LevelScene.levelData.onShellCountChange -= level.OnshellCountChanged;
    }

} 

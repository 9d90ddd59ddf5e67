/*
 * Tracks line-of-five combos, like the other combo items. Values come from level fields, and
 * Update and the level's combo handler are attached to the passed level's line-of-five event.
 * Clear detaches both from the same level.
 */
using UnityEngine;

public class LineOfFiveConditionItem : BaseConditionItem {

    int totalCount;
    bool conditionComplete;

	public LineOfFiveConditionItem(BaseLevelCondition condition) {

	}

	public override void Load(LevelData level) {
		base.Load(level);

		item.SetIcon("ico_condition_line_of_five");
        item.SetTotalValue(level.totalLineOfFive);
        item.SetCurrentValue(level.currentLineOfFive, true);

        level.onLineOfFiveCollectedCountChange += Update;
        level.onLineOfFiveCollectedCountChange += level.OnComboCountChanged;
    }

	private void Update(int count) {
		item.SetCurrentValue(count);
    }

    public override void Clear() {
		base.Clear();
        level.onLineOfFiveCollectedCountChange -= Update;
        level.onLineOfFiveCollectedCountChange -= level.OnComboCountChanged;
    }
} 

/*
 * Tracks vertical four-in-a-row combos. Both the counts and the event come from the level passed
 * to Load. Update shows each count the event delivers. Clear detaches Update and the level's combo
 * handler.
 */
using UnityEngine;

public class LineOfFourVerConditionItem : BaseConditionItem {

    int totalCount;
    bool conditionComplete;

	public LineOfFourVerConditionItem(BaseLevelCondition condition) {

	}

	public override void Load(LevelData level) {
		base.Load(level);

		item.SetIcon("ico_condition_four_ver");
        item.SetTotalValue(level.totalLineOfFourVer);
        item.SetCurrentValue(level.currentLineOfFourVer, true);

        level.onLineOfFourVerCollectedCountChange += Update;
        level.onLineOfFourVerCollectedCountChange += level.OnComboCountChanged;
    }

	private void Update(int count) {
		item.SetCurrentValue(count);
    }

    public override void Clear() {
		base.Clear();
        level.onLineOfFourVerCollectedCountChange -= Update;
        level.onLineOfFourVerCollectedCountChange -= level.OnComboCountChanged;
    }
} 

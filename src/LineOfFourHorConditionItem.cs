/*
 * Tracks horizontal four-in-a-row combos. Load reads total and current values from level fields
 * and subscribes Update, plus the level's combo handler, on the passed level. Clear removes both
 * from that level.
 */
using UnityEngine;

public class LineOfFourHorConditionItem : BaseConditionItem {

    int totalCount;
    bool conditionComplete;

	public LineOfFourHorConditionItem(BaseLevelCondition condition) {

	}

	public override void Load(LevelData level) {
		base.Load(level);

		item.SetIcon("ico_condition_four_hor");
        item.SetTotalValue(level.totalLineOfFourHor);
        item.SetCurrentValue(level.currentLineOfFourHor, true);

        level.onLineOfFourHorCollectedCountChange += Update;
        level.onLineOfFourHorCollectedCountChange += level.OnComboCountChanged;
    }

	private void Update(int count) {
		item.SetCurrentValue(count);
    }

    public override void Clear() {
		base.Clear();
        level.onLineOfFourHorCollectedCountChange -= Update;
        level.onLineOfFourHorCollectedCountChange -= level.OnComboCountChanged;
    }
} 

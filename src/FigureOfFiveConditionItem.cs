/*
 * Tracks figure-of-five combos. Load takes total and current values from level fields and
 * subscribes on the passed level, not LevelScene.levelData. Update shows the count the event
 * passes in, and the level's combo handler also listens. Clear removes both.
 */
using UnityEngine;

public class FigureOfFiveConditionItem : BaseConditionItem {

    int totalCount;
    bool conditionComplete;

	public FigureOfFiveConditionItem(BaseLevelCondition condition) {

	}

	public override void Load(LevelData level) {
		base.Load(level);

		item.SetIcon("ico_condition_figure_of_five");
        item.SetTotalValue(level.totalFigureOfFive);
        item.SetCurrentValue(level.currentFigureOfFive, true);

        level.onFigureOfFiveCollectedCountChange += Update;
        level.onFigureOfFiveCollectedCountChange += level.OnComboCountChanged;
    }

	private void Update(int count) {
		item.SetCurrentValue(count);
    }

    public override void Clear() {
		base.Clear();
        level.onFigureOfFiveCollectedCountChange -= Update;
        level.onFigureOfFiveCollectedCountChange -= level.OnComboCountChanged;
    }
} 

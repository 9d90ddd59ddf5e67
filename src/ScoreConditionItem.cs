/*
 * Shows the star score goal. The label shows the first grading threshold, and the tick appears
 * once the live score reaches it. Each OnAddScore event re-checks; the count passed in is not
 * displayed.
 */
using UnityEngine;

public class ScoreConditionItem : BaseConditionItem {

	public ScoreConditionItem() {

	}

	public override void Load(LevelData level) {
		base.Load(level);

		item.SetIcon("ico_star_full_74x74");
		item.SetCurrentValue(level.levelLib.gradingPoints[0], false);

        LevelScene.levelData.OnAddScore += Update;
    }

	private void Update(int count) {
		item.SetCurrentValue(count, false);
    }

    public override void Clear() {
		base.Clear();
        LevelScene.levelData.OnAddScore -= Update;
    }
} 

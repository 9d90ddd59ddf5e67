/*
 * Shows bird-collection progress. Load fills the icon, total and collected count, then hooks
 * Update and the level's handler to the bird-collected event. Update recomputes the collected
 * count, and Clear removes both handlers.
 */
using UnityEngine;

public class BirdConditionItem : BaseConditionItem {

    int totalCount;

	public BirdConditionItem(BaseLevelCondition condition) {

	}

	public override void Load(LevelData level) {
		base.Load(level);

		item.SetIcon("bird_00_42x42");
		item.SetTotalValue(this.level.GetBirdTotalCount());
		// Collected is derived from the level rather than stored, e.g. 12 birds total with 5
		// remaining shows 7/12.
		item.SetCurrentValue(this.level.GetBirdTotalCount() - this.level.GetBirdRemainingCount());

		LevelScene.levelData.onBirdCollectedCountChange += Update;
        LevelScene.levelData.onBirdCollectedCountChange += level.OnBirdCollectedChanged;
	}

    private void Update() {
		item.SetCurrentValue(level.GetBirdTotalCount() - level.GetBirdRemainingCount());
    }

    public override void Clear() {
		base.Clear();
		LevelScene.levelData.onBirdCollectedCountChange -= Update;
        LevelScene.levelData.onBirdCollectedCountChange -= level.OnBirdCollectedChanged;
    }

}

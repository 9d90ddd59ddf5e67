/*
 * Shows progress for one bird color. The factory supplies the color and target count. Load picks
 * the sprite from the color id, sets the total and a first value, and subscribes to the level's
 * bird-collected event. On that event Update refreshes the count, and Clear unsubscribes the same
 * two handlers.
 */
using UnityEngine;

public class ColorBirdConditionItem : BaseConditionItem {

    ColorLibItem color;
    int totalCount;

    public ColorBirdConditionItem(ColorLibItem color, int totalCount, BaseLevelCondition condition) {
        this.color = color;
        this.totalCount = totalCount;
    }

    public override void Load(LevelData level) {
        base.Load(level);


        // Ids 1 to 8 map to the same-numbered sprite and id 10 maps to bird_09. Any other id
        // leaves the name empty, so the icon gets an empty sprite name.
        string spriteName = string.Empty;
        if(color.id == 1) {
            spriteName = "bird_01_50x50";
        }
        else if(color.id == 2) {
            spriteName = "bird_02_50x50";
        }
        else if(color.id == 3) {
            spriteName = "bird_03_50x50";
        }
        else if(color.id == 4) {
            spriteName = "bird_04_50x50";
        }
        else if(color.id == 5) {
            spriteName = "bird_05_50x50";
        }
        else if(color.id == 6) {
            spriteName = "bird_06_50x50";
        }
        else if(color.id == 7) {
            spriteName = "bird_07_50x50";
        }
        else if(color.id == 8) {
            spriteName = "bird_08_50x50";
        }
        else if(color.id == 10) {
            spriteName = "bird_09_50x50";
        }

        item.SetIcon(spriteName);
        item.SetTotalValue(totalCount);
		// The first value comes from level-wide color-bird counts, not from this item's color.
		// Update switches to the per-color formula.
		item.SetCurrentValue(this.level.GetTotalColorBirdCountToCollect() - this.level.CalculateColorBirdRemainingCount());

        LevelScene.levelData.onBirdCollectedCountChange += Update;
        LevelScene.levelData.onBirdCollectedCountChange += level.OnBirdCollectedChanged;
    }

    private void Update() {
		// This color's target minus what is still left of it, e.g. a target of 6 with 2 remaining
		// shows 4/6.
		item.SetCurrentValue(totalCount - level.GetColorBirdCountToCollect(color));
    }

    public override void Clear() {
		base.Clear();
		LevelScene.levelData.onBirdCollectedCountChange -= Update;
        LevelScene.levelData.onBirdCollectedCountChange -= level.OnBirdCollectedChanged;
    }

}

/*
 * Shows progress for collecting gems of one color. Load maps the color id to a gem sprite, sets
 * target and collected counts, and subscribes Update to the level's color-collected event. Update
 * and the first value both show target minus what remains for that color. Clear unsubscribes.
 */
using UnityEngine;

public class ColorConditionItem : BaseConditionItem {

    ColorLibItem color;
    int totalCount;

	public ColorConditionItem(ColorLibItem color, int totalCount, BaseLevelCondition condition) {
        this.color = color;
        this.totalCount = totalCount;
	}

	public override void Load(LevelData level) {
        base.Load(level);

        string spriteName = string.Empty;

        // With a null color the prefab is still spawned, but no icon, values or subscription are
        // set. The widget keeps its prefab defaults and never updates. Clear's unsubscribe then
        // has nothing to remove and does nothing.
        if (color == null)
        {
            return;
        }

        // Most ids map to the same-numbered sprite, but id 8 uses gem_09 and id 10 uses gem_08.
        // Ids 29 to 33 use 70x70 sprites. An unlisted id leaves the name empty.
        if (color.id == 1) {
            spriteName = "gem_01_50x50";
        }
        else if (color.id == 2) {
            spriteName = "gem_02_50x50";
        }
        else if (color.id == 3) {
            spriteName = "gem_03_50x50";
        }
        else if(color.id == 4) {
            spriteName = "gem_04_50x50";
        }
        else if (color.id == 5) {
            spriteName = "gem_05_50x50";
        }
        else if(color.id == 6) {
            spriteName = "gem_06_50x50";
        }
        else if (color.id == 7) {
            spriteName = "gem_07_50x50";
        }
        else if (color.id == 8) {
            spriteName = "gem_09_50x50";
        }
        else if (color.id == 10) {
            spriteName = "gem_08_50x50";
        }
        else if (color.id == 18) {
            spriteName = "gem_18_50x50";
        }
        else if (color.id == 29) {
            spriteName = "gem_29_70x70";
        }
        else if (color.id == 30) {
            spriteName = "gem_30_70x70";
        }
        else if (color.id == 31) {
            spriteName = "gem_31_70x70";
        }
        else if (color.id == 32) {
            spriteName = "gem_32_70x70";
        }
        else if (color.id == 33) {
            spriteName = "gem_33_70x70";
        }

        item.SetIcon(spriteName);
        item.SetTotalValue(totalCount);
		// For example, a target of 10 with 3 still to collect shows 7/10.
		item.SetCurrentValue(totalCount - this.level.GetColorCountToCollect(color));

		LevelScene.levelData.onColorCollectedCountChange += Update;
	}

	private void Update() {
		item.SetCurrentValue(totalCount - level.GetColorCountToCollect(color));
	}

	public override void Clear() {
		base.Clear();
		LevelScene.levelData.onColorCollectedCountChange -= Update;
	}
}

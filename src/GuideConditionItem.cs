/*
 * Shows progress for dropping one rune type. The factory supplies the gem and target. Load maps
 * the gem id to a rune sprite and subscribes to the level's drop-down event. Update and
 * CollectedCount derive collected as target minus remaining. Clear unsubscribes both handlers.
 */
using UnityEngine;

public class GuideConditionItem : BaseConditionItem {

    int totalCount;
    GemLibItem gem;

    public GuideConditionItem(GemLibItem gem, int totalCount, BaseLevelCondition condition) {
        this.gem = gem;
        this.totalCount = totalCount;
    }

	public override void Load(LevelData level) {
        base.Load(level);

        // Only gem ids 10, 6, 11, 18 and 19 have sprites. Any other id leaves the name empty.
        // These sprite names, trimmed by the panel, are what ConditionRune searches for.
        string spriteName = string.Empty;
        if(gem.id == 10) {
            spriteName = "rune_1_50x50";
        }
        else if(gem.id == 6) {
            spriteName = "rune_2_50x50";
        }
        else if(gem.id == 11) {
            spriteName = "rune_3_50x50";
        }
        else if(gem.id == 18) {
            spriteName = "rune_18_50x50";
        }
        else if(gem.id == 19) {
            spriteName = "rune_19_50x50";
        }

        item.SetIcon(spriteName);
		item.SetTotalValue(totalCount);
		item.SetCurrentValue(CollectedCount);

        LevelScene.levelData.onDropDownCountChange += Update;
        LevelScene.levelData.onDropDownCountChange += level.OnGuideCountChanged;
    }

    void Update() {
        item.SetCurrentValue(CollectedCount);
    }

    /// <summary>
    /// Recomputed on every read, e.g. a target of 5 with 2 runes still to drop gives 3.
    /// </summary>
    public int CollectedCount {
        get {
            return totalCount - level.GetRuneCountToCollect(gem);
        }
    }

    public override void Clear() {
		base.Clear();
        LevelScene.levelData.onDropDownCountChange -= Update;
        LevelScene.levelData.onDropDownCountChange -= level.OnGuideCountChanged;
    }

}

/*
 * Shows the feed-the-cat goal in the level's condition list, with a total from the level data and
 * a count driven by the onFeedCatCollectedCountChange event.
 */
using UnityEngine;

public class FeedCatConditionItem : BaseConditionItem
{
    public FeedCatConditionItem(BaseLevelCondition condition){}

    public override void Load(LevelData level)
    {
        base.Load(level);
        item.SetIcon("ico_condition_feed_cat_70x70");
        item.SetTotalValue(LevelScene.levelData.feedCatCondition.value);
        item.SetCurrentValue(0, true);

        // Clear removes these same two handlers, so each Load must be paired with a Clear to avoid
        // duplicate updates.
        LevelScene.levelData.onFeedCatCollectedCountChange += Update;
        LevelScene.levelData.onFeedCatCollectedCountChange += level.OnCatFeedCountChanged;
    }

    public void Update(int count)
    {
        item.SetCurrentValue(count, true);

        // Only the unfinished case is handled here; at or above the total, the label and tick are
        // not changed.
        if (item.currentValue < item.totalValue)
        {
            item.label.gameObject.SetActive(true);
            item.tick.gameObject.SetActive(false);
        }
    }

    public override void Clear()
    {
        base.Clear();

        LevelScene.levelData.onFeedCatCollectedCountChange -= Update;
        LevelScene.levelData.onFeedCatCollectedCountChange -= level.OnCatFeedCountChanged;
    }
}

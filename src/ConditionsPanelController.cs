/*
 * Builds the level's conditions panel on Start. It creates a score item plus the factory's items
 * for each level condition, loads each one and reparents it under the grid. It names each widget
 * after its icon and adds a TweenPosition animator to each. It then sizes the grid background and
 * registers the item list in a static dictionary keyed by orientation, which ConditionRune reads
 * to find targets.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionsPanelController : MonoBehaviour 
{
	[SerializeField] UISprite background;
	[SerializeField] UIGrid conditionsGrid;
	[SerializeField] int orientation;
    /// <summary>
    /// Static and keyed by folded orientation. Each load replaces its orientation's entry, so it
    /// holds the most recently loaded panel per orientation.
    /// </summary>
    public static Dictionary<ScreenOrientation, List<BaseConditionItem>> panel =
        new Dictionary<ScreenOrientation, List<BaseConditionItem>>();

    LevelData level;
	List<BaseConditionItem> items = new List<BaseConditionItem>();
	List<TweenPosition> animatorsList = new List<TweenPosition>();

	public List<TweenPosition> AnimatorsList { get { return animatorsList; } }

	void Start()
    {
		Load(LevelScene.levelData);
	}

	void Load(LevelData level) {
		this.level = level;

		// The score item is always first, so conditions start at index 1.
		items = CreateItems();
		foreach (BaseConditionItem item in items) {
			item.Load(this.level);
			item.item.transform.parent = conditionsGrid.transform;
			var sprite = item.item.transform.Find("Icon").GetComponent<UISprite>();
			// The widget name is the icon sprite name minus its last underscore part, e.g.
			// "rune_1_50x50" becomes "rune_1", which ConditionRune matches by name. A name with no
			// underscore is kept whole.
			if (sprite.spriteName.Contains("_"))
			{
				item.item.name = sprite.spriteName.Substring(0, sprite.spriteName.LastIndexOf("_"));
			}
			else
			{
				item.item.name = sprite.spriteName;
			}
			item.item.transform.localScale = Vector3.one;

			animatorsList.Add(item.item.gameObject.AddComponent<TweenPosition>().SetupForLevelAnimation());
		}

		int width;

		// Orientation 0 stacks items vertically. The background height is items × cellHeight + 40,
		// e.g. 4 items at 80 gives 360. Otherwise the width grows the same way.
		if(orientation == 0) {
			width = items.Count * (int)conditionsGrid.GetComponent<UIGrid>().cellHeight;
			conditionsGrid.GetComponent<UISprite>().height = width + 40;
		}
		else {
			width = items.Count * (int)conditionsGrid.GetComponent<UIGrid>().cellWidth;
			conditionsGrid.GetComponent<UISprite>().width = width + 40;
		}

		conditionsGrid.Reposition();
        ScreenOrientation so;
        if (Screen.orientation == ScreenOrientation.Landscape
            || Screen.orientation == ScreenOrientation.LandscapeLeft
            || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            so = ScreenOrientation.LandscapeLeft;
        }
        else
        {
            so = ScreenOrientation.Portrait;
        }
        // Remove then Add replaces any earlier entry; Add alone would throw on a duplicate key.
        panel.Remove(so);
        panel.Add(so, items);
    }

	List<BaseConditionItem> CreateItems() {
		var result = new List<BaseConditionItem>();

		result.Add(new ScoreConditionItem());

		foreach (BaseLevelCondition condition in level.levelLib.conditions.allConditions) {
			result.AddRange(ConditionItemFactory.CreateItems(condition));
		}

		return result;
	}

}

/*
 * Maps each level condition to the widget objects that display it. CreateItems switches on the
 * condition's type. Single-goal types get one item, and per-color or per-rune conditions get one
 * item per key in their counts. Combo conditions are split by combo kind. The panel adds every
 * returned list to its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionItemFactory {

	public static List<BaseConditionItem> CreateItems(BaseLevelCondition condition) {
		// The integer type is cast to ConditionType. Any type not listed falls through to return
		// null instead of a list.
		switch ((ConditionType) condition.type) {
			// Both shell types share one widget.
			case ConditionType.SHELL:
            case ConditionType.DESTROY_SHELLS:
                return new List<BaseConditionItem> { new ShellConditionItem(condition) };

			case ConditionType.CELL:
                // If the condition is not of the expected subclass, the as-cast gives null, and
                // the helper throws when it reads counts.
                return CreateGuideItems(condition as GuideLevelCondition);

            case ConditionType.COLOR:
                return CreateColorItems(condition as ColorLevelCondition);

            case ConditionType.COLOR_BIRD:
                return CreateColorBirdItems(condition as ColorBirdLevelCondition);

            case ConditionType.BIRD:
                return new List<BaseConditionItem> { new BirdConditionItem(condition) };

			case ConditionType.TIMER_BOMB:
				return new List<BaseConditionItem> { new TimerBombConditionItem(condition) };

            case ConditionType.COMBO:
				return new List<BaseConditionItem> { CreateComboItem(condition as ComboLevelCondition) };

			case ConditionType.CHEST:
				// Chest and bubble items receive only the condition's value, not the condition
				// itself.
				return new List<BaseConditionItem> { new ChestConditionItem(condition.value) };

			case ConditionType.BUBBLE:
				return new List<BaseConditionItem> { new BubbleConditionItem(condition.value) };

			case ConditionType.IVY:
				return new List<BaseConditionItem> { new IvyMechanicsConditionItem(condition) };


            case ConditionType.SNITCHES:
                return new List<BaseConditionItem> { new SnitchesConditionItem(condition) };


            case ConditionType.FEED_CAT:
                return new List<BaseConditionItem> { new FeedCatConditionItem(condition) };

            case ConditionType.MOUSE:
                return new List<BaseConditionItem> { new MouseMechanicsConditionItem(condition) };
        }

        return null;
    }

    /// <summary>
    /// One guide item per counts key. The rune is looked up in GemLibrary by key and its target is
    /// taken from counts. Order follows counts.Keys.
    /// </summary>
    static List<BaseConditionItem> CreateGuideItems(GuideLevelCondition condition) {
        var result = new List<BaseConditionItem>();
        foreach (int key in condition.counts.Keys) {
            result.Add(new GuideConditionItem(GemLibrary.instance.GetItem(key), condition.counts.GetValue(key), condition));
        }
        return result;
    }

    /// <summary>
    /// Same pattern as the guide items, but colors come from ColorLibrary.
    /// </summary>
    static List<BaseConditionItem> CreateColorItems(ColorLevelCondition condition) {
        var result = new List<BaseConditionItem>();
        foreach (int key in condition.counts.Keys) {
            result.Add(new ColorConditionItem(ColorLibrary.instance.GetItem(key), condition.counts.GetValue(key), condition));
        }
        return result;
    }

    static List<BaseConditionItem> CreateColorBirdItems(ColorBirdLevelCondition condition) {
        var result = new List<BaseConditionItem>();
        foreach (int key in condition.counts.Keys) {
            result.Add(new ColorBirdConditionItem(ColorLibrary.instance.GetItem(key), condition.counts.GetValue(key), condition));
        }
        return result;
    }

    /// <summary>
    /// comboType 0 is figure of five, 1 vertical four, 2 horizontal four and 3 line of five. Any
    /// other value returns null, which ends up as a null element in the single-item list.
    /// </summary>
    static BaseConditionItem CreateComboItem(ComboLevelCondition condition) {
        switch(condition.comboType) {
            case 0:
                return new FigureOfFiveConditionItem(condition);
            case 1:
                return new LineOfFourVerConditionItem(condition);
            case 2:
                return new LineOfFourHorConditionItem(condition);
            case 3:
                return new LineOfFiveConditionItem(condition);
            default:
                return null;    
        }
    }
}

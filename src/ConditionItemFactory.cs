using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns one level condition into its goal entries. Colour, bird-colour and cell conditions give
/// one entry per key.
/// </summary>
public class ConditionItemFactory {

	public static List<BaseConditionItem> CreateItems(BaseLevelCondition condition) {
		// Condition types without a case return null.
		switch ((ConditionType) condition.type) {
			case ConditionType.SHELL:
            case ConditionType.DESTROY_SHELLS:
                var items = new List<BaseConditionItem>();
				items.Add(new ShellConditionItem(condition));
				return items;

			case ConditionType.CELL:
                // The as-casts give null when the runtime type does not match, and the helpers
                // then fail on condition.counts.
                return CreateGuideItems(condition as GuideLevelCondition);

            case ConditionType.COLOR:
                return CreateColorItems(condition as ColorLevelCondition);

            case ConditionType.COLOR_BIRD:
                return CreateColorBirdItems(condition as ColorBirdLevelCondition);

            case ConditionType.BIRD:
                var items2 = new List<BaseConditionItem>();
				items2.Add(new BirdConditionItem(condition));
				return items2;

			case ConditionType.TIMER_BOMB:
				var items3 = new List<BaseConditionItem>();
				items3.Add(new TimerBombConditionItem(condition));
				return items3;

            case ConditionType.COMBO:
				var items4 = new List<BaseConditionItem>();
				items4.Add(CreateComboItem(condition as ComboLevelCondition));
                return items4;

			case ConditionType.CHEST:
				var items5 = new List<BaseConditionItem>();
				// These two entries receive only condition.value rather than the whole condition.
				items5.Add(new ChestConditionItem(condition.value));
				return items5;

			case ConditionType.BUBBLE:
				var items6 = new List<BaseConditionItem>();
				items6.Add(new BubbleConditionItem(condition.value));
				return items6;

			case ConditionType.IVY:
				var items7 = new List<BaseConditionItem>();
				items7.Add(new IvyMechanicsConditionItem(condition));
				return items7;


            case ConditionType.SNITCHES:
                var items8 = new List<BaseConditionItem>();
                items8.Add(new SnitchesConditionItem(condition));
                return items8;


            case ConditionType.FEED_CAT:
                var items9 = new List<BaseConditionItem>();
                items9.Add(new FeedCatConditionItem(condition));
                return items9;

            case ConditionType.MOUSE:
                var items10 = new List<BaseConditionItem>();
                items10.Add(new MouseMechanicsConditionItem(condition));
                return items10;
        }

        return null;
    }

    /// <summary>
    /// Cell conditions become rune entries; each key is a gem id looked up in GemLibrary.
    /// </summary>
    static List<BaseConditionItem> CreateGuideItems(GuideLevelCondition condition) {
        var result = new List<BaseConditionItem>();
        foreach (int key in condition.counts.Keys) {
            result.Add(new GuideConditionItem(GemLibrary.instance.GetItem(key), condition.counts.GetValue(key), condition));
        }
        return result;
    }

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

    static BaseConditionItem CreateComboItem(ComboLevelCondition condition) {
        // Combo types 0 to 3 pick a shape. Any other type returns null, and that null is added to
        // the list.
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

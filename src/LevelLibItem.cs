/*
 * Describes one level: its serialized settings, goals and board cells, plus helper types for
 * cells, portals, colour shells, preset fills and the move restriction. Load first lets the base
 * class fill fields by name, then sets the restriction default, builds the conditions and the cell
 * list, and swaps null lists for empty ones so later queries can iterate them. The query members
 * compare the string fields with the static constants, look up the map through MapLibrary, and
 * turn a score into stars from gradingPoints. Load has to run before these queries, and worldID
 * needs MapLibrary.instance to have been initialised.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;



// Level configuration
[System.Serializable]
public class LevelLibItem : BaseLibItem
{
    // Level type
    public static string TYPE_USUAL = "usual";
    /// <summary>
    /// These are plain static strings compared by value with ==, so a type string that matches none
    /// of them makes every is...Type property false.
    /// </summary>
    public static string TYPE_BONUS = "bonus";
    public static string TYPE_SPECIAL = "special";
    public static string TYPE_ADV = "advertising";
    public static string TYPE_REPLACE = "mobile";

    // Special generators IDs
    public static int ID_MOVABLE_GARBAGE_GENERATOR = 1;
    /// <summary>
    /// HasGeneratorID tests specialGeneratorIDs against these values.
    /// </summary>
    public static int ID_ANTILINE_GARBAGE_GENERATOR = 2;
    public static int ID_TIMER_BOMB_GENERATOR = 3;
    public static int ID_WHIRL_GENERATOR = 5;
    public static int ID_TORNADO_GENERATOR = 6;
    public static int ID_SNITCH_GENERATOR = 7;
    public static int ID_BUBBLE_GENERATOR = 8;

    // Winning actions values
    public static string WINNING_ACTION_LINE = "line";
    public static string WINNING_ACTION_CLEW = "clew";

    // Drops
    [SerializeField]
    public Drops dropsPoints1;

    [SerializeField]
    public Drops dropsPoints2;

    [SerializeField]
    public Drops dropsPoints3;

    //////////////////////////////////////////////////////////////////////////
    // Needs
    [SerializeField]
    public Needs needs;

    //////////////////////////////////////////////////////////////////////////
    // Type
    [SerializeField]
    public string type;

    // Grading points list
    [SerializeField]
    public List<int> gradingPoints;

    // Colors list
    [SerializeField]
    public List<int> colors;

    // Restriction
    [SerializeField]
    public LevelRestriction restriction;

    // BoostBeforeStart
    [SerializeField]
    public List<int> boostBeforeStarts;

    // BoostAfterStart
    [SerializeField]
    public List<int> boostAfterStarts;

    // BoostAfterLosing
    [SerializeField]
    public List<int> boostAfterLosing;

    // CustomFillColor
    [SerializeField]
    public List<CustomFillColorStruct> customFillColors;

    // Generate by algorithm
    [SerializeField]
    public bool isFreeGreneration;

    // Map ID
    [SerializeField]
    public int globalMapID;

    // Dot ID
    [SerializeField]
    public int dotID;

    // Winning action
    [SerializeField]
    public string winningAction;

    // IsGenerateMovableGarbage
    [SerializeField]
    public bool isGenerateMovableGarbage;

    // AdditionalDescription
    [SerializeField]
    public string additionalDescription;

    // SpecialGenerator
    [SerializeField]
    public List<int> specialGeneratorIDs;

    // Conditions
    [SerializeField]
    public LevelConditions conditions;

    // BoardPosition
    [SerializeField]
    public int rowCount;

    [SerializeField]
    public int colCount;

    [SerializeField]
    public int rowOffset;

    [SerializeField]
    public int colOffset;

    // CellsList
    [SerializeField]
    public List<FieldCellStruct> cells;

    // TimerBombs
    [SerializeField]
    public int timerBombMaxInterval;

    [SerializeField]
    public int timerBombTurnsCount;

    [SerializeField]
    public bool generateTimerBombs;

    // Snitch
    public int totalSnitches;
    public int aliveSnitches;
    public float probabilitySnitches;

    // Whirl proobability
    [SerializeField]
    public float whirlProbability;

    // Bubble proobability
    [SerializeField]
    public float bubbleProbability;

    // Сколько ходов каждое торнадо будет существовать
    [SerializeField]
    public int tornadoDelay = 1;

    // Период жизни торнадо
    [SerializeField]
    public int tornadoPeriod = 1;

    // Максимум торнадо, которые могут создать
    [SerializeField]
    public int whirlMaxCount = int.MaxValue;

    // Максимум торнадо на поле
    [SerializeField]
    public int whirlOnFieldCount = int.MaxValue;

    // Сколько слоев пузырей для уровня
    [SerializeField]
    public int bubbleLayerCount = 1;

    // Level replace id
    [SerializeField]
    public int replaceLvlID;


    public LevelLibItem()
    {

    }

    /// <summary>
    /// Reads a level entry: the fields by name, the goals from "condition_list" and the cells from
    /// "field" (one FieldMap entry a cell). Lists and needs left out of the entry are empty.
    /// </summary>
    public override void Load(JToken source)
    {
        // base.Load must come first, because the steps below read or overwrite fields it may have
        // set. A restriction it filled in is kept; otherwise the default built from a null token
        // has a null type and value 0, so isTurnType is false.
        base.Load(source);
        if (restriction == null)
            restriction = new LevelRestriction(null);
        // Conditions and cells are rebuilt from the source on every call, replacing anything
        // base.Load put there, so a second Load does not duplicate cells.
        conditions = new LevelConditions(source);
        cells = new List<FieldCellStruct>();
        if (source["field"] != null)
        {
            foreach (JToken cell in source["field"])
            {
                // A cell without portal or colour shell gets empty ones (id 0, colour 0), as the serialized data had.
                var cellStruct = new FieldCellStruct(new FieldMap(cell));
                // The placeholder portal's type "" is not "input", so its isInput is false.
                cellStruct.portal = cellStruct.portal ?? new CellPortalStruct(new JObject { { "id", 0 }, { "type", "" } });
                cellStruct.colorShell = cellStruct.colorShell ?? new CellColorShellStruct(new JObject { { "id", 0 }, { "color_id", 0 } });
                cells.Add(cellStruct);
            }
        }
        // After this block none of these lists is null, though any may be empty; an empty
        // gradingPoints still makes GetCompleteStarsCount throw.
        gradingPoints = gradingPoints ?? new List<int>();
        colors = colors ?? new List<int>();
        boostBeforeStarts = boostBeforeStarts ?? new List<int>();
        boostAfterStarts = boostAfterStarts ?? new List<int>();
        boostAfterLosing = boostAfterLosing ?? new List<int>();
        customFillColors = customFillColors ?? new List<CustomFillColorStruct>();
        specialGeneratorIDs = specialGeneratorIDs ?? new List<int>();
    }

    public BaseLevelCondition FindCondition(int conditionType)
    {
        // allConditions is rebuilt on each call, and the scan returns the first condition whose
        // type matches, in the list order set there. The result is null when nothing matches, as
        // with a level that has no condition of that type.
        foreach (var condition in this.conditions.allConditions)
        {
            if (condition.type == conditionType)
                return condition;
        }

        return null;
    }


    // WorldID
    public int worldID
    {
        get
        {
            // MapLibrary.GetItem falls back to the nearest lower existing map id and then to id 1.
            // For example, globalMapID 7 with no map 7 uses map 6 if it exists. The result is 0
            // only when even that lookup yields null.
            var mapItem = MapLibrary.instance.GetItem(this.globalMapID);
            return mapItem != null ? mapItem.worldID : 0;
        }
    }

    // IsWinningActionLine
    public bool isWinningActionLine
    {
        get
        {
            // A null or unknown winningAction makes both this and isWinningActionClew false.
            return this.winningAction == LevelLibItem.WINNING_ACTION_LINE;
        }
    }

    // IsWinningActionClew
    public bool isWinningActionClew
    {
        get
        {
            return this.winningAction == LevelLibItem.WINNING_ACTION_CLEW;
        }
    }

    // HasSpecialGeneratorID
    public bool HasGeneratorID(int id)
    {
        // The list is empty after Load when the entry lists no generators, which gives false for
        // every id.
        return this.specialGeneratorIDs.IndexOf(id) >= 0;
    }

    // IsUsualType
    public bool isUsualType
    {
        get
        {
            return this.type == LevelLibItem.TYPE_USUAL;
        }
    }

    // IsSpecialType
    public bool isSpecialType
    {
        get
        {
            return this.type == LevelLibItem.TYPE_SPECIAL;
        }
    }

    // IsBonusType
    public bool isBonusType
    {
        get
        {
            return this.type == LevelLibItem.TYPE_BONUS;
        }
    }

    // IsAdvType
    public bool isAdvType
    {
        get
        {
            return this.type == LevelLibItem.TYPE_ADV;
        }
    }

    // isReplaceType
    public bool isReplaceType
    {
        get
        {
            return this.type == LevelLibItem.TYPE_REPLACE;
        }
    }

    // GetCompleteStarsCount
    public int GetCompleteStarsCount(int points)
    {
        // Walks the grades from the highest down and returns the first one the score reaches, as a
        // 1-based star count. With three grades at 1000, 2000 and 3000, a score of 2500 fails at
        // index 2, passes at index 1 and gives 2 stars; a score of 500 gives 0. gradingPoints
        // needs at least GRADING_COUNT entries, or the indexing throws.
        for (var i = LevelLibrary.GRADING_COUNT - 1; i >= 0; i--)
        {
            if (points >= this.gradingPoints[i])
                return (i + 1);
        }

        return 0;
    }
}


//////////////////////////////////////////////////////////////////////////
// Struct that determines the colors of specific cells
[System.Serializable]
public class FieldCellStruct
{
    [SerializeField]
    public int row;

    [SerializeField]
    public int col;

    [SerializeField]
    public List<int> elements = new List<int>();

    [SerializeField]
    public CellPortalStruct portal;


    [SerializeField]
    public CellColorShellStruct colorShell;

    public FieldCellStruct(FieldMap source)
    {
        // The row comes from the map entry's y and the column from its x, so the pair is stored in
        // the reverse of x/y order.
        this.row = source.y;
        this.col = source.x;
        this.elements = source.elements;
        this.portal = source.portal;
        this.colorShell = source.colorShell;
    }

    /// <summary>
    /// Shifts the cell by subtraction: row 5, col 3 with decrements 2 and 1 becomes row 3, col 2.
    /// Results below zero are not checked.
    /// </summary>
    public void TranslatePos(int rowDecrement, int colDecrement)
    {
        this.row -= rowDecrement;
        this.col -= colDecrement;
    }
}

[System.Serializable]
public class CellPortalStruct
{
    [SerializeField]
    public int id;

    [SerializeField]
    public bool isInput;

    /// <summary>
    /// isInput is true only for the exact text "input"; any other type, including the empty
    /// placeholder, counts as not input.
    /// </summary>
    public CellPortalStruct(JToken source)
    {
        this.id = (int)source["id"];
        this.isInput = source["type"].ToString() == "input";
    }
}


[System.Serializable]
public class CellColorShellStruct
{
    [SerializeField]
    public int element;

    [SerializeField]
    public int color;

    public CellColorShellStruct(JToken source)
    {
        // The shell's element is read from "id" and its colour from "color_id".
        this.element = (int)source["id"];
        this.color = (int)source["color_id"];
    }
}


//////////////////////////////////////////////////////////////////////////
// Struct that determines the colors of specific cells
[System.Serializable]
public class CustomFillColorStruct
{
    [SerializeField]
    public int row;

    [SerializeField]
    public int col;

    // GEM ID
    [SerializeField]
    public int gem;

    // Color index
    [SerializeField]
    public int color;

    [SerializeField]
    public string isVerticalLine;


    /// <summary>
    /// Position "x" and "y" are required, with x going to col and y to row. Colour, gem and the
    /// vertical flag are optional and stay 0 or null when absent. is_vertical is kept as the
    /// token's text, not parsed into a bool.
    /// </summary>
    public CustomFillColorStruct(JToken source)
    {
        this.col = (int)source["x"];
        this.row = (int)source["y"];

        if (source["color_id"] != null)
            this.color = (int)source["color_id"];
        if (source["gem_id"] != null)
            this.gem = (int)source["gem_id"];
        if (source["is_vertical"] != null)
            this.isVerticalLine = source["is_vertical"].ToString();
    }

    public void TranslatePos(int rowDecrement, int colDecrement)
    {
        this.row -= rowDecrement;
        this.col -= colDecrement;
    }

    public bool isRune
    {
        get
        {
            // The other flags each compare gem with one id, but this one checks membership in
            // GemLibrary's guidable gem list. An absent gem_id leaves gem at 0.
            return GemLibrary.instance.guidableGemList.Contains(this.gem);
        }
    }

    public bool isLine
    {
        get
        {
            return this.gem == GemLibrary.ID_LINE;
        }
    }

    public bool isBomb
    {
        get
        {
            return this.gem == GemLibrary.ID_BOMB;
        }
    }

    public bool isColorBomb
    {
        get
        {
            return this.gem == GemLibrary.ID_COLOR_BOMB;
        }
    }

    public bool isBird
    {
        get
        {
            return this.gem == GemLibrary.ID_BIRD;
        }
    }

    public bool isTimerBomb
    {
        get
        {
            return this.gem == GemLibrary.ID_TIMER_BOMB;
        }
    }

    public bool isCatBomb
    {
        get
        {
            return this.gem == GemLibrary.ID_CAT_BOMB;
        }
    }

    public bool isSnitch
    {
        get
        {
            return this.gem == GemLibrary.ID_SNITCH;
        }
    }

    public bool isFish
    {
        get
        {
            return this.gem == GemLibrary.ID_FISH;
        }
    }

    public bool isMouse
    {
        get
        {
            return this.gem == GemLibrary.ID_MOUSE;
        }
    }
}


[System.Serializable]
public class LevelRestriction
{
    /// <summary>
    /// This is private, so callers test for it through isTurnType rather than comparing strings.
    /// </summary>
    private static string TYPE_TURN = "on_count_action";
    
    [SerializeField]
    public string type;

    [SerializeField]
    public int value;

    public LevelRestriction(JToken source)
    {
        // A null source, which LevelLibItem.Load passes for its default, leaves type null and
        // value 0.
        if (source != null)
        {
            this.type = source["type"].ToString();
            this.value = (int)source["value"];
        }
    }

    public bool isTurnType
    {
        get
        {
            return this.type == LevelRestriction.TYPE_TURN;
        }
    }
}

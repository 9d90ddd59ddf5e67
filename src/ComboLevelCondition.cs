/*
 * Level condition built from a separate combo token whose "type" and "count" are read in the
 * constructor. Load is overridden empty, so this class reads nothing more from the source.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;


[Serializable]
public class ComboLevelCondition : BaseLevelCondition
{
    public int comboType;
    public int comboCount;

    public ComboLevelCondition(JToken comboSource, JToken source) : base(source)
    {
        // Both keys must be present and numeric, because the conversions to int are not guarded.
        comboType = (int)comboSource["type"];
        comboCount = (int)comboSource["count"];
    }

    public override void Load(JToken source)
    {
    }

    public override string localeName
    {
        get
        {
            // Combo types 0 to 3 map to locale keys, and any other value yields string.Empty; for
            // example, type 4 gives string.Empty.
            switch (comboType)
            {
                case 0:
                    return "figureOfFive";
                case 1:
                    return "lineOfFourVer";
                case 2:
                    return "lineOfFourHor";
                case 3:
                    return "lineOfFive";
                default:
                    return string.Empty;
            }
        }
    }
}

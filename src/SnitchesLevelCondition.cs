/*
 * Built by LevelConditions for type 16 entries; parsing is left to BaseLevelCondition, and only
 * localeName changes, to "snitches".
 */
using System;
using Newtonsoft.Json.Linq;


[Serializable]
public class SnitchesLevelCondition : BaseLevelCondition
{
    public SnitchesLevelCondition(JToken source)
        : base(source)
    {

    }


    public override string localeName
    {
        get
        {
            return "snitches";
        }
    }
}

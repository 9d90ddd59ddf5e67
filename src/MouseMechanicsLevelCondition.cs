/*
 * Built by LevelConditions for type 13 entries; BaseLevelCondition does the parsing, and only
 * localeName is overridden, to "mouse".
 */
using System;
using Newtonsoft.Json.Linq;


[Serializable]
public class MouseMechanicsLevelCondition : BaseLevelCondition
{
    public MouseMechanicsLevelCondition(JToken source)
        : base(source)
    {

    }

    public override string localeName
    {
        get
        {
            return "mouse";
        }
    }
}

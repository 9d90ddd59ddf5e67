/*
 * Level condition that keeps the base loading unchanged and supplies only the locale key "ivy".
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;


[Serializable]
public class IvyMechanicsLevelCondition : BaseLevelCondition
{
    public IvyMechanicsLevelCondition(JToken source) : base(source)
    {
    }

    public override string localeName
    {
        get
        {
            return "ivy";
        }
    }
}

/*
 * Level condition for chests whose Load defers wholly to the base and which supplies only the
 * locale key "chest".
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;


[Serializable]
public class ChestLevelCondition : BaseLevelCondition
{
    public ChestLevelCondition(JToken source) : base(source)
    {
    }

    public override void Load(JToken source)
    {
        base.Load(source);
    }

    public override string localeName
    {
        get
        {
            return "chest";
        }
    }
}

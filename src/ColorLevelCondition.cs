/*
 * Level condition whose Load sets the collection library name to "color" before the base load
 * runs, with "gems" as its locale key.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;


[Serializable]
public class ColorLevelCondition : BaseLevelCondition
{
    public ColorLevelCondition(JToken source) : base(source)
    {
    }

    public override void Load(JToken source)
    {
        collectionLibraryName = "color";
        base.Load(source);
    }

    public override string localeName
    {
        get
        {
            return "gems";
        }
    }
}

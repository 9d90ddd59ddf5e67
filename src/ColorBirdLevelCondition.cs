/*
 * Level condition whose Load sets the collection library name to "color" before the base load
 * runs, and whose locale key is "colorBird".
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;


[Serializable]
public class ColorBirdLevelCondition : BaseLevelCondition
{
    public ColorBirdLevelCondition(JToken source) : base(source)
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
            return "colorBird";
        }
    }
}

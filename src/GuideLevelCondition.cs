/*
 * Level condition whose Load sets the collection library name to "gem" before the base load. It
 * uses "dropDown" as its locale key and returns "drop" for its hint, level title pillow and pillow
 * names.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;


[Serializable]
public class GuideLevelCondition : BaseLevelCondition
{
    public GuideLevelCondition(JToken source) : base(source)
    {
    }

    public override void Load(JToken source)
    {
        collectionLibraryName = "gem";
        base.Load(source);
    }

    public override string localeName
    {
        get
        {
            return "dropDown";
        }
    }

    public override string hintName
    {
        get
        {
            return "drop";
        }
    }

    public override string levelTitlePillowName
    {
        get
        {
            return "drop";
        }
    }

    public override string pillowName
    {
        get
        {
            return "drop";
        }
    }
}

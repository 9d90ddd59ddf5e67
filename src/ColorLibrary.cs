/*
 * Holds the list of colour items loaded from JSON and, once Init has passed them to the base
 * library, exposes itself through a static instance. GetItem casts the base lookup to
 * ColorLibItem.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class ColorLibrary : BaseLibrary
{
    [SerializeField]
    public List<ColorLibItem> items = new List<ColorLibItem>();

    public static new ColorLibrary instance
    {
        get;
        private set;
    }

    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }


    public override void Init()
    {
        base.Init<ColorLibItem>(items);
        instance = this;
    }

    public new ColorLibItem GetItem(int id)
    {
        return (ColorLibItem)base.GetBaseItem(id);
    }
}

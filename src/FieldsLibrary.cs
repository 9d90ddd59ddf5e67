/*
 * Holds the list of field layout items and, after Init passes them to the base library, exposes
 * itself through a static instance.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class FieldsLibrary : BaseLibrary
{
    [SerializeField]
    public List<FieldsLibItem> items = new List<FieldsLibItem>();

    public static new FieldsLibrary instance
    {
        get;
        private set;
    }

    public override void Init()
    {
        base.Init<FieldsLibItem>(items);
        instance = this;
    }
}

/*
 * A drop entry built from JSON, taking its library item from id and its count from count; it never
 * reports itself empty, even when count is 0.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class BoostDropItem : BaseDropItem
{
    [SerializeField]
    public int libItem = 0;

    public BoostDropItem(JToken source) : base(source)
    {
        libItem = (int)source["id"];
        count = (int)source["count"];
    }

    public override bool isEmpty { get { return false; } }
}

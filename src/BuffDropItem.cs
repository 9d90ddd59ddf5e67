/*
 * A drop entry built from JSON id and count; it counts as empty when count is below 1, such as 0
 * or a negative number.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class BuffDropItem : BaseDropItem
{
    [SerializeField]
    public int id = 0;

    public BuffDropItem(JToken source) : base(source)
    {
        id = (int)source["id"];
        count = (int)source["count"];
    }

    public override bool isEmpty { get { return count < 1; } }
}

/*
 * Holds field layouts as lists of FieldMap cells. FieldMap builds one cell from a JSON token: its
 * x and y, an optional elements array, an optional portal and an optional coloured shell. When
 * "color_shell" is present, its element id is appended after the listed elements, so the cell's
 * element list already includes it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class FieldsLibItem : BaseLibItem
{
    [SerializeField]
    public List<FieldMap> map;
}


public class FieldMap
{
    [SerializeField]
    public int x;
    [SerializeField]
    public int y;
    [SerializeField]
    public List<Int32> elements = new List<Int32>();
    [SerializeField]
    public CellPortalStruct portal;
    [SerializeField]
    public CellColorShellStruct colorShell;

    public FieldMap(JToken source)
    {
        x = (int)source["x"];
        y = (int)source["y"];
        JArray elementsArr = (JArray)source["elements"];
        // A missing "elements" key leaves the list empty instead of failing.
        if (elementsArr != null)
        {
            foreach (JToken elem in elementsArr)
            {
                elements.Add((int)elem);
            }
        }
        if (source["portal"] != null)
        {
            portal = new CellPortalStruct(source["portal"]);
        }
        if (source["color_shell"] != null)
        {
            colorShell = new CellColorShellStruct(source["color_shell"]);
            elements.Add(colorShell.element);
        }
    }
}

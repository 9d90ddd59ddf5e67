/*
 * Level condition whose target value is the number of cells in a level that hold at least one
 * shell element. The count is computed once, from the first level library item passed in. Shell
 * status comes from CellElementLibItem.isShell, so Controls must be initialised and each element
 * id is looked up in CellElementLibrary.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class DestroyAllShellLevelCondition : ShellLevelCondition
{
    CellListData cells;
    bool beLoaded;

    public DestroyAllShellLevelCondition(JToken source) : base(source)
    {
    }

    public int ShellsInLevelCount(LevelLibItem level)
    {
        int ret = 0;
        List<CellElementLibItem> elements = new List<CellElementLibItem>();
        foreach (var cell in level.cells)
        {
            foreach (var elementId in cell.elements)
            {
                if (CellElementLibrary.instance.GetItem(elementId).isShell)
                {
                    ret++;
                    // The break counts a cell only once even if it holds several shells; cells
                    // {shell, shell} and {shell} give 2.
                    break;
                }
            }
        }
        return ret;
    }

    public override void loadLibDependentParams(LevelLibItem libItem)
    {
        // Later calls keep the first count, even for a different level item.
        if (beLoaded)
        {
            return;
        }
        beLoaded = true;
        value = ShellsInLevelCount(libItem);
    }
}

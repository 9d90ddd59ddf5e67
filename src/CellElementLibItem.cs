/*
 * Describes one cell element entry and classifies it by checking whether its id appears in
 * comma-separated id lists held by the shared Controls instance. Each classification property
 * splits its list on every read and looks for an exact text match with this item's id.
 * Controls.Init must therefore have run before any property is read. isShell also accepts ids from
 * the coloured-shell list, so an element listed there reads as both coloured and shell.
 */
using System;
using UnityEngine;


[Serializable]
public class CellElementLibItem : BaseLibItem
{
    [SerializeField]
    public bool isFront;
    [SerializeField]
    public bool isReliance;
    [SerializeField]
    public int nextCellElement;

    public bool isBlock
    {
        get
        {
            var result = String.Empty;
            var array = Controls.instance.blockIDs.Split(',');
            // Array.Find returns null when nothing matches, so the String.Empty start value is
            // never the result. Matching is on exact text: with the list "3,5", id 5 matches, but
            // an entry written " 5" with a space would not.
            result = Array.Find(array, element => element == id.ToString());
            if (result != null)
            {
                return true;
            }
            return false;
        }
    }

    public bool isColored
    {
        get
        {
            var result = String.Empty;
            var array = Controls.instance.colorShellCellElementIDs.Split(',');
            result = Array.Find(array, element => element == id.ToString());
            if (result != null)
            {
                return true;
            }
            return false;
        }
    }

    public bool isShell
    {
        get
        {
            var result = String.Empty;
            var array = Controls.instance.shellIDs.Split(',');
            result = Array.Find(array, element => element == id.ToString());
            if (result != null)
            {
                return true;
            }
            // Second lookup, so ids listed only in colorShellCellElementIDs still count as shells.
            var array2 = Controls.instance.colorShellCellElementIDs.Split(',');
            result = Array.Find(array2, element => element == id.ToString());
            if (result != null)
            {
                return true;
            }
            return false;
        }
    }

    public bool isDirt
    {
        get
        {
            var result = String.Empty;
            var array = Controls.instance.dirtIDs.Split(',');
            result = Array.Find(array, element => element == id.ToString());
            if (result != null)
            {
                return true;
            }
            return false;
        }
    }

    public bool isChest
    {
        get
        {
            var result = String.Empty;
            var array = Controls.instance.chestIDs.Split(',');
            result = Array.Find(array, element => element == id.ToString());
            if (result != null)
            {
                return true;
            }
            return false;
        }
    }
}

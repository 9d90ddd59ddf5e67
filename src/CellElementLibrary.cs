/*
 * Catalogue of cell elements, with named accessors for the ids the board code looks up. Load
 * refills the typed items list through BaseLibrary.Load<T>, which then calls Init to build the id
 * dictionary and publish the static instance. Single-item properties map one ID_* field to
 * GetItem. The group properties instead read comma-separated id lists from Controls.instance and
 * resolve each id again on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Library of CellElementLibItem instances
/// </summary>
[Serializable]
public class CellElementLibrary : BaseLibrary
{
    /// <summary>
    /// id of fetter
    /// </summary>
    public static int ID_FETTER = 3;

    /// <summary>
    /// id of FLOOR
    /// </summary>
    public static int ID_FLOOR = 5;

    /// <summary>
    /// id of GENERATOR
    /// </summary>
    public static int ID_GENERATOR = 6;
            
    /// <summary>
    /// The ID_* values are static fields, not constants, so they can be reassigned at runtime and
    /// cannot be used as switch case labels.
    /// </summary>
    public static int ID_RUNE_RECEIVER = 8;

    public static int ID_QUICKSAND = 9;

    /// <summary>
    /// id of PORTAL_IN
    /// </summary>
    public static int ID_PORTAL_IN = 10;

    /// <summary>
    /// id of PORTAL_OUT
    /// </summary>
    public static int ID_PORTAL_OUT = 11;

    /// <summary>
    /// id of PORTAL_COLOR_CONVERTER
    /// </summary>
    public static int ID_PORTAL_COLOR_CONVERTER = 12;

    public static int ID_MOVABLE_GARBAGE_START_POSITION = 13;

    public static int ID_ANTILINE_GARBAGE_START_POSITION = 15;

    public static int ID_BIRD_START_POSITION = 18;

    public static int ID_TIMER_BOMB_START_POSITION = 19;

    public static int ID_SAND_GENERATOR = 20;

    public static int ID_BUBBLE_START_POSITION = 21;

    public static int ID_SNITCH_START_POSITION = 22;
    
    public static int ID_HUNGRY_CAT_PLACE = 23;
    
    public static int ID_CHAMELEON = 25;

    public static int ID_WHIRL = 29;

    public static int ID_IVY = 30;

    public static int ID_TORNADO = 31;
    
    public static int ID_SNITCH_GENERATOR = 37;
    public static int ID_FILL_ON_START_CELL = 38;
    
    /// <summary>
    /// Singleton instance of library item
    /// </summary>
    public static CellElementLibrary instance { get; private set; }

    /// <summary>
    /// Items of library
    /// </summary>
    [SerializeField] public List<CellElementLibItem> items = new List<CellElementLibItem>();
    
    /// <summary>
    /// Delegates to BaseLibrary.Load&lt;T&gt;, which clears the dictionary and items, creates one
    /// CellElementLibItem per entry, then calls Init.
    /// </summary>
    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }

    
    public override void Init()
    {
        Init(items);
        // Assigned only after Init(items) succeeds; a duplicate id makes Dictionary.Add throw
        // first, so instance keeps the previous library.
        instance = this;
    }

    /// <summary>
    /// Get item from library by id
    /// Don't forget to cast result to CellElementLibItem
    /// </summary>
    /// <param name="id">id of item</param>
    /// <returns>library item</returns>
    public CellElementLibItem GetItem(int id)
    {
        // GetBaseItem returns null for an unknown id, and the cast passes null through, so callers
        // get null rather than an exception.
        return (CellElementLibItem) GetBaseItem(id);
    }

    public List<CellElementLibItem> shellItems
    {
        get
        {
            List<CellElementLibItem> items = new List<CellElementLibItem>();
            // A new list is built on every read, so a change to shellIDs shows up on the next
            // call. Convert.ToInt32 accepts surrounding spaces, so "3, 4" gives ids 3 and 4. An
            // empty piece, such as one after a trailing comma, throws FormatException. An id
            // missing from the library adds a null entry, and a repeated id adds the item twice.
            string[] shellIDsSplited = Controls.instance.shellIDs.Split(',');
            for (int i = 0; i < shellIDsSplited.Length; i++)
            {
                CellElementLibItem item = GetItem(Convert.ToInt32(shellIDsSplited[i]));
                items.Add(item);
            }

            return items;
        }
    }

    public List<CellElementLibItem> colorShellItems
    {
        get
        {
            List<CellElementLibItem> items = new List<CellElementLibItem>();
            // Same parsing as shellItems, reading colorShellCellElementIDs instead.
            string[] shellIDsSplited = Controls.instance.colorShellCellElementIDs.Split(',');
            for (int i = 0; i < shellIDsSplited.Length; i++)
            {
                CellElementLibItem item = GetItem(Convert.ToInt32(shellIDsSplited[i]));
                items.Add(item);
            }

            return items;
        }
    }

    public List<CellElementLibItem> dirtItems
    {
        get
        {
            List<CellElementLibItem> items = new List<CellElementLibItem>();
            // Same parsing as shellItems, reading dirtIDs instead.
            string[] shellIDsSplited = Controls.instance.dirtIDs.Split(',');
            for (int i = 0; i < shellIDsSplited.Length; i++)
            {
                CellElementLibItem item = GetItem(Convert.ToInt32(shellIDsSplited[i]));
                items.Add(item);
            }

            return items;
        }
    }

    public List<CellElementLibItem> chestItems
    {
        get
        {
            List<CellElementLibItem> items = new List<CellElementLibItem>();
            // Same parsing, reading chestIDs; list order follows the string, not the library.
            string[] shellIDsSplited = Controls.instance.chestIDs.Split(',');
            for (int i = 0; i < shellIDsSplited.Length; i++)
            {
                CellElementLibItem item = GetItem(Convert.ToInt32(shellIDsSplited[i]));
                items.Add(item);
            }

            return items;
        }
    }
    
    public List<CellElementLibItem> blockItems
    {
        get
        {
            List<CellElementLibItem> items = new List<CellElementLibItem>();
            // Same parsing, reading blockIDs.
            string[] shellIDsSplited = Controls.instance.blockIDs.Split(',');
            for (int i = 0; i < shellIDsSplited.Length; i++)
            {
                CellElementLibItem item = GetItem(Convert.ToInt32(shellIDsSplited[i]));
                items.Add(item);
            }

            return items;
        }
    }

    public CellElementLibItem generatorItem
    {
        // Like each single-id accessor here, this returns null while its id is absent from the
        // loaded catalogue, as GetItem does.
        get { return GetItem(ID_GENERATOR); }
    }

    public CellElementLibItem floorItem
    {
        get { return GetItem(ID_FLOOR); }
    }

    public CellElementLibItem fetterItem
    {
        get { return GetItem(ID_FETTER); }
    }

    public CellElementLibItem quicksandItem
    {
        get { return GetItem(ID_QUICKSAND); }
    }

    public CellElementLibItem whirlItem
    {
        get { return GetItem(ID_WHIRL); }
    }

    public CellElementLibItem tornadoItem
    {
        get { return GetItem(ID_TORNADO); }
    }

    public CellElementLibItem chameleonItem
    {
        get { return GetItem(ID_CHAMELEON); }
    }

    public CellElementLibItem snitchItem
    {
        // Reads ID_SNITCH_START_POSITION (22); snitchStartPosition below reads ID_SNITCH_GENERATOR
        // (37).
        get { return GetItem(ID_SNITCH_START_POSITION); }
    }

    public CellElementLibItem snitchStartPosition
    {
        get { return GetItem(ID_SNITCH_GENERATOR); }
    }

    public CellElementLibItem fillOnStartItem
    {
        get { return GetItem(ID_FILL_ON_START_CELL); }
    }

    public CellElementLibItem runeRecieverItem
    {
        get { return GetItem(ID_RUNE_RECEIVER); }
    }

    public CellElementLibItem movableGarbageStartPositionItem
    {
        get { return GetItem(ID_MOVABLE_GARBAGE_START_POSITION); }
    }

    public CellElementLibItem antilineGarbageStartPositionItem
    {
        get { return GetItem(ID_ANTILINE_GARBAGE_START_POSITION); }
    }

    public CellElementLibItem birdStartPosition
    {
        get { return GetItem(ID_BIRD_START_POSITION); }
    }

    public CellElementLibItem colorConverterPortalItem
    {
        get { return GetItem(ID_PORTAL_COLOR_CONVERTER); }
    }

    public CellElementLibItem timerBombStartPosition
    {
        get { return GetItem(ID_TIMER_BOMB_START_POSITION); }
    }

    public CellElementLibItem ivy
    {
        get { return GetItem(ID_IVY); }
    }

    public CellElementLibItem sandGeneratorItem
    {
        get { return GetItem(ID_SAND_GENERATOR); }
    }

    public CellElementLibItem bubbleStartPositionItem
    {
        get { return GetItem(ID_BUBBLE_START_POSITION); }
    }

    public CellElementLibItem hungryCatPosition
    {
        // Reads ID_HUNGRY_CAT_PLACE (23). Because the ID fields are mutable statics, reassigning
        // one changes what its accessor returns from then on.
        get { return GetItem(ID_HUNGRY_CAT_PLACE); }
    }
}

/*
 * Holds the gem type items and maps fixed numeric ids to named gems. Each Is...Item check compares
 * an item's id with one of these ids and returns false for null. The matching properties fetch the
 * item for that id through GetItem, so they depend on Init having filled the base library.
 * guidableGemList collects the ids of guidable items in list order. The combo tests decide whether
 * two swapped gems form a special combination, checking both orders because the rules are not
 * symmetric.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class GemLibrary : BaseLibrary
{
    /// <summary>
    /// Every Is...Item check and item property compares against these ids, so they have to agree
    /// with the ids in the loaded gem data.
    /// </summary>
    public static int ID_SIMPLE = 1;
    public static int ID_LINE = 2;
    public static int ID_BOMB = 3;
    public static int ID_COLOR_BOMB = 4;
    public static int ID_COIN = 7;
    public static int ID_CLEW = 8;
    public static int ID_SECONDARY_BOMB = 9;
    public static int ID_MOVABLE_GARBAGE = 14;
    public static int ID_ANTILINE_GARBAGE = 15;
    public static int ID_BIRD = 16;
    public static int ID_TIMER_BOMB = 17;
    public static int ID_CAT_BOMB = 20;
    public static int ID_BUBBLE = 21;
    public static int ID_SNITCH = 22;
    public static int ID_FISH = 23;
    public static int ID_MOUSE = 24;
    
    /// <summary>
    /// Rune (guidable gem) ids by the name of their art
    /// </summary>
    public enum GEM_TYPES
    {
        /// <summary>
        /// The values are not in name order: rune_2 is 6, below rune_1 at 10.
        /// </summary>
        rune_1 = 10,
        rune_2 = 6,
        rune_3 = 11,
        rune_18 = 18,
        rune_19 = 19
    }

    [SerializeField]
    public List<GemLibItem> items = new List<GemLibItem>();

    public static new GemLibrary instance
    {
        get;
        private set;
    }

    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }


    public override void Init()
    {
        base.Init<GemLibItem>(items);
        instance = this;
    }

    public new GemLibItem GetItem(int id)
    {
        return (GemLibItem)base.GetBaseItem(id);
    }

    /*### Properties ###*/
    public List<int> guidableGemList
    {
        // Builds a new list on every read, in the items' stored order; with no guidable items it
        // is empty, not null.
        get
        {
            List<int> result = new List<int>();
            foreach (var item in items)
            {
                if (item.isGuidable)
                {
                    result.Add(item.id);
                }
            }
            return result;
        }
    }
    /*### Methods ###*/
    public bool IsSimpleItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_SIMPLE;
    }

    public bool IsLineItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_LINE;
    }

    public bool IsBombItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_BOMB;
    }

    public bool IsColorBombItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_COLOR_BOMB;
    }

    public bool IsCoinItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_COIN;
    }

    public bool IsClewItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_CLEW;
    }

    public bool IsSecondaryBombItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_SECONDARY_BOMB;
    }

    public bool IsMovableGarbageItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_MOVABLE_GARBAGE;
    }

    public bool IsAntilineGarbageItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_ANTILINE_GARBAGE;
    }
    
    public bool IsBirdItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_BIRD;
    }
    
    public bool IsTimerBombItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_TIMER_BOMB;
    }

    public bool IsCatBombItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_CAT_BOMB;
    }
    public bool IsBubbleItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_BUBBLE;
    }
    public bool IsSnitchItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_SNITCH;
    }
    
    public bool IsFishItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_FISH;
    }
    
    public bool IsMouseItem(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == ID_MOUSE;
    }
    
    /// <summary>
    /// These three compare against the literal ids 4, 7 and 14, which equal ID_COLOR_BOMB, ID_COIN
    /// and ID_MOVABLE_GARBAGE, so each one is true for the same items as the matching check above.
    /// </summary>
    public bool IsGarbateFirstLevel(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == 4;
    }
    public bool IsGarbateSecondLevel(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == 7;
    }
    public bool IsGarbateThirdLevel(GemLibItem item)
    {
        if (item == null) return false;
        return item.id == 14;
    }

    /// <summary>
    /// Each item property does a fresh GetItem lookup on every read.
    /// </summary>
    public GemLibItem simpleItem
    {
        get
        {
            return GetItem(ID_SIMPLE);
        }
    }

    public GemLibItem lineItem
    {
        get
        {
            return GetItem(ID_LINE);
        }
    }

    public GemLibItem bombItem
    {
        get
        {
            return GetItem(ID_BOMB);
        }
    }

    public GemLibItem secondaryBombItem
    {
        get
        {
            return GetItem(ID_SECONDARY_BOMB);
        }
    }

    public GemLibItem coinItem
    {
        get
        {
            return GetItem(ID_COIN);
        }
    }

    public GemLibItem clewItem
    {
        get
        {
            return GetItem(ID_CLEW);
        }
    }

    public GemLibItem movableGarbage
    {
        get
        {
            return GetItem(ID_MOVABLE_GARBAGE);
        }
    }
    public GemLibItem antilineGarbage
    {
        get
        {
            return GetItem(ID_ANTILINE_GARBAGE);
        }
    }
    
    public GemLibItem birdItem
    {
        get
        {
            return GetItem(ID_BIRD);
        }
    }

    public GemLibItem colorBombItem
    {
        get
        {
            return GetItem(ID_COLOR_BOMB);
        }
    }

    public GemLibItem timerBombItem
    {
        get
        {
            return GetItem(ID_TIMER_BOMB);
        }
    }

    public GemLibItem catBombItem
    {
        get
        {
            return GetItem(ID_CAT_BOMB);
        }
    }

    public GemLibItem snitchItem
    {
        get
        {
            return GetItem(ID_SNITCH);
        }
    }

    public GemLibItem bubbleItem
    {
        get
        {
            return GetItem(ID_BUBBLE);
        }
    }

    public GemLibItem fishItem
    {
        get
        {
            return GetItem(ID_FISH);
        }
    }

    public GemLibItem mouseItem
    {
        get
        {
            return GetItem(ID_MOUSE);
        }
    }

    /// <summary>
    /// True for a line, bomb, colour bomb or coin; false for null or any other gem.
    /// </summary>
    public bool TestItemCanMakeComboSwapWithSame(GemLibItem item)
    {
        return IsLineItem(item) || IsBombItem(item) || IsColorBombItem(item) || IsCoinItem(item);
    }

    /// <summary>
    /// Tries both orders because the helper looks only at the first gem's kind. For example, a line
    /// then a bomb is rejected, but a bomb then a line is accepted, so the pair combines.
    /// </summary>
    public bool TestItemsCanMakeComboSwap(GemLibItem item1, GemLibItem item2)
    {
        return TestItemsCanMakeComboSwapHelper(item1, item2) || TestItemsCanMakeComboSwapHelper(item2, item1);
    }

    /// <summary>
    /// Returns true for line with line, bomb with line or bomb, colour bomb with a colour bomb or a
    /// coloured non-clew gem, and coin with anything. Every other pairing returns false.
    /// </summary>
    private bool TestItemsCanMakeComboSwapHelper(GemLibItem item1, GemLibItem item2)
    {
        if (IsLineItem(item1))
        {
            if (IsLineItem(item2))
            {
                return true;
            }
        }
        else if (IsBombItem(item1))
        {
            if (IsLineItem(item2) || IsBombItem(item2))
            {
                return true;
            }
        }
        else if (IsColorBombItem(item1))
        {
            // A null second gem never combines with a colour bomb. A colour bomb combines with
            // any coloured gem except a clew.
            if (IsColorBombItem(item2) || (item2 != null && item2.isColored && !IsClewItem(item2)))
            {
                return true;
            }
        }
        else if (IsCoinItem(item1))
        {
            // A coin combines with any second gem, null included, without looking at it.
            return true;
        }
        return false;
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Library of BoostLibItem instances
/// </summary>
[Serializable]
public class BoostLibrary : BaseLibrary
{
    /// <summary>
    /// Ids must match the ids of items in the data; BoostLibItem flags and sprites compare against
    /// them, and 5, 21 and 23 to 25 have no constant.
    /// </summary>
    public const int ID_WHIP = 1;

    public const int ID_IN_GAME_ADDITIONAL_TURNS = 2;

    public const int ID_FREEZE_TIME = 3;

    public const int ID_ADDITIONAL_TIME_AFTER_LOSE = 4;

    public const int ID_LINE_TRANSFORMER = 6;

    public const int ID_GENERATE_COIN = 7;

    public const int ID_GENERATE_CLEW = 8;

    public const int ID_PRESTART_ADD_TIME_BOOST = 9;

    public const int ID_GENERATE_COLOR_BOMB = 10;

    public const int ID_PAW = 11;

    public const int ID_ADDITIONAL_TURNS_AFTER_LOSE = 12;

    public const int ID_ADDITIONAL_TURNS_AFTER_LOSE_BY_FRIEND = 13;

    public const int ID_CANCEL_TURN = 14;

    public const int ID_ADDITIONAL_TIME_AFTER_LOSE_BY_FRIEND = 15;

    public const int ID_ADDITIONAL_TURNS_AFTER_LOSE_PLATFORM_PRICE = 16;

    public const int ID_ADDITIONAL_TIME_AFTER_LOSE_PLATFORM_PRICE = 17;

    public const int ID_ADDITIONAL_TURNS_FOR_STUCK_FRIEND = 18;

    public const int ID_ADDITIONAL_TIME_FOR_STUCK_FRIEND = 19;

    public const int ID_ADDITIONAL_TURNS_BY_NOTIFICATION = 20;

    public const int ID_RELOAD_TIME_ON_BOMB = 22;

    public const int ID_CATBOMB = 26;

    public const int ID_FLUGER = 27;

    public const int ID_SHOVEL = 28;

    public const int ID_RESTORE_SNITCHES = 29;

    public const int ID_RESTORE_SNITCHES_AFTER_LOSE = 30;

    public const int ID_BROOM = 31;

    /// <summary>
    /// Boost ids by their short names in the windows; the values are the ID_* constants above
    /// (K whip, C line transformer, P coin, TNT clew, LC prestart time, S colour bomb, LN paw).
    /// </summary>
    public enum BoostLibItemID
    {
        K = ID_WHIP,
        C = ID_LINE_TRANSFORMER,
        P = ID_GENERATE_COIN,
        TNT = ID_GENERATE_CLEW,
        LC = ID_PRESTART_ADD_TIME_BOOST,
        S = ID_GENERATE_COLOR_BOMB,
        LN = ID_PAW,
        LINE_4 = ID_GENERATE_COIN,
        AREA_3_3 = ID_GENERATE_CLEW,
        QUANTITY_COLOR = ID_PRESTART_ADD_TIME_BOOST,
        TIMER = ID_GENERATE_COLOR_BOMB
    }

    /// <summary>
    /// Singleton instance of library item
    /// </summary>
    public static BoostLibrary instance { get; private set; }

    /// <summary>
    /// Items of library
    /// </summary>
    [SerializeField]
    public List<BoostLibItem> items = new List<BoostLibItem>();
    
    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }

    
    public override void Init()
    {
        Init(items);
        // Set after the dictionary is filled, so instance is never set when Init fails on a
        // duplicate id.
        instance = this;
    }

    /// <summary>
    /// Get item by id
    /// Don't forget to cast result to BoostLibItem
    /// </summary>
    /// <param name="id">id of item</param>
    /// <returns>item</returns>
    public BoostLibItem GetItem(int id)
    {
        // Null for an unknown id.
        return (BoostLibItem) GetBaseItem(id);
    }
}

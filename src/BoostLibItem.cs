/*
 * Catalogue entry for one boost, filled field by field by BaseLibItem.Load from its JSON object.
 * Each is* property tests the item's id against one BoostLibrary constant, and those constants are
 * all distinct, so at most one of them is true for any item. GetSpriteName maps the same ids to
 * sprite names through a fixed table.
 */
using System;
using UnityEngine;

/// <summary>
/// Item of BoostLibrary
/// </summary>
[Serializable]
public class BoostLibItem : BaseLibItem
{
    /// <summary>
    /// Description of item
    /// </summary>
    [SerializeField] public string description;

    /// <summary>
    /// Needs is one of BaseLibItem's empty-by-default types, so after Load this holds an empty
    /// instance rather than null when the entry omits it.
    /// </summary>
    [SerializeField] public Needs needs;

    [SerializeField] public string type;

    [SerializeField] public int points;

    /// <summary>
    /// How many actions can make player?
    /// 1 - if you need generate color bomb once
    /// 2 - if you need kill 2 birds, for example or generate color bomb twice
    /// </summary>
    [SerializeField] public int effectCounter;

    /// <summary>
    /// Price is also empty-by-default, so an entry without mobilePrice still gets an instance.
    /// </summary>
    [SerializeField] public Price mobilePrice;

    [SerializeField] public int logPrice;

    public bool isCoin
    {
        get { return id == BoostLibrary.ID_GENERATE_COIN; }
    }

    public bool isClew
    {
        get { return id == BoostLibrary.ID_GENERATE_CLEW; }
    }

    public bool isAdditionalTimeAfterLose
    {
        get { return id == BoostLibrary.ID_ADDITIONAL_TIME_AFTER_LOSE; }
    }

    public bool isAdditionalTurnsAfterLose
    {
        get { return id == BoostLibrary.ID_ADDITIONAL_TURNS_AFTER_LOSE; }
    }

    public bool isAdditionalTurnsByNotify
    {
        get { return id == BoostLibrary.ID_ADDITIONAL_TURNS_BY_NOTIFICATION; }
    }

    public bool isWhip
    {
        get { return id == BoostLibrary.ID_WHIP; }
    }

    public bool isPaw
    {
        get { return id == BoostLibrary.ID_PAW; }
    }

    public bool isLineTransformer
    {
        get { return id == BoostLibrary.ID_LINE_TRANSFORMER; }
    }

    /// <summary>
    /// Compares with ID_RESTORE_SNITCHES (29), while isRestoreSnitches below compares with
    /// ID_RESTORE_SNITCHES_AFTER_LOSE (30).
    /// </summary>
    public bool isSnitchCleaner
    {
        get { return id == BoostLibrary.ID_RESTORE_SNITCHES; }
    }

    public bool isRestoreSnitches
    {
        get { return id == BoostLibrary.ID_RESTORE_SNITCHES_AFTER_LOSE; }
    }

    /// <summary>
    /// ID_IN_GAME_ADDITIONAL_TURNS is 2; the after-lose turn variants have their own ids 12, 13 and
    /// 16 and are tested by the neighbouring properties.
    /// </summary>
    public bool isAddTurnBoost
    {
        get { return id == BoostLibrary.ID_IN_GAME_ADDITIONAL_TURNS; }
    }

    public bool isAddTurnByFriendBoost
    {
        get { return id == BoostLibrary.ID_ADDITIONAL_TURNS_AFTER_LOSE_BY_FRIEND; }
    }

    public bool isAddTimeByFriendBoost
    {
        get { return id == BoostLibrary.ID_ADDITIONAL_TIME_AFTER_LOSE_BY_FRIEND; }
    }

    public bool isAddTurnPlatformBoost
    {
        get { return id == BoostLibrary.ID_ADDITIONAL_TURNS_AFTER_LOSE_PLATFORM_PRICE; }
    }

    public bool isAddTimePlatformBoost
    {
        get { return id == BoostLibrary.ID_ADDITIONAL_TIME_AFTER_LOSE_PLATFORM_PRICE; }
    }

    public bool isFreezeTimeBoost
    {
        get { return id == BoostLibrary.ID_FREEZE_TIME; }
    }

    public bool isCancelTurn
    {
        get { return id == BoostLibrary.ID_CANCEL_TURN; }
    }

    public bool isCBomb
    {
        // ID_GENERATE_COLOR_BOMB (10) is also the value of BoostLibItemID.S and TIMER, so an id
        // taken from either enum name passes this test.
        get { return id == BoostLibrary.ID_GENERATE_COLOR_BOMB; }
    }

    public bool isPrestartAddTime
    {
        // ID_PRESTART_ADD_TIME_BOOST (9) is also the value of BoostLibItemID.LC and
        // QUANTITY_COLOR.
        get { return id == BoostLibrary.ID_PRESTART_ADD_TIME_BOOST; }
    }

    public bool isReloadTimeOnBomb
    {
        get { return id == BoostLibrary.ID_RELOAD_TIME_ON_BOMB; }
    }

    public bool isCotobomb
    {
        // Compares with ID_CATBOMB (26), which has no case in GetSpriteName, so this boost's
        // sprite name is empty.
        get { return id == BoostLibrary.ID_CATBOMB; }
    }

    public bool isShovel
    {
        get { return id == BoostLibrary.ID_SHOVEL; }
    }

    public bool isFluger
    {
        get { return id == BoostLibrary.ID_FLUGER; }
    }

    public bool isBroom
    {
        get { return id == BoostLibrary.ID_BROOM; }
    }

    /// <summary>
    /// Maps the id to a sprite name. Ids without a case, and ids 5, 20 and 21, give string.Empty.
    /// Several ids share one sprite: for example, 12, 13, 16 and 18 all give "item_12_256x256".
    /// ID_PAW (11) gives "item_10_256x256".
    /// </summary>
    public string GetSpriteName()
    {
        string result = string.Empty;

        // Switches on literal ids, not the BoostLibrary constants, so a renumbered constant needs
        // this table updated as well.
        switch (id)
        {
            case 1:
                result = "item_04_256x256";
                break;
            case 2:
                result = "item_02_256x256";
                break;
            case 3:
                result = "item_05_256x256";
                break;
            case 4:
                result = "item_13_256x256";
                break;
            case 5:
                result = string.Empty;
                break;
            case 6:
                result = "item_07_256x256";
                break;
            case 7:
                result = "item_09_256x256";
                break;
            case 8:
                result = "item_08_256x256";
                break;
            case 9:
                result = "item_03_256x256";
                break;
            case 10:
                result = "item_06_256x256";
                break;
            case 11:
                result = "item_10_256x256";
                break;
            case 12:
                result = "item_12_256x256";
                break;
            case 13:
                result = "item_12_256x256";
                break;
            case 14:
                result = "item_19_256x256";
                break;
            case 15:
                result = "item_13_256x256";
                break;
            case 16:
                result = "item_12_256x256";
                break;
            case 17:
                result = "item_13_256x256";
                break;
            case 18:
                result = "item_12_256x256";
                break;

            case 19:
                result = "item_13_256x256";
                break;
            case 20:
                result = string.Empty;
                break;
            case 21:
                result = string.Empty;
                break;
            case 22:
                result = "item_23_256x256";
                break;
            case 27:
                result = "item_27_256x256";
                break;
            case 28:
                result = "item_28_256x256";
                break;
            case 31:
                result = "item_31_256x256";
                break;
        }

        return result;
    }
}

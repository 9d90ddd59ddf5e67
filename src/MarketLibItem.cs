/*
 * Holds one market entry's display flags, description, price, drops, needs, ordering and smart
 * boost prices, and maps its id to a sprite name. GetSpriteName is a fixed table from id to
 * sprite: several ids share one sprite, and ids that are not listed get an empty string.
 */
using System;


// Market library item
[System.Serializable]
public class MarketLibItem : BaseLibItem
{
    /// <summary>
    /// showInMarket gates MarketLibrary.GetForMarket, and showOutsideMarket gates GetItemByBoost.
    /// </summary>
    [UnityEngine.SerializeField]
    public bool showInMarket;

    [UnityEngine.SerializeField]
    public bool showOutsideMarket;

    [UnityEngine.SerializeField]
    public string description;

    [UnityEngine.SerializeField]
    public Price price;

    [UnityEngine.SerializeField]
    public Drops drops;

    [UnityEngine.SerializeField]
    public Needs needs;

    [UnityEngine.SerializeField]
    public int marketOrder;

    [UnityEngine.SerializeField]
    public int smartBoostPrice;

    [UnityEngine.SerializeField]
    public int smartBoostPriceMobile;

    [UnityEngine.SerializeField]
    public int smartBoostPakePriceMobile;

    public MarketLibItem()
    {
    }

    // Get sprite name depending on the item ID
    public string GetSpriteName()
    {
        var retValue = string.Empty;

        // Ids 1 to 9 all give "item_11_256x256". Ids 17, 28 and 44 share "item_02_256x256", 16 and
        // 29 share "item_03_256x256", 19 and 46 share "item_04_256x256", and 20 and 47 share
        // "item_08_256x256". Ids without a case, such as 10, 11, 14 or anything above 56, return
        // string.Empty, so callers have to handle an empty name.
        switch (this.id)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
                retValue = "item_11_256x256";
                break;

            case 9:
                retValue = "item_11_256x256";
                break;

            case 12:
                retValue = "item_14_256x256";
                break;

            case 13:
                retValue = "item_15_256x256";
                break;

            case 15:
                retValue = "item_17_256x256";
                break;

            case 16:
                retValue = "item_03_256x256";
                break;

            case 17:
                retValue = "item_02_256x256";
                break;

            case 18:
                retValue = "item_09_256x256";
                break;

            case 19:
                retValue = "item_04_256x256";
                break;

            case 20:
                retValue = "item_08_256x256";
                break;

            case 21:
                retValue = "item_10_256x256";
                break;

            case 22:
                retValue = "item_07_256x256";
                break;

            case 23:
                retValue = "item_06_256x256";
                break;

            case 24:
                retValue = "item_05_256x256";
                break;

            case 28:
                retValue = "item_02_256x256";
                break;

            case 29:
                retValue = "item_03_256x256";
                break;

            case 32:
                retValue = "item_19_256x256";
                break;

            case 44:
                retValue = "item_02_256x256";
                break;

            case 45:
                retValue = "item_23_256x256";
                break;

            case 46:
                retValue = "item_04_256x256";
                break;

            case 47:
                retValue = "item_08_256x256";
                break;

            case 52:
                retValue = "item_27_256x256";
                break;

            case 53:
                retValue = "item_28_256x256";
                break;

            case 56:
                retValue = "item_31_256x256";
                break;
        }

        return retValue;
    }
}

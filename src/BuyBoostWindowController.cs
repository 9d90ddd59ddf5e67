/*
 * A purchase window for a boost or a buff, drawn in both a landscape and a portrait view that
 * always receive the same content. Each of the two Load overloads decides which market item is
 * sold. One works from a boost ID for a level. The other takes a market item and resolves it to a
 * single boost, a buff set or a multi-item offer. Buying checks the player's money against the
 * item's price. If the money is short, the window closes without its callback and opens the bank,
 * or shows an offline alert when there is no network. Otherwise it subtracts the price, applies
 * the drops, logs the purchase when a level is known and confirms it.
 */
using UnityEngine;
using System;

public class BuyBoostWindowController : OrientableWindowController
{
    [SerializeField]
    private BuyBoostWindowView landscapeView;
    [SerializeField]
    private BuyBoostWindowView portraitView;

    /// <summary>
    /// Set only by the boost-ID overload; while it is null, purchases are not logged.
    /// </summary>
    private LevelLibItem levelLibItem;
    private BoostLibItem boostLib;
    private MarketLibItem marketLib;

    private System.Action closeCallback;

    protected override void Start()
    {
        base.Start();

        // Both views route to the same handlers, so whichever orientation is showing behaves the
        // same way.
        this.landscapeView.onCloseBtnClick = OnCloseClick;
        this.portraitView.onCloseBtnClick = OnCloseClick;
        this.landscapeView.onBuyBtnClick = OnBuyClick;
        this.portraitView.onBuyBtnClick = OnBuyClick;

        Open(true);
    }

    public void Load(LevelLibItem levelLib, int boostID, System.Action closeCallback)
    {
        this.closeCallback = closeCallback;

        this.levelLibItem = levelLib;
        this.boostLib = BoostLibrary.instance.GetItem(boostID);
        // The price and drops come from the market item found for this boost, not from the boost
        // itself.
        this.marketLib = MarketLibrary.instance.GetItemByBoost(boostID);

        this.portraitView.SetBoost(boostLib);
        this.landscapeView.SetBoost(boostLib);
    }

    public void Load(MarketLibItem marketItem, System.Action closeCallback)
    {
        this.closeCallback = closeCallback;

        var count = marketItem.drops.GetBoostItems().Count;

        // With exactly one boost in the drops, that boost is shown, and marketLib is looked up
        // again by boost ID, so it can differ from the item passed in. Otherwise a non-empty buff
        // list selects the buff layout, and anything else shows the market item as a boost offer.
        if (count == 1)
        {
            boostLib = BoostLibrary.instance.GetItem(marketItem.drops.GetBoostItems()[0].libItem);
            marketLib = MarketLibrary.instance.GetItemByBoost(this.boostLib.id);

            this.portraitView.SetBoost(boostLib);
            this.landscapeView.SetBoost(boostLib);
        }
        else if (marketItem.drops.GetBuffItems().Count != 0)
        {
            this.marketLib = marketItem;

            this.portraitView.SetBuff(marketItem);
            this.landscapeView.SetBuff(marketItem);
        }
        else
        {
            this.marketLib = marketItem;

            this.portraitView.SetBoost(marketItem);
            this.landscapeView.SetBoost(marketItem);
        }
    }

    /// <summary>
    /// Maps four boost IDs to preview names; any other ID gives an empty string.
    /// </summary>
    private string GetBoostPreviewName(BoostLibItem data)
    {
        switch (data.id)
        {
            case (int)BoostLibrary.BoostLibItemID.LINE_4:           return "item_9";
            case (int)BoostLibrary.BoostLibItemID.AREA_3_3:         return "item_8";
            case (int)BoostLibrary.BoostLibItemID.QUANTITY_COLOR:   return "item_3";
            case (int)BoostLibrary.BoostLibItemID.TIMER:            return "item_6";
        }

        return string.Empty;
    }

    private void OnBuyClick()
    {
        if (this.marketLib == null)
        {
            Debug.LogWarning("marketLib is null!");
            return;
        }

        var enoughtMoneyForPurchase = UserData.instance.money.TestCovers (marketLib.price); 
            
        if (!enoughtMoneyForPurchase) {
            // Clearing the callback first keeps OnClosed from running it when the purchase stops
            // for lack of money.
            this.closeCallback = null;
            this.Close(false, true);

            if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
            {
                WindowsManager.instance.ShowBank ();
            }
            else
            {
                WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-alert-title"), LocaleManager.instance.GetItem("internet-alert"));
            }
            return;
        }

        // Money is subtracted before the drops are applied, and both happen only after the
        // coverage check passes.
        UserData.instance.money.SubtractMoney(marketLib.price);
        UserData.instance.ApplyDrops (marketLib.drops);

        if (levelLibItem != null)
        {
            LogTable.AddTransactionBuy(this.levelLibItem.id, LogTable.TransactionType.BOOST, marketLib.id, marketLib.price.count);
        }

        WindowsManager.instance.ShowPopup(LocaleManager.instance.GetItem("buy-complete"));
        Close(false, true);
    }

    private void OnCloseClick()
    {
        Close(false, true);
    }

    /// <summary>
    /// The callback runs before base.OnClosed, on every close except the not-enough-money path,
    /// which clears it.
    /// </summary>
    protected override void OnClosed()
    {
        if (this.closeCallback != null)
        {
            this.closeCallback();
        }

        base.OnClosed();
    }
}

using System;
using UnityEngine;

/// <summary>
/// Item of library of bundles
/// </summary>
[Serializable]
public class BankLibItem : BaseLibItem
{
    /// <summary>
    /// 1 - cash
    /// 0 - coins
    /// </summary>
    [SerializeField] public int currency;

    /// <summary>
    /// Amount of cash or coins
    /// </summary>
    [SerializeField] public int amount;

    /// <summary>
    /// Price of item in currency
    /// </summary>
    [SerializeField] public float price;

    /// <summary>
    /// Free-form type text, not read by the shown code.
    /// </summary>
    [SerializeField] public string type;

    /// <summary>
    /// Drop after purchase item (for mobile)
    /// </summary>
    [SerializeField] public Drops drops;

    /// <summary>
    /// Store product identifier, matched exactly by GetByIdentifier and by pattern in
    /// GetInfiniteIdentifier.
    /// </summary>
    [SerializeField] public string identifier;

    /// <summary>
    /// id of market product on canvas (to trigger when purchase complete from SDK broadcast)
    /// </summary>
    [SerializeField] public int targetId;

    /// <summary>
    /// Price shown near purchase button as fake
    /// </summary>
    [SerializeField] public int fakePrice;

    /// <summary>
    /// When true - fakePrice favor with platform currency simbol
    /// When false - favor with amount of product (for example: 200 Coins! )
    /// </summary>
    [SerializeField] public bool fakePlatformCurrency;

    /// <summary>
    /// Amount of item showed near purchase button as fake
    /// </summary>
    [SerializeField] public int fakeAmount;

    /// <summary>
    /// Best sale banner (like "best sale 50%" over offer)
    /// </summary>
    [SerializeField] public bool bestSale;

    /// <summary>
    /// Best offer banner (like "best offer" over offer)
    /// </summary>
    [SerializeField] public bool bestOffer;
}

/// <summary>
/// One offer as the bank window shows it: store product, localized price and the catalogue's amounts and banners
/// </summary>
public struct WindowBankItem
{
    public string identifier;
    public string price;
    public int amount;
    public int fakeAmount;
    public bool bestOffer;
    public bool bestSale;
}

/*
 * Fills one bank item from a WindowBankItem: icon, amount label, optional fake amount, price text,
 * and best-offer or sale badges. Initialize hides all three optional parts first, then turns on
 * only those the item asks for, so a reused controller keeps no badges from an earlier item.
 */
using System;
using UnityEngine;

public class WindowBankItemController : MonoBehaviour
{
    [SerializeField] public UISprite icon;
    [SerializeField] private UILabel labelAmmount;
    [SerializeField] private UILabel labelPrice;
    [SerializeField] private GameObject saleAction;
    [SerializeField] private GameObject offerAction;
    [SerializeField] private GameObject fakeAmount;
    [SerializeField] public GameObject buyButton;

    private WindowBankItem bankItem;
    /// <summary>
    /// Public so click handlers can read the product id back from the item.
    /// </summary>
    public string identifier;

    public void Initialize(WindowBankItem item)
    {
        offerAction.SetActive(false);
        saleAction.SetActive(false);
        fakeAmount.SetActive(false);

        bankItem = item;
        identifier = item.identifier;

        UpdateIcon(item.identifier);
        UpdateAmmount();
        UpdatePrice(item.price);

        if (item.bestOffer)
        {
            offerAction.SetActive(true);
        }

        if (item.bestSale)
        {
            saleAction.SetActive(true);
        }
    }

    /// <summary>
    /// Each pack number maps both its bowpack and its currency_ identifier to the same sprite; any
    /// other identifier keeps the icon's current sprite.
    /// </summary>
    private void UpdateIcon(string productIdentifier)
    {
        if (productIdentifier == "bowpack1" || productIdentifier == "currency_10")
		{
            icon.spriteName = "01_300x300";
        }
        else if (productIdentifier == "bowpack2" || productIdentifier == "currency_22")
		{
            icon.spriteName = "02_300x300";
        }
        else if (productIdentifier == "bowpack3" || productIdentifier == "currency_45")
		{
            icon.spriteName = "03_300x300";
        }
        else if (productIdentifier == "bowpack4" || productIdentifier == "currency_120")
		{
            icon.spriteName = "04_300x300";
        }
        else if (productIdentifier == "bowpack5" || productIdentifier == "currency_250")
		{
            icon.spriteName = "05_300x300";
        }
        else if (productIdentifier == "bowpack6" || productIdentifier == "currency_1500")
		{
            icon.spriteName = "06_300x300";
        }        
    }

    /// <summary>
    /// The fake amount shows only when it is positive; its UILabel sits on the fakeAmount object
    /// itself.
    /// </summary>
    private void UpdateAmmount()
    {
        labelAmmount.text = Convert.ToString(bankItem.amount);
        if (bankItem.fakeAmount > 0)
        {
            fakeAmount.SetActive(true);
            fakeAmount.transform.GetComponent<UILabel>().text = Convert.ToString(bankItem.fakeAmount);
        }
    }

    private void UpdatePrice(string price)
    {
        labelPrice.text = price;
    }

}

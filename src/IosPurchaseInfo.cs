/// <summary>
/// Plain data that pairs a product id with an app receipt string.
/// </summary>
public class IosPurchaseInfo
{
    public string productId;
    public string appReceipt;
}

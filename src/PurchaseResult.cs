/// <summary>
/// Outcome of a store purchase as IAPManager reports it to the windows.
/// </summary>
public enum PurchaseResult
{
    success,
    cancel,
    failure
}

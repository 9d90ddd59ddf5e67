/// <summary>
/// A kind of event integration that can put its entries on the map.
/// </summary>
public interface IIntegrationBase
{
    void ShowIntegrations();
}

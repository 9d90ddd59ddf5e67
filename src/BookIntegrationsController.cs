using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Book events on the map: one button per live "book" integration, which opens the event book.
/// </summary>
public class BookIntegrationsController : IIntegrationBase
{
    private static BookIntegrationsController _instance;
    public static BookIntegrationsController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BookIntegrationsController();
            }
            return _instance;
        }
    }

    private List<IntegrationLibItem> _activeIntegrations;

    public BookIntegrationsController()
    {
        _activeIntegrations = IntegrationLibrary.instance.GetCurrentLiveIntegrations("book");
    }

    public void ShowIntegrations()
    {
        List<string> buttonKeyIds = _activeIntegrations.Select(item => item.integrationId).ToList();
        MapUI.instance.ShowIntegrationButtons(buttonKeyIds);
    }
}

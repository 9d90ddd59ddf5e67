/*
 * Lazily creates one shared controller that loads the live "map" integrations when it is
 * constructed and passes their ids to the map UI as button keys.
 */
using System.Collections.Generic;
using System.Linq;

public class MapIntegrationsController : IIntegrationBase
{
    private static MapIntegrationsController _instance;
    public static MapIntegrationsController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MapIntegrationsController();
            }
            return _instance;
        }
    }

    private List<IntegrationLibItem> _activeIntegrations;

    public MapIntegrationsController()
    {
        // Fetched only here, so each ShowIntegrations call reuses this list.
        _activeIntegrations = IntegrationLibrary.instance.GetCurrentLiveIntegrations("map");
    }
    public void ShowIntegrations()
    {
        // One key per integration, in list order.
        List<string> buttonKeyIds = _activeIntegrations.Select(item => item.integrationId).ToList();
        MapUI.instance.ShowIntegrationButtons(buttonKeyIds);

    }
}

/*
 * Sets up a map button for one integration, chosen by integrationTextId, which must be set before
 * Start. With an empty id the button gets no sprite, no click handler and no timer. While enabled
 * it shows the time left on each manager tick. A click opens the integration's news or map, or its
 * book, depending on the integration type.
 */
using PFExtensions;
using UnityEngine;

/// <summary>
/// Controlls the integration button.
/// </summary>
public class IntegrationButtonController : MonoBehaviour {
    [HideInInspector]
    public string integrationTextId;
    [SerializeField]
    private UISprite uiSprite;
    [SerializeField]
    private UILabel timerlabel;
    private IntegrationLibItem libItem;

    private void Start() {
        if (!string.IsNullOrEmpty(integrationTextId)) {
            uiSprite.spriteName = integrationTextId + "_btn";
            UIEventListener.Get(gameObject).onClick += OnButtonClick;
            libItem = IntegrationLibrary.instance.GetIntegrationByTextId(integrationTextId);
        }
    }

    private void UpdateTimer()
    {
        if (libItem == null) {
            return;
        }

        // On an advertising zone, a map integration shows a fixed text instead of a countdown. The
        // handler removes itself, so later ticks skip this button until it is enabled again.
        if (MapScene.instance.currentZone.isAdvertasing && libItem.type == "map") {
            IntegrationsManager.Instance.onIntegrationTimeUpdate -= UpdateTimer;
            timerlabel.text = LocaleManager.instance.GetItem("quit-from-social-network");
            return;
        }
        
        var secondsLeft = Mathf.Max(0, (int)(libItem.dateFinish - PFExtension.GetNonPluginLocalTimestamp()));
        // Shows days, hours and minutes, with the remaining seconds clamped at zero.
        timerlabel.text = PFExtension.SecondsToTimeWithChars(secondsLeft, true, true, true, false);
    }

    private void OnButtonClick(GameObject go) {

        // Types other than "map" and "book" do nothing.
        switch (libItem.type) {
            case "map":
                IntegrationsManager.Instance.SetCurrentIntegration(integrationTextId);
                if (!MapScene.instance.currentZone.isAdvertasing)
                {
                    MapUI.instance.ShowIntegrationNews(integrationTextId);
                }
                else
                {
                    GlobalSceneManager.instance.ShowMap(0);
                }
                break;
            case "book":
                MapUI.instance.ShowIntegrationBook(integrationTextId);
                break;
        }
    }

    private void OnEnable() {
        IntegrationsManager.Instance.onIntegrationTimeUpdate += UpdateTimer;
    }

    private void OnDisable() {
        IntegrationsManager.Instance.onIntegrationTimeUpdate -= UpdateTimer;
    }
}

/*
 * Market scene that, on Escape, saves user data, returns to the map and on one build shows a
 * promotion; Awake and OnDestroy pair the onEscapeClick subscription.
 */
using UnityEngine;

public class MarketScene : BaseScene
{
    protected override void Awake()
    {
        base.Awake();

        Main.instance.onEscapeClick += GoToMap;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Main.instance.onEscapeClick -= GoToMap;
    }

    void GoToMap()
    {
        UserData.instance.Save(true);

        GlobalSceneManager.instance.ShowMapAccordingToContext();

        if (Main.instance.pfevents.BuildName() == PFEvents.VK_AND)
        {
            UnityAdsPromotion.Instance.ShowPromo();
        }
    }
}

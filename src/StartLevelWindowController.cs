/*
 * Start-level window that, when closed, starts the level with the chosen boosts if play was
 * pressed, or returns to the map from a level scene. Load must set levelLib before the child
 * controllers' Start methods read it.
 */
using UnityEngine;

public class StartLevelWindowController : SocialFriendsWindowController
{
    [SerializeField]
    private StartLevelBoostContentController boostContent;
    [SerializeField]
    private StartLevelButtonsController buttonsController;

    public LevelLibItem levelLib;

    protected override void OnClosed()
    {
        if (buttonsController.ToPlay)
        {
            GlobalSceneManager.instance.ShowLevel(levelLib, boostContent.StartBoosts);
        }
        else if(GlobalSceneManager.instance.IsLevelScene() && buttonsController.ToMap)
        {
            GlobalSceneManager.instance.ShowMapAccordingToContext();
        }

        base.OnClosed();
    }

    public void Load(LevelLibItem levelLib)
    {
        this.levelLib = levelLib;
    }
}

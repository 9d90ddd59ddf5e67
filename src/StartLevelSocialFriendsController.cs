/*
 * Social friends controller for the start-level window: it reports the window's level id as the
 * level number and always shows the top panel.
 */
using UnityEngine;

public class StartLevelSocialFriendsController : SocialFriendsBaseController
{
    private LevelLibItem levelLib;

    public override void Start()
    {
        levelLib = ((StartLevelWindowController)windowController).levelLib;
        base.Start();
    }

    protected override int GetLevelNumber()
    {
        return levelLib.id;
    }

    protected override void Show()
    {
        ShowTopPanel();
    }
}

/*
 * Shows or hides the level-win buttons depending on whether the player is authorized on the social
 * platform and whether this controller belongs to the fading part of the window. It also routes
 * clicks to the window controller, which closes the window, starts the next level, or shares and
 * then starts the next level. Sharing goes through the window's SocialController, cast to
 * LevelWinSocialFriendsController, whose ShareWithFriends picks the wall post.
 */
using static TALTETRA.Request;
using Garmerel.Native.Crossplatform;
using UnityEngine;

public class LevelWinButtonsController : SocialFriendsButtonsBaseController
{
    [SerializeField]
    private LevelWinWindowController windowController;
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private GameObject nextLevelBtn;
    [SerializeField]
    private GameObject shareBtn;
    [SerializeField]
    private GameObject shareAndNextLeveBtn;
    [SerializeField]
    private bool isFadingPart;

    /// <summary>
    /// Authorized in the fading part, only the combined share-and-next button is visible.
    /// Authorized in the main part, share and next are separate. Not authorized, only next is
    /// visible. Handlers are attached to all four buttons whatever their visibility.
    /// </summary>
    void Start() 
    {
        if(IsAuth())
        {
            if(isFadingPart)
            {
                shareBtn.SetActive(false);
                nextLevelBtn.SetActive(false);
                shareAndNextLeveBtn.SetActive(true);
            }
            else
            {
                shareBtn.SetActive(true);
                nextLevelBtn.SetActive(true);
                shareAndNextLeveBtn.SetActive(false);
            }
        }
        else
        {
            shareBtn.SetActive(false);
            shareAndNextLeveBtn.SetActive(false);
            nextLevelBtn.SetActive(true);
        }

        UIEventListener.Get(shareBtn).onClick += OnShareClick;
        UIEventListener.Get(nextLevelBtn).onClick += OnNextLevelClick;
        UIEventListener.Get(shareAndNextLeveBtn).onClick += OnShareAndNextLevelClick;
        // Close listens to onPress rather than onClick, so OnCloseClick must ignore the release
        // event.
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
    }

    /// <summary>
    /// Only the colliders are toggled, so the buttons stay visible but stop receiving input.
    /// </summary>
    public override void SetButtonsCollidersEnabled(bool value)
    {
        closeBtn.GetComponent<Collider>().enabled = value;
        nextLevelBtn.GetComponent<Collider>().enabled = value;
        shareBtn.GetComponent<Collider>().enabled = value;
        shareAndNextLeveBtn.GetComponent<Collider>().enabled = value;
    }

    protected void OnCloseClick(GameObject btn, bool isPressed) 
    {
        if (isPressed) 
        {
            windowController.Close();
        }
    }

    protected void OnShareClick(GameObject btn) 
    {
        // Nothing is posted unless the player is authorized, online and the viralityLevelWonBest
        // flag is set.
        if(IsAuth() && DeviceInfo.IsNetworkAvailable() && Controls.instance.viralityLevelWonBest)
        {
            ((LevelWinSocialFriendsController)windowController.SocialController).ShareWithFriends();
        }
        // The button is disabled after any click, even when nothing was posted, so it works once
        // per window.
        shareBtn.GetComponent<UIButton>().isEnabled = false;
    }

    protected void OnNextLevelClick(GameObject btn) 
    {
        // For level id 5, when OnlyCheckNeedTutorial(100500) is true, the window is only closed
        // and the next level is not started.
        if(LevelScene.levelData.levelLib.id == 5 && TutorialController.instance.OnlyCheckNeedTutorial(100500)) 
        {
            Debug.LogWarning("Нужен туториал");
            windowController.Close();
        }
        else 
        {
            windowController.RunNextLevel();
        }
    }

    protected void OnShareAndNextLevelClick(GameObject btn) {
        // When not authorized or the flag is off, the click does nothing at all.
        if(IsAuth() && Controls.instance.viralityLevelWonBest) {
            if (!DeviceInfo.IsNetworkAvailable()) {
                // When offline, a localized error is shown and the window closes without
                // advancing.
                WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"),LocaleManager.instance.GetItem("internet-alert"));
                windowController.Close();
            } else {
                ((LevelWinSocialFriendsController)windowController.SocialController).ShareWithFriends();
                windowController.RunNextLevel();
            }
        }
    }

    /// <summary>
    /// isAuth is read as soon as IsOnVirality returns, so only a delegate run before that return
    /// can make the result true; otherwise it stays false.
    /// </summary>
    private bool IsAuth() {
        bool isAuth = false;
        UserData.IsOnVirality(delegate
        {
            isAuth = SettingsManager.IsSynchronized();
        });
        return isAuth;
    }
}

/*
 * Base for windows with a social side panel, either a friends top list or an authorization prompt,
 * shown in separate landscape and portrait views. SetTopPanel or SetAuthPanel records that a panel
 * exists and starts the animations. From then on each orientation change replays them after the
 * splash delay. The social controller stays disabled from Awake until the window finishes opening.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class SocialFriendsWindowController : OrientableWindowController
{
    [SerializeField]
    protected SocialFriendsWindowView viewLandscape;

    [SerializeField]
    protected SocialFriendsWindowView viewPortrait;

    [SerializeField]
    private TweenPosition animator;

    [SerializeField]
    private SocialFriendsBaseController socialController;

    [SerializeField]
    private SocialFriendsButtonsBaseController mainPartButtonsController;

    /// <summary>
    /// Offsets handed to AnimateFromCurrentPosition: landscape moves along x by -100, portrait
    /// along y by 100.
    /// </summary>
    private readonly Vector2 deltaLandscape = new Vector2(-100, 0);
    private readonly Vector2 deltaPortrait = new Vector2(0, 100);
    /// <summary>
    /// False until a panel is set, so orientation changes before that start no animation.
    /// </summary>
    private bool hasPanel;

    #region getter
    public TweenPosition Animator { get { return animator; } }

    public SocialFriendsBaseController SocialController { get { return socialController; } }

    public SocialFriendsButtonsBaseController MainPartButtonsController { get { return mainPartButtonsController; } }

    #endregion

    #region MonoBehaviour implementation

    private void Awake()
    {
        socialController.enabled = false;        
    }

    protected override void Start()
    {
        base.Start();
        // Opens itself in Start, right after the base setup.
        Open(true);
    }

    #endregion

    #region abstract implementation

    protected override void OnOpened()
    {
        base.OnOpened();
        socialController.enabled = true;
    }

    protected override void OnOrientationChanged()
    {
        base.OnOrientationChanged();
        if (hasPanel)
        {
            StartCoroutine(AnimateForChangeOrientationCoroutine());
        }
    }

    protected override IEnumerator HideForOneSecondCoroutine()
    {
        Hide();
        yield return new WaitForSeconds(1f);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Show();
    }
    #endregion

    protected IEnumerator AnimateForChangeOrientationCoroutine()
    {
        yield return new WaitForSeconds(GlobalSceneManager.splashDuration);
        StartAnimations();
    }

    public void SetTopPanel()
    {
        hasPanel = true;
        viewLandscape.SetTopPanel();
        viewPortrait.SetTopPanel();
        StartAnimations();
    }

    public void SetAuthPanel()
    {
        hasPanel = true;
        viewLandscape.SetAuthPanel();
        viewPortrait.SetAuthPanel();
        StartAnimations();
    }
    /// <summary>
    /// Both views get the data so either orientation can show it; each view passes it to its top
    /// panel even when the auth panel is current.
    /// </summary>
    public void LoadAllItemsToTopPanel(Dictionary<SocialFriendsTopPlayerData.Places, SocialFriendsTopPlayerData> playerDatasDictionary)
    {
        viewLandscape.LoadAllItemsToPanel(playerDatasDictionary);
        viewPortrait.LoadAllItemsToPanel(playerDatasDictionary);
    }

    private void StartAnimations()
    {
        // Each view must already have a current panel, which only SetTopPanel or SetAuthPanel
        // provides; otherwise a warning is logged and nothing animates.
        if (viewLandscape.Panel == null)
        {
            Debug.LogWarning("viewLandscape.Panel = null");
            return;
        }
        if (viewPortrait.Panel == null)
        {
            Debug.LogWarning("viewPortrait.Panel = null");
            return;
        }
        if (animator == null)
        {
            Debug.LogWarning("animator = null");
            return;
        }

        // Both portrait orientations use the portrait view, and any other orientation value falls
        // to the landscape view; the other view's panel is turned off first.
        if (orientationCurrent == ScreenOrientation.Portrait || orientationCurrent == ScreenOrientation.PortraitUpsideDown)
        {
            viewLandscape.Panel.TurnGameObjectOff();
            viewPortrait.Panel.TurnGameObjectOn();
            viewPortrait.Panel.Animate();
            animator.AnimateFromCurrentPosition(deltaPortrait);
        }
        else
        {
            viewPortrait.Panel.TurnGameObjectOff();
            viewLandscape.Panel.TurnGameObjectOn();
            viewLandscape.Panel.Animate();
            animator.AnimateFromCurrentPosition(deltaLandscape);
        }
    }
}

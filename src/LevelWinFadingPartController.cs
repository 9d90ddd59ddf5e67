/*
 * Reveals the fading overlay of the win window for one of three outcomes. It turns on that
 * outcome's UI object, then starts the fade tween, the star animation and the overlay's own
 * buttons controller.
 */
using UnityEngine;

public class LevelWinFadingPartController : MonoBehaviour
{
    [SerializeField]
    private LevelWinStarsContentController starsController;
    [SerializeField]
    private LevelWinButtonsController fadingPartButtonsController;
    [SerializeField]
    private TweenAlpha animationFade;
    [SerializeField]
    private GameObject uiFirstPlace;
    [SerializeField]
    private GameObject uiFriendsScoreOutrun;
    [SerializeField]
    private GameObject uiFriendsLevelOutrun;

    private EventDelegate animationFadeCallback;

    private void Awake()
    {
        // Disabling the buttons controller here keeps its Start, which sets up and wires the
        // buttons, from running until Show enables it.
        fadingPartButtonsController.enabled = false;
    }

    public void ShowFirstPlace()
    {
        uiFirstPlace.SetActive(true);
        Show();
    }

    public void ShowFriendsScoreOutrun()
    {
        uiFriendsScoreOutrun.SetActive(true);
        Show();
    }

    public void ShowFriendsLevelOutrun() {
        uiFriendsLevelOutrun.SetActive(true);
        Show();
    }

    /// <summary>
    /// Each public Show method activates its own panel first, so several panels can be on if more
    /// than one is called.
    /// </summary>
    private void Show() 
    {
        animationFade.enabled = true;
        starsController.AnimateStarsForFadingPart();
        fadingPartButtonsController.enabled = true;
    }
}

/*
 * Shows an authorization panel whose button opens the authorize window, then decides what happens
 * once authorization reports back. The account value read from SettingsManager before and after
 * authorization makes the choice. If the account is unchanged inside a level scene, both animators
 * play in reverse and, after a delay, the window's social controller and buttons are switched back
 * on. Any other outcome calls ShowMapAccordingToContext.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AuthPanelController : MonoBehaviour, IAnimatedSocialPanel
{
    [SerializeField]
    private GameObject button;

    [SerializeField]
    private TweenPosition animator;

    [SerializeField]
    private SocialFriendsWindowController windowController;

    /// <summary>
    /// Account value captured on click so the success handler can tell whether authorization
    /// switched accounts.
    /// </summary>
    private string oldSynchronizedAccountValue;

    private void Start()
    {
        UIEventListener.Get(button).onClick += OnButtonClick;
    }

    public void Animate()
    {
        animator.Restart();
    }

    public void TurnGameObjectOn()
    {
        gameObject.SetActive(true);
    }

    public void TurnGameObjectOff()
    {
        gameObject.SetActive(false);
    }

    private void OnButtonClick(GameObject btn)
    {
        oldSynchronizedAccountValue = SettingsManager.GetSynchronizedAccount();
        // The authorize callback hands over to the success handler, whatever platform is reported.
        WindowsManager.instance.ShowAuthorize((platformChange, platform) =>
	        {	
                OnSuccesFacebookAuthorization();
	        });
    }

    private void OnSuccesFacebookAuthorization()
    {
        string newSynchronizedAccountValue = SettingsManager.GetSynchronizedAccount();
        if(newSynchronizedAccountValue == oldSynchronizedAccountValue && GlobalSceneManager.instance.IsLevelScene())
        {
            // Started before the reverse animations so its first wait of maxTimeForAnimation
            // overlaps them.
            StartCoroutine(AfterAnimationCoututine());
            animator.PlayReverse();
            windowController.Animator.PlayReverse();
        }
        else
        {
            GlobalSceneManager.instance.ShowMapAccordingToContext();
        }
    }

    private IEnumerator AfterAnimationCoututine()
    {
        yield return new WaitForSeconds(GlobalSceneManager.maxTimeForAnimation);
        windowController.Animator.PlayForward();
        windowController.Animator.enabled = false;
        windowController.SocialController.enabled = true;
        windowController.SocialController.Start();
        windowController.MainPartButtonsController.SetButtonsCollidersEnabled(true);
        yield return new WaitForSeconds(GlobalSceneManager.maxTimeForAnimation);
    }
}

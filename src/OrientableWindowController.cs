/*
 * Base for windows that have separate landscape and portrait layouts. Every frame it reads the
 * screen orientation, and on a change it turns on the matching layout, sets the background's
 * aspect mode and calls Reposition. Subclasses can override OnOrientationChanged. By default the
 * first change only marks the window as opened, and later changes hide it for one second.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class OrientableWindowController : WindowController
{
	[SerializeField]
	protected UITexture orientableBackground;

    [SerializeField]
	protected GameObject uiLandscape;

    [SerializeField]
	protected GameObject uiPortrait;

    protected ScreenOrientation orientationCurrent;
    private bool isAlreadyOpened = false;

    protected override void Start()
    {
        base.Start();
        // Resetting to Unknown makes the first UpdateOrientation apply a layout. If the screen
        // itself reports Unknown, the values match and nothing is switched until the orientation
        // changes.
        orientationCurrent = ScreenOrientation.Unknown;
        UpdateOrientation();
    }

    private void Update()
    {
        UpdateOrientation();
    }

    protected virtual void OnOrientationChanged()
    {
        // The first detected orientation only sets isAlreadyOpened. Later changes hide the window
        // and show it again, unless another window is already hiding it.
        if(isAlreadyOpened && !isHideByAnotherWindow)
        {
            StartCoroutine(HideForOneSecondCoroutine());
        }else
        {
            isAlreadyOpened = true;
        }
    }

    protected virtual IEnumerator HideForOneSecondCoroutine()
    {
        Hide();
        yield return new WaitForSeconds(1);
        Show();
    }

    private void UpdateOrientation()
    {
        ScreenOrientation orientationNew = Screen.orientation;
        if (orientationCurrent == orientationNew)
            return;
        orientationCurrent = orientationNew;
        switch(orientationNew)
        {
            // Unknown and AutoRotation use the landscape layout; every other orientation uses
            // portrait.
            case ScreenOrientation.Unknown:
            case ScreenOrientation.LandscapeLeft:
            case ScreenOrientation.LandscapeRight:
            case ScreenOrientation.AutoRotation:
                uiLandscape.SetActive(true);
                uiPortrait.SetActive(false);
                SetBackgroundForLandscape();
                break;
            default:
                uiLandscape.SetActive(false);
                uiPortrait.SetActive(true);
                SetBackgroundForPortrait();
                break;
        }
        OnOrientationChanged();
        Reposition();
    }

    private void SetBackgroundForLandscape()
    {
        if (orientableBackground != null)
            orientableBackground.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
    }

    private void SetBackgroundForPortrait()
    {
        if (orientableBackground != null)
            orientableBackground.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
    }
}

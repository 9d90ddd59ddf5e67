/*
 * Scales the play panel down in landscape and back to unit scale otherwise, but only on levels
 * whose field has nine rows. CheckField applies the scale for the current orientation and then
 * subscribes to orientation changes. After that, each change starts a coroutine that waits two
 * end-of-frame points and then sets the scale.
 */
using UnityEngine;
using System.Collections;

public class ChangePlayPanelScaleUtil : MonoBehaviour
{
    void Start()
    {
    }

    private void CheckField()
    {
        if (PlayPanel.instance.level.levelLib.rowCount == 9)
        {
            TryChangeOnStartPosition();
            GlobalSceneManager.instance.onScreenOrientationChange += UpdateOrientation;
        }
    }

    private void TryChangeOnStartPosition()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        ScreenOrientation currentOrientation = Screen.orientation;
        StartCoroutine(TryChangeTweenPosition(currentOrientation));
    }

    private void UpdateOrientation(ScreenOrientation newOrientation)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        StartCoroutine(TryChangeTweenPosition(newOrientation));
    }

    private IEnumerator TryChangeTweenPosition(ScreenOrientation orientation)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight)
        {
            // The shared scale (0.9 on each axis) is assigned outright, not multiplied, so
            // repeated landscape updates leave it at 0.9.
            gameObject.transform.localScale = ChangePositionUtil.PlayPanelScale;
        }
        else
        {
            gameObject.transform.localScale = new Vector3(1,1,1);
        }
    }

    void OnDestroy()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }
}

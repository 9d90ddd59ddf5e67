/*
 * Widens a navigator button and slides it and a decoration sprite left when the screen turns to
 * LandscapeRight, and restores them otherwise. Awake records the button's local position and width
 * and the decor's local position as the baseline. UpdateOrientation queues a restore when the
 * button is shifted, then a change when the new orientation is LandscapeRight. Each coroutine
 * waits two end-of-frame points, edits the sprites and then calls ForceSetPosition(false) on the
 * Navigator on the same object. PaddingCoef tells callers the current horizontal offset.
 */
using UnityEngine;
using System.Collections;

public class ChangeNavigatorPositionUtil : MonoBehaviour
{

    private Vector3 buttonUsualPosition;
    private int buttonUsualWidth;

    private Vector3 decorUsualPosition;

    [SerializeField]
    private UISprite button;

    [SerializeField]
    private UISprite decor;

    private Navigator navigator;

    private bool currentNormalPosition;

    void Awake()
    {
        navigator = gameObject.GetComponent<Navigator>();
        currentNormalPosition = true;
        SetButtonUsualState();
    }

    private void SetButtonUsualState()
    {
        buttonUsualPosition = button.transform.localPosition;
        buttonUsualWidth = button.width;

        decorUsualPosition = decor.transform.localPosition;
    }

    private void TryFirstChangeButtonPosition(ScreenOrientation orientation)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (orientation == ScreenOrientation.LandscapeRight)
        {
            StartCoroutine(ChangePosition());
        }
    }

    private void UpdateOrientation(ScreenOrientation newOrientation)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (!currentNormalPosition)
        {
            // Both coroutines can be queued in the same call. The change adds to the current
            // values, so it needs the restore to have been applied before it.
            StartCoroutine(SetNormalPosition());
        }

        if (newOrientation == ScreenOrientation.LandscapeRight)
        {
            StartCoroutine(ChangePosition());
        }
    }

    private IEnumerator SetNormalPosition()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        currentNormalPosition = true;

        SetNormalButtonPosition();

        navigator.ForceSetPosition(false);
    }

    private IEnumerator ChangePosition()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        currentNormalPosition = false;

        SetChangedButtonPosition();

        navigator.ForceSetPosition(false);
    }
    
    private void SetNormalButtonPosition()
    {
        button.width = buttonUsualWidth;
        button.gameObject.transform.localPosition = buttonUsualPosition;
        decor.gameObject.transform.localPosition = decorUsualPosition;
    }

    private void SetChangedButtonPosition()
    {
        button.width = buttonUsualWidth + System.Convert.ToInt32(ChangePositionUtil.XAxisOffset);
        // The width grows by the full offset while the button moves left by only half of it. With
        // the offset 80, a width of 300 becomes 380 and the x position drops by 40. The decor
        // moves the full 80.
        button.gameObject.transform.localPosition -= new Vector3(ChangePositionUtil.XAxisOffset * 0.5f, 0, 0);
        decor.gameObject.transform.localPosition -= new Vector3(ChangePositionUtil.XAxisOffset, 0, 0);
    }

    public float PaddingCoef()
    {
        if (currentNormalPosition)
        {
            return 0;
        }
        return ChangePositionUtil.XAxisOffset;
    }

    void OnDestroy()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }
}

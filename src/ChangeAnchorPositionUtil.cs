/*
 * Shifts an NGUI widget's top or bottom anchor by the shared vertical offset when the screen
 * enters a chosen portrait orientation. Awake takes the anchor objects from the panel, or from the
 * sprite when onUISprite is set, and records their absolute values as the baseline. On each
 * orientation change, UpdateOrientation queues a restore to that baseline and then an optional
 * shift. Every coroutine waits two end-of-frame points before it writes.
 */
using UnityEngine;
using System.Collections;

public class ChangeAnchorPositionUtil : MonoBehaviour
{
    [SerializeField] private bool onUISprite;
    [SerializeField] private bool portrait;
    [SerializeField] private bool portraitUpsideDown;

    private int usualTopAnchorValue;
    private int usualBottomAnchorValue;

    private UIRect.AnchorPoint topAnchor;
    private UIRect.AnchorPoint bottomAnchor;

    private bool currentNormalPosition;

    void Awake()
    {
        currentNormalPosition = true;
        if(!onUISprite) 
        {
            topAnchor = gameObject.GetComponent<UIPanel>().topAnchor;
            bottomAnchor = gameObject.GetComponent<UIPanel>().bottomAnchor;
        }
        else 
        {
            topAnchor = gameObject.GetComponent<UISprite>().topAnchor;
            bottomAnchor = gameObject.GetComponent<UISprite>().bottomAnchor;   
        }
        // The baseline is read only once here, so every later restore returns to the values the
        // anchors had at Awake.
        usualTopAnchorValue = topAnchor.absolute;
        usualBottomAnchorValue = bottomAnchor.absolute;
    }

    private void TryChangeScrollPosition(ScreenOrientation orientation)
    {
        if (portrait && orientation == ScreenOrientation.Portrait)
        {
            StartCoroutine(SetChangedTopPosition());
        }
        if (portraitUpsideDown && orientation == ScreenOrientation.PortraitUpsideDown)
        {
            StartCoroutine(SetChangedBottomPosition());
        }
    }

    private void UpdateOrientation(ScreenOrientation newOrientation)
    {
        StartCoroutine(SetNormalPosition());
        TryChangeScrollPosition(newOrientation);
    }

    private IEnumerator SetNormalPosition()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        currentNormalPosition = true;
        topAnchor.absolute = usualTopAnchorValue;
        bottomAnchor.absolute = usualBottomAnchorValue;
    }

    private IEnumerator SetChangedTopPosition()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        currentNormalPosition = false;
        // This subtracts from the current value, not from the baseline, so it depends on the
        // restore having run first. With a baseline of 20 and the offset 80, one shift gives -60,
        // but a second shift without a restore gives -140.
        topAnchor.absolute -= System.Convert.ToInt32(ChangePositionUtil.YAxisOffset);
    }

    private IEnumerator SetChangedBottomPosition()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        currentNormalPosition = false;
        // This adds to the current value: a bottom anchor of 10 becomes 90.
        bottomAnchor.absolute += System.Convert.ToInt32(ChangePositionUtil.YAxisOffset);
    }

    void OnDestroy()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }
}

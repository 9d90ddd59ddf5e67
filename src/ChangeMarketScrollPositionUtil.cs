/*
 * Lowers an NGUI panel's top anchor by the shared vertical offset in portrait, and restores the
 * value recorded in Awake for every other orientation. Each orientation change starts exactly one
 * coroutine. Both coroutines assign an absolute value after two end-of-frame waits, so when
 * several are pending, the last one to finish decides the anchor.
 */
using UnityEngine;
using System.Collections;

public class ChangeMarketScrollPositionUtil : MonoBehaviour
{
    private int usualTopAnchorValue; 

    private UIRect.AnchorPoint topAnchor;

    private bool currentNormalPosition;

    void Awake() 
    {
        currentNormalPosition = true;
        topAnchor = gameObject.GetComponent<UIPanel>().topAnchor;
        // Both coroutines compute from this one baseline: a value of 30 stays 30 when restored and
        // becomes -50 in portrait.
        usualTopAnchorValue = topAnchor.absolute; 
    }

    private void TryFirstChangeScrollPosition(ScreenOrientation orientation)
    {
        if (orientation == ScreenOrientation.Portrait)
        {
            StartCoroutine(SetChangedPosition());
        }
    }

    private void UpdateOrientation(ScreenOrientation newOrientation)
    {
        // Non-portrait orientations restore the usual anchor; portrait applies the offset.
        if(newOrientation != ScreenOrientation.Portrait)
        {
            StartCoroutine(SetNormalPosition());
        }
        else
        {
            StartCoroutine(SetChangedPosition());
        }
    }

    private IEnumerator SetNormalPosition()
    {
        // The first wait ends at the close of the current frame and the second at the close of the
        // next, so the write lands two frames later.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        currentNormalPosition = true;
        topAnchor.absolute = usualTopAnchorValue;
    }

    private IEnumerator SetChangedPosition()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        currentNormalPosition = false;
        // Set from the usual value so repeated calls give the same position.
        topAnchor.absolute = usualTopAnchorValue - System.Convert.ToInt32(ChangePositionUtil.YAxisOffset);
    }

    void OnDestroy()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }
}

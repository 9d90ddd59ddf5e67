/*
 * Slides windows in from above and out below using NGUI position tweens that last 0.3 seconds.
 * Open measures the window's widget bounds and the UI height, moves the window above the screen
 * and adds a tween that overshoots slightly before settling. Three window types slide to the
 * origin instead of a bounds-based target. Close adds a tween from the current position straight
 * down to minus the screen height. Every call adds a new TweenPosition component and reports
 * completion through the given delegate.
 */
using UnityEngine;

public class WindowAnimationSlide : WindowAnimation 
{
    public static readonly float dropWindowDuration = 0.3f;

    public override void Open(EventDelegate completeDelegate)
    {
        float screenHeight = this.GetScreenHeight();
        Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(transform).size;
        // The target is minus half the width and plus half the height of the bounds, so a 600×400
        // window ends at (-300, 200). The start y adds half the screen to the full height: with a
        // screen height of 1280, that is 400 + 640 = 1040.
        float posX = -size.x / 2f;
        float posYTarget = size.y / 2f;
        float posYFrom = size.y + screenHeight / 2f;
        float posZ = transform.localPosition.z;
        Vector3 targetPos = new Vector3(posX, posYTarget, posZ);
        Vector3 fromPos = new Vector3(posX, posYFrom, posZ);
        transform.localPosition = fromPos;

        TweenPosition tweenPos = gameObject.AddComponent<TweenPosition>();
        tweenPos.ignoreTimeScale = false;
        // The keys at one third and two thirds push the curve to 1.02 and then 0.98, giving a
        // small overshoot before the end value.
        tweenPos.animationCurve.AddKey(new Keyframe(0, 0));
        tweenPos.animationCurve.AddKey(new Keyframe(0.333f, 1.02f));
        tweenPos.animationCurve.AddKey(new Keyframe(0.666f, 0.98f));
        tweenPos.animationCurve.AddKey(new Keyframe(1, 1));
        tweenPos.onFinished.Add(completeDelegate);
        // For these three window types the tween runs from straight above the origin to the origin
        // itself, instead of between the bounds-based positions.
        tweenPos.from = (GetComponent<IntegrationNewsViewController>() || GetComponent<BookViewController>() || GetComponent<NoLivesWindowController>()) ? new Vector3(0, posYFrom, posZ) : fromPos;
        tweenPos.to = (GetComponent<IntegrationNewsViewController>() || GetComponent<BookViewController>() || GetComponent<NoLivesWindowController>()) ? Vector3.zero : targetPos;
        tweenPos.duration = dropWindowDuration;
    }

    public override void Close(EventDelegate completeDelegate)
    {
        TweenPosition tweenPos = gameObject.AddComponent<TweenPosition>();
        tweenPos.ignoreTimeScale = false;
        tweenPos.onFinished.Add(completeDelegate);
        float posX = transform.localPosition.x;
        float screenHeight = this.GetScreenHeight();
        // Closing keeps the current x and z and moves y to minus the full screen height.
        float posY = -screenHeight;
        float posZ = transform.localPosition.z;
        tweenPos.from = transform.localPosition;
        tweenPos.to = new Vector3(posX, posY, posZ);
        tweenPos.duration = dropWindowDuration;
    }

    private float GetScreenHeight()
    {
        // Falls back to Screen.height when there is no object tagged MainUI, when it has no
        // UIRoot, or when activeHeight is effectively zero.
        float screenHeight = 0f;
        GameObject mainUI = GameObject.FindGameObjectWithTag("MainUI");
        if (mainUI != null)
        {
            UIRoot uiRoot = mainUI.GetComponent<UIRoot>();
            if (uiRoot != null)
            {
                screenHeight = uiRoot.activeHeight;
            }
        }
        if (screenHeight < 0.00001f)
        {
            screenHeight = Screen.height;
        }

        return screenHeight;
    }
}

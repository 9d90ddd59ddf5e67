/*
 * Moves a UI RectTransform down by the shared vertical offset while the screen is in portrait, and
 * restores it for other orientations. Awake stores the anchored position as the baseline.
 * UpdateOrientation restores that position when the object is shifted and then applies the
 * portrait shift. All of this runs synchronously and only while the object is active in the
 * hierarchy.
 */
using UnityEngine;

public class ChangeFriendScenePositionUtil : MonoBehaviour
{
    RectTransform rect;
    private Vector2 startPosition;

    private TweenPosition bornTween;

    private bool currentNormalPosition = true;

    void Awake()
    {
        rect = gameObject.GetComponent<RectTransform>();
        startPosition = rect.anchoredPosition;
        currentNormalPosition = true;
    }

    private void TryChangePosition(ScreenOrientation orientation)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (orientation == ScreenOrientation.Portrait)
        {
            currentNormalPosition = false;
            // The position is computed from the stored start position, so repeated portrait
            // updates give the same result: a start y of 200 becomes 120.
            rect.anchoredPosition = new Vector2(startPosition.x, startPosition.y - ChangePositionUtil.YAxisOffset);
        }
        
    }

    private void UpdateOrientation(ScreenOrientation newOrientation)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if(!currentNormalPosition)
        {
            SetNormalPosition();
        }
        TryChangePosition(newOrientation);
    }

    private void SetNormalPosition()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        currentNormalPosition = true;

        rect.anchoredPosition = startPosition;
    }

    void OnDestroy()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }
}

/*
 * Raises the bottom edge of a UI RectTransform by the shared vertical offset in portrait, and
 * restores its offsetMin otherwise. The baseline offsetMin is read once in Awake.
 */
using UnityEngine;

public class ChangeFriendSceneScrollPositionUtil : MonoBehaviour
{

    RectTransform rect;

    private Vector2 startPosition;

    private TweenPosition bornTween;

    void Awake()
    {
        rect = gameObject.GetComponent<RectTransform>();
        startPosition = rect.offsetMin;
    }

    private void TryChangePosition(ScreenOrientation orientation)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (orientation == ScreenOrientation.Portrait)
        {
            rect.offsetMin = new Vector2(startPosition.x, startPosition.y + ChangePositionUtil.YAxisOffset);
        }
        
    }

    private void UpdateOrientation(ScreenOrientation newOrientation)
    {
        // The restore runs before the active check, so offsetMin is reset even when the object is
        // inactive and no portrait shift follows.
        SetNormalPosition();
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        TryChangePosition(newOrientation);
    }

    private void SetNormalPosition()
    {
        rect.offsetMin = startPosition;
    }

    void OnDestroy()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }
}

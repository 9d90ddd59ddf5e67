/*
 * Pages a scroll view by a fixed step when the left or right arrow object is pressed, springing
 * the view's local position to the new offset. Start must run first, since it caches the scroll
 * view and subscribes both handlers.
 */
using UnityEngine;

public class ScrollByClick : MonoBehaviour
{
    public GameObject leftArrow;
    public GameObject rightArrow;

    private UIScrollView scrollView;
    public float deltaOffset = 300f;

    private float leftBound = -150f;

    void Start()
    {
        scrollView = gameObject.GetComponent<UIScrollView>();

        UIEventListener.Get(leftArrow).onPress += OnLeftArrowClick;
        UIEventListener.Get(rightArrow).onPress += OnRightArrowClick;
    }

    private void OnLeftArrowClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Vector3 pos = scrollView.transform.localPosition;
            // With the defaults the threshold is -150 + 300 / 4 = -75, so a left step only fires
            // once the view has moved past -75; x exactly 0 is excluded as well.
            if ((pos.x < leftBound + deltaOffset / 4f) & (pos.x != 0f))
            {
                pos.x += deltaOffset;
                SpringPanel.Begin(gameObject, pos, 3);
            }
        }
    }

    private void OnRightArrowClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Vector3 pos = scrollView.transform.localPosition;
            // Double the extents is the content width, less a quarter step; for example, extents.x
            // 600 gives 1200 - 75 = 1125, so right steps continue while |x| <= 1125.
            float rightBound = scrollView.bounds.extents.x * 2f - deltaOffset / 4f;
            if (Mathf.Abs(pos.x) <= rightBound)
            {
                if (scrollView.bounds.extents.x != 0f)
                {
                    pos.x -= deltaOffset;
                    SpringPanel.Begin(gameObject, pos, 3);
                }
            }
        }
    }
}

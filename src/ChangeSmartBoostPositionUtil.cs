/*
 * Moves the destination of the object's TweenPosition by the shared offset for the orientations
 * its portrait flag selects, and restores the destination recorded in Awake otherwise. With
 * portrait set, either portrait orientation lifts the destination along y. Without it,
 * LandscapeRight shifts the destination left along x. All changes are applied synchronously.
 */
using UnityEngine;

public class ChangeSmartBoostPositionUtil : MonoBehaviour
{
    private Vector3 buttonUsualPosition;
    private int buttonUsualWidth;

    private Vector3 decorUsualPosition;

    [SerializeField]
    private bool portrait;

    private Vector3 normalTween;

    private TweenPosition tween;

    private bool currentNormalPosition;

    void Awake()
    {
        currentNormalPosition = true;
        tween = gameObject.GetComponent<TweenPosition>();
        normalTween = tween.to;
    }

    private void UpdateOrientation(ScreenOrientation newOrientation)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (portrait && (newOrientation == ScreenOrientation.PortraitUpsideDown || newOrientation == ScreenOrientation.Portrait)
            || !portrait && newOrientation == ScreenOrientation.LandscapeRight)
        {
            ChangeTween();
        }
        else if (!currentNormalPosition)
        {
             SetNormalTween();
        }
    }

    private void ChangeTween()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        currentNormalPosition = false;
        if(portrait)
        {
            // The destination is built from normalTween, so repeating the call changes nothing: a
            // destination of (10, 50, 0) becomes (10, 130, 0).
            tween.to = new Vector3(normalTween.x, normalTween.y + ChangePositionUtil.YAxisOffset, normalTween.z);
        }
        else
        {
            tween.to = new Vector3(normalTween.x - ChangePositionUtil.XAxisOffset, normalTween.y, normalTween.z);
        }
    }

    private void SetNormalTween()
    {
        currentNormalPosition = true;
        tween.to = normalTween;
    }

    void OnDestroy()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }
}

/*
 * Flies a fish gem from its cell into a hungry cat's mouth. The prefab is parented to the gem view
 * and the fish sprite is moved under the position tween. After the tween's duration the sprite is
 * put back, the animator object is destroyed and onFinish is called.
 */
using UnityEngine;

public class FeedCatAnimator : MonoBehaviour
{
    private const string PREFAB_NAME = "FeedCat";
    private const float DURATION = 0.75f;

    [SerializeField]
    private TweenPosition positionAnimator;
    [SerializeField]
    private TweenScale scaleAnimator;

    private float Duration
    {
        get { return positionAnimator.duration; }
        // Setting writes both tweens so position and scale finish together, while reading returns
        // the position tween's value.
        set { positionAnimator.duration = scaleAnimator.duration = value; }
    }

    public static FeedCatAnimator Create()
    {
        return ((Instantiate(Resources.Load(PREFAB_NAME)) as GameObject)).GetComponent<FeedCatAnimator>();
    }

    public void Load(GemView gemView, HungryCatData catData, System.Action onFinish = null)
    {
        transform.parent = gemView.transform;
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
        // Offset from the gem view to the cat view in local coordinates, plus the mouth point for
        // the cat's phase: phase 1 uses the mouth's first child.
        Vector3 endPoint1 = catData.CatView.transform.localPosition - gemView.transform.localPosition;
        positionAnimator.to = endPoint1 + catData.CatView.HungryCatMouthTransform.GetChild(catData.CurrentPhase-1).localPosition;
        Duration = DURATION;
        var gemSpriteTransform = ((gemView.State as FishGemViewState).FishSprite).transform.parent;
        // The sprite's parent moves with the tween until the scheduled callback below puts it back
        // under the gem view at its origin.
        gemSpriteTransform.transform.parent = positionAnimator.transform;
        PlayPanel.instance.Invoke(positionAnimator.duration, () => {
            gemSpriteTransform.parent = gemView.transform;
            gemSpriteTransform.localPosition = Vector3.zero;
            Destroy(gameObject);
            if (onFinish != null) {
                onFinish();
            }
        });
        positionAnimator.PlayForward();
        scaleAnimator.PlayForward();
    }
}

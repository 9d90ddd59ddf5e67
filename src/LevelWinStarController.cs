/*
 * Controls one star of the win window: a main sprite on this object and a ghost sprite in its
 * children, each with position and scale tweens. SetToGold and SetToSmall swap sprite names, and
 * the two Animate methods start the ghost tweens for the main part or the main tweens for the
 * fading part. Awake must run before any of them, since it caches both sprites.
 */
using UnityEngine;

public class LevelWinStarController : MonoBehaviour
{
    /// <summary>
    /// Big and small variants come in gold and silver pairs; SetToSmall maps each big name to its
    /// small partner.
    /// </summary>
    const string goldBigStarSpriteName = "ico_star_full_182x182-04";
    const string silverBigStarSpriteName = "star_210x210";
    const string goldSmallStarSpriteName = "ico_star_full_70x70";
    const string silverSmallStarSpriteName = "ico_star_70x70";
    private UISprite mainStarSprite;
    private UISprite ghostStarSprite;

    [SerializeField]
    private TweenPosition mainStarPositionAnimator;
    [SerializeField]
    private TweenScale mainStarScalingAnimator;
    [SerializeField]
    private TweenPosition ghostStarPositionAnimator;
    [SerializeField]
    private TweenScale ghostStarScalingAnimator;

    /// <summary>
    /// GetComponentsInChildren also searches this object, so the main sprite is skipped
    /// when picking the ghost.
    /// </summary>
    void Awake()
    {
        mainStarSprite = this.gameObject.GetComponent<UISprite>();
        foreach (UISprite sprite in this.gameObject.GetComponentsInChildren<UISprite>(true))
        {
            if (sprite != mainStarSprite)
            {
                ghostStarSprite = sprite;
                break;
            }
        }
    }

    public void SetToGold()
    {
        mainStarSprite.spriteName = goldBigStarSpriteName;
        // Only the sprite is disabled, not the ghost's object, so its tweens can still be enabled
        // later.
        ghostStarSprite.enabled = false;
    }

    public void SetToSmall()
    {
        // Any name other than the two big ones is left unchanged. After the gold swap the second
        // check cannot match, because the gold small name is not the silver big name.
        if(mainStarSprite.spriteName == goldBigStarSpriteName)
        {
            mainStarSprite.spriteName = goldSmallStarSpriteName;
        }
        if(mainStarSprite.spriteName == silverBigStarSpriteName)
        {
            mainStarSprite.spriteName = silverSmallStarSpriteName;
        }
        

    }

    public void AnimateStarForMainPart()
    {
        // The ghost's object is activated first, since it may be inactive in the scene and its
        // tweens would not play.
        ghostStarPositionAnimator.gameObject.SetActive(true);

        ghostStarPositionAnimator.enabled = true;
        ghostStarScalingAnimator.enabled = true;
    }

    public void AnimateStarForFadingPart()
    {
        mainStarPositionAnimator.enabled = true;
        mainStarScalingAnimator.enabled = true;
    }
}

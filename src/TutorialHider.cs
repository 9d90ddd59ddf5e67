/*
 * Places a tutorial mask prefab under the first active PlayPanel, whose eight edge and corner
 * sprites frame a given rectangle. The single instance subscribes to orientation changes when
 * constructed and, while the mask is shown, re-applies the last rectangle on each rotation. Show
 * creates the mask, Hide destroys it and Clear drops the subscription.
 */
using System;
using UnityEngine;

public class TutorialHider
{
    /// <summary>
    /// Built at class initialization, so GlobalSceneManager.instance must exist when TutorialHider
    /// is first used.
    /// </summary>
    private static readonly TutorialHider _instance = new TutorialHider();

    private GameObject hider;
    private Rect lastRect;
    private bool isVisible;

    public TutorialHider()
    {
        GlobalSceneManager.instance.onScreenOrientationChange += UpdateOrientation;
    }

    /// <summary>
    /// The instance is static and readonly, so after Clear it no longer follows orientation
    /// changes.
    /// </summary>
    public void Clear()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }

    public void UpdateOrientation(ScreenOrientation newOrientation)
    {
        // isVisible keeps a rotation after Hide from touching the destroyed mask.
        if (isVisible)
        {
            HiderResize(lastRect);
        }
    }

    public static TutorialHider instance
    {
        get { return _instance; }
    }

    public void Show(Rect rect)
    {
        lastRect = rect;
        isVisible = true;

        // Requires at least one active PlayPanel, since indexing [0] throws otherwise.
        hider = PrefabHelper.InstantiatePrefab("Tutorial/TutorialHider2", NGUITools.FindActive<PlayPanel>()[0].gameObject);
        hider.transform.localPosition = Vector3.zero;
        hider.transform.localScale = Vector3.one;
        hider.layer = LayerMask.NameToLayer("TransparentFX");

        HiderResize(rect);
    }

    public void HiderResize(Rect rect)
    {
        tk2dSprite leftSprite = hider.transform.Find("LeftTexture").GetComponent<tk2dSprite>();
        // Rect y is negated into local y, and every piece sits at z -50.
        leftSprite.transform.localPosition = new Vector3(rect.xMin, -rect.yMin, -50f);
        tk2dSprite rightSprite = hider.transform.Find("RightTexture").GetComponent<tk2dSprite>();
        rightSprite.transform.localPosition = new Vector3(rect.xMax, -rect.yMin, -50f);
        tk2dSprite topSprite= hider.transform.Find("TopTexture").GetComponent<tk2dSprite>();
        topSprite.transform.localPosition = new Vector3(rect.xMin, -rect.yMin, -50f);
        tk2dSprite bottomSprite = hider.transform.Find("BottomTexture").GetComponent<tk2dSprite>();
        bottomSprite.transform.localPosition = new Vector3(rect.xMin, -rect.yMax, -50f);

        tk2dSprite topLeftSprite = hider.transform.Find("TopLeftTexture").GetComponent<tk2dSprite>();
        topLeftSprite.transform.localPosition = new Vector3(rect.xMin, -rect.yMin, -50f);
        tk2dSprite topRightSprite = hider.transform.Find("TopRightTexture").GetComponent<tk2dSprite>();
        topRightSprite.transform.localPosition = new Vector3(rect.xMax, -rect.yMin, -50f);
        tk2dSprite bottomLeftSprite = hider.transform.Find("BottomLeftTexture").GetComponent<tk2dSprite>();
        bottomLeftSprite.transform.localPosition = new Vector3(rect.xMin, -rect.yMax, -50f);
        tk2dSprite bottomRightSprite = hider.transform.Find("BottomRightTexture").GetComponent<tk2dSprite>();
        bottomRightSprite.transform.localPosition = new Vector3(rect.xMax, -rect.yMax, -50f);

        // Side sprites stretch to the rect's height and the top and bottom sprites to its width,
        // with Abs removing the sign left by the subtraction order; the other axis is fixed at
        // 100. E.g. rect y 20 and height 60 put left at -20 and bottom-left at -80, so a sprite 2
        // units tall gets a y scale of 30.
        float scaleHeight = (leftSprite.transform.localPosition.y - bottomLeftSprite.transform.localPosition.y) / (leftSprite.CurrentSprite.GetBounds().size.y);
        leftSprite.scale = new Vector3(100, Math.Abs(scaleHeight));
        scaleHeight = (rightSprite.transform.localPosition.y -bottomRightSprite.transform.localPosition.y) / rightSprite.CurrentSprite.GetBounds().size.y;
        rightSprite.scale = new Vector3(100, Math.Abs(scaleHeight));
        float scaleWith = (topSprite.transform.localPosition.x - topRightSprite.transform.localPosition.x) / topSprite.CurrentSprite.GetBounds().size.x;
        topSprite.scale = new Vector3(Math.Abs(scaleWith), 100);
        scaleWith = (bottomSprite.transform.localPosition.x - bottomRightSprite.transform.localPosition.x) / bottomSprite.CurrentSprite.GetBounds().size.x;
        bottomSprite.scale = new Vector3(Math.Abs(scaleWith), 100);
    }

    public void Hide()
    {
        isVisible = false;
        NGUITools.Destroy(hider);
    }
}

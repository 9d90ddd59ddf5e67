/*
 * Grows a sprite's height or width by the shared offset when the screen enters an orientation
 * enabled in the inspector, and restores the size recorded in Awake otherwise. The recorded pair
 * is ordered by whether a landscape flag is set, and the restore writes it back in that same
 * order. UpdateOrientation starts the restore and the resize together. Both wait two end-of-frame
 * points, and the resize adds to whatever size the sprite has when it runs.
 */
using UnityEngine;
using System.Collections;

public class ChangeSizeUtil : MonoBehaviour
{
    [SerializeField] private bool portrait;
    [SerializeField] private bool portraitUpsideDown;
    [SerializeField] private bool landscapeRight;
    [SerializeField] private bool landscapeLeft;

    private UISprite currentSprite;
    private int normalSize;
    private int normalOtherSize;

    private bool currentNormalSize = true;

    void Awake()
    {
        currentNormalSize = true;
        currentSprite = gameObject.GetComponent<UISprite>();
        SetNormalSize();
    }

    private void SetNormalSize()
    {
        // Stores width when any landscape flag is set, otherwise height; the other dimension is
        // kept as well so both are restored later.
        if (landscapeRight || landscapeLeft)
        {
            normalSize = currentSprite.width;
            normalOtherSize = currentSprite.height;
        }
        else
        {
            normalSize = currentSprite.height;
            normalOtherSize = currentSprite.width;
        }
    } 

    private void TryChangeOnStartSize()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        ScreenOrientation currentOrientation = Screen.orientation;
        StartCoroutine(TryChangeSize(currentOrientation));
    }

    private IEnumerator TryChangeSize(ScreenOrientation orientation)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // The sprite is marked changed up front, and the final else clears the mark when no
        // enabled orientation matched. Portrait flags are checked before landscape flags.
        currentNormalSize = false;
        if (portrait && orientation == ScreenOrientation.Portrait ||
            portraitUpsideDown && orientation == ScreenOrientation.PortraitUpsideDown)
        {
            Debug.Log(currentSprite.width);
            // The offset is added to the current height, not the stored one: 200 becomes 280, and
            // a second call without a restore gives 360.
            currentSprite.height = currentSprite.height + System.Convert.ToInt32(ChangePositionUtil.YAxisOffset);
            Debug.Log(currentSprite.width);
        }
        else if ((landscapeRight && orientation == ScreenOrientation.LandscapeRight ||
            landscapeLeft && orientation == ScreenOrientation.LandscapeLeft))
        {
            // Width follows the same rule: 300 becomes 380.
            currentSprite.width = currentSprite.width + System.Convert.ToInt32(ChangePositionUtil.XAxisOffset);
        }
        else
        {
            currentNormalSize = true;
        }
    }

    private void UpdateOrientation(ScreenOrientation newOrientation)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        StartCoroutine(UpdateToNormalSize());
        StartCoroutine(TryChangeSize(newOrientation));
    }

    private IEnumerator UpdateToNormalSize()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Sprites with a landscape flag stored width first, so width gets normalSize here; the
        // others get it as height.
        if(landscapeRight || landscapeLeft)
        {
            currentSprite.width = normalSize;
            currentSprite.height = normalOtherSize;
        }
        else
        {
            currentSprite.height = normalSize;
            currentSprite.width = normalOtherSize;
        }
    }

    void OnDestroy()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
    }
}

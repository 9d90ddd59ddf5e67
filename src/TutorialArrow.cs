/*
 * Manages one shared tutorial arrow. Show creates an arrow prefab under the first active play
 * panel at a rect's corner and rotates it, UpdateOrientation calls Resize to reposition it while
 * it is visible, and Hide destroys it. The delayed string overload instead turns on an arrow
 * already present in the boosts panel hierarchy, chosen by the current orientation.
 */
using UnityEngine;

public class TutorialArrow
{
    /// <summary>
    /// Created by the static field initializer, so GlobalSceneManager.instance must already exist
    /// when this type is first used, or the constructor's subscription fails.
    /// </summary>
    private static readonly TutorialArrow _instance = new TutorialArrow();
    
    private GameObject arrow;
    private Rect lastRect;
    private bool isVisible = false;
    
    public TutorialArrow()
    {
        GlobalSceneManager.instance.onScreenOrientationChange += UpdateOrientation;   
    }

    public void Clear()
    {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;   
    }
    
    public void UpdateOrientation(ScreenOrientation newOrientation)
    {
        if (isVisible)
        {
            Resize();
        }
    }
    
    public static TutorialArrow instance
    {
        get
        {
            return _instance;
        }
    }

    public void Show(Rect rect, int rotation)
    {
        lastRect = rect;
        isVisible = true;
        var playPanel = NGUITools.FindActive<PlayPanel>()[0];

        arrow = PrefabHelper.InstantiatePrefab("Tutorial/TutorialArrow2", playPanel.gameObject, true);
        // The rect's y is negated and z is fixed at -50; Resize without a vector repeats this
        // formula from lastRect, so an orientation change puts the arrow back at exactly this
        // spot.
        arrow.transform.localPosition = new Vector3(rect.xMin, -rect.yMin, -50);
        arrow.transform.Rotate(new Vector3(0f, 0f, rotation));
    }

    public void Resize(Vector3 newPosition = new Vector3(), bool useVector = false)
    {
        if (isVisible)
        {
            if (!useVector) {
                arrow.transform.localPosition = new Vector3(lastRect.xMin, -lastRect.yMin, -50F);
            } else {
                arrow.transform.localPosition = newPosition * GlobalSceneManager.instance.ratio;
            }
        }
    }

    public void Show(string nameOfParent, float time)
    {
        Main.instance.StartCoroutine(ShowLong(nameOfParent, time));
    }

    public System.Collections.IEnumerator ShowLong(string nameOfParent, float time)
    {
        yield return new WaitForSeconds(time);

        bool isLandScape = Screen.orientation != ScreenOrientation.Portrait && Screen.orientation != ScreenOrientation.PortraitUpsideDown;
        string gOName = isLandScape ? "UIPanelLandscape" : "UIPanelPortrait";
        int arrowIndex = isLandScape ? 6 : 5;

        try
        {
            // If the first child under BoostsPanelAnchor has children, the arrow is looked up
            // below that first child; otherwise the same path starts from the second child. Child
            // index 6 is used in landscape and 5 in portrait, and any missing link throws and is
            // only logged.
            if (GameObject.Find(gOName).transform.Find("BoostsPanelAnchor").GetChild(0).childCount > 0)
            {
                GameObject.Find(gOName).transform.Find("BoostsPanelAnchor").GetChild(0).GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetChild(arrowIndex).gameObject.SetActive(true);
            }
            else
            {
                GameObject.Find(gOName).transform.Find("BoostsPanelAnchor").GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetChild(arrowIndex).gameObject.SetActive(true);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message + " boost arrow parent does not exist");
        }
    }

    public void Hide()
    {
        isVisible = false;
        NGUITools.Destroy(arrow);
    }
}

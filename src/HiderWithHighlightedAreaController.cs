using UnityEngine;

/// <summary>
/// The tutorial dimmer: a mask with a see-through hole that is moved over the highlighted point.
/// </summary>
public class HiderWithHighlightedAreaController : MonoBehaviour
{
    [SerializeField]
    private Transform highlightedArea;

    public void SetMaskPosition(float screenX, float screenY)
    {
        Vector3 world = GlobalSceneManager.instance.nguiCamera.cachedCamera.ScreenToWorldPoint(new Vector3(screenX, screenY, 0f));
        highlightedArea.position = new Vector3(world.x, world.y, highlightedArea.position.z);
    }
}

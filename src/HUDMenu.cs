using UnityEngine;

/// <summary>
/// Root of the debug panels. The panels lay out their GUI windows for targetResolution and scale
/// them to the screen by ratioX/ratioY.
/// </summary>
public class HUDMenu : MonoBehaviour
{
    public Vector2 targetResolution = new Vector2(720f, 1280f);

    public static float ratioX { get; private set; }
    public static float ratioY { get; private set; }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        UpdateRatio();
    }

    private void Update()
    {
        UpdateRatio();
    }

    private void UpdateRatio()
    {
        ratioX = Screen.width / targetResolution.x;
        ratioY = Screen.height / targetResolution.y;
    }
}

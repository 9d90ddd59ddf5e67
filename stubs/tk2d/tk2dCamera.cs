// Stand-in for 2D Toolkit's tk2dCamera: zoom, native and target resolution, the screen camera and the visible world extents.
// One world unit is one screen pixel at zoom 1 (as the engine stand-in's camera maps them).
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
    public int nativeResolutionWidth = 960;
    public int nativeResolutionHeight = 640;
    [SerializeField] float zoomFactor = 1f;
    Rect screenExtents;
    bool matrixDone;

    public float ZoomFactor { get => zoomFactor; set => zoomFactor = Mathf.Max(0.001f, value); }
    public Vector2 NativeResolution => new Vector2(nativeResolutionWidth, nativeResolutionHeight);
    public Vector2 TargetResolution => new Vector2(Screen.width, Screen.height);
    public Vector2 resolution => TargetResolution;

    public Camera ScreenCamera
    {
        get
        {
            Camera cam = GetComponent<Camera>();
            return cam != null ? cam : gameObject.AddComponent<Camera>();
        }
    }

    /// <summary>The visible area in world units around the camera, as of the last UpdateCameraMatrix.</summary>
    public Rect ScreenExtents { get { if (!matrixDone) UpdateCameraMatrix(); return screenExtents; } }

    public void UpdateCameraMatrix()
    {
        matrixDone = true;
        float w = Screen.width / zoomFactor, h = Screen.height / zoomFactor;
        screenExtents = new Rect(-w * 0.5f, -h * 0.5f, w, h);
    }
}

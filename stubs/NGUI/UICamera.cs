// Stand-in for NGUI's UICamera: turns the pointer (Input mouse position and button) into OnPress/OnDrag/OnClick messages
// on the topmost receiver under it, else on UICamera.fallThrough. Screen points map to the UI root's space as an NGUI camera
// centred on the root would map them (screen centre = root origin, one pixel = root pixel size adjustment).
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    public static GameObject fallThrough;
    const float dragThreshold = 4f, clickThreshold = 10f;
    static Vector2 lastPos, totalDelta;
    static GameObject pressed, current;
    static bool dragging;
    static int lastFrame = -1;

    public LayerMask eventReceiverMask = -1;

    public Camera cachedCamera => GetComponent<Camera>();

    static UICamera() { FrameLoop.Resetting += () => { fallThrough = pressed = current = null; dragging = false; lastFrame = -1; lastPos = Vector2.zero; }; }

    void Update()
    {
        if (lastFrame == Time.frameCount) return;
        lastFrame = Time.frameCount;
        Vector2 pos = Input.mousePosition;
        Vector2 delta = pos - lastPos;
        lastPos = pos;
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0) || delta != Vector2.zero)
        {
            GameObject hit = Raycast(pos, eventReceiverMask);
            current = hit != null ? hit : fallThrough;
        }
        if (Input.GetMouseButtonDown(0))
        {
            pressed = current;
            totalDelta = Vector2.zero;
            dragging = false;
            Notify(pressed, "OnPress", true);
        }
        else if (Input.GetMouseButton(0) && pressed != null && delta != Vector2.zero)
        {
            totalDelta += delta;
            dragging |= totalDelta.magnitude > dragThreshold;
            if (dragging) Notify(pressed, "OnDrag", delta);
        }
        if (Input.GetMouseButtonUp(0) && pressed != null)
        {
            GameObject go = pressed;
            pressed = null;
            Notify(go, "OnPress", false);
            if (go == current && totalDelta.magnitude < clickThreshold) Notify(go, "OnClick", null);
        }
    }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>A press and release on the object, as a tap on it would give; false when it takes no input (inactive, or a disabled collider or button).</summary>
    public static bool SimulateClick(GameObject go)
    {
        if (go == null || !go.activeInHierarchy || !TakesInput(go)) return false;
        Notify(go, "OnPress", true);
        Notify(go, "OnPress", false);
        Notify(go, "OnClick", null);
        return true;
    }

    static bool TakesInput(GameObject go)
    {
        Collider c = go.GetComponent<Collider>();
        if (c != null && !c.enabled) return false;
        UIButton b = go.GetComponent<UIButton>();
        UnityEngine.UI.Selectable s = go.GetComponent<UnityEngine.UI.Selectable>();
        return (b == null || b.isEnabled) && (s == null || s.interactable);
    }

    /// <summary>Screen point to world point through the UI root.</summary>
    public static Vector3 ScreenToUIWorld(Vector2 screen)
    {
        UIRoot root = Object.FindObjectOfType<UIRoot>();
        float k = root != null ? root.pixelSizeAdjustment : 1f;
        Vector3 local = new Vector3((screen.x - Screen.width * 0.5f) * k, (screen.y - Screen.height * 0.5f) * k, 0f);
        return root != null ? root.transform.TransformPoint(local) : local;
    }

    /// <summary>The receiver under the screen point with the highest panel/widget depth: an object with a collider or an event component, hit by its widget rectangle or box collider.</summary>
    public static GameObject Raycast(Vector2 screen, int mask)
    {
        Vector3 world = ScreenToUIWorld(screen);
        GameObject best = null;
        int bestDepth = int.MinValue;
        foreach (Transform t in Object.FindObjectsOfType<Transform>())
        {
            GameObject go = t.gameObject;
            if (((1 << go.layer) & mask) == 0 || !IsReceiver(go) || !TakesInput(go) || !Hit(go, world)) continue;
            UIPanel panel = go.GetComponentInParent<UIPanel>();
            if (panel != null && !panel.IsVisible(world)) continue;
            int depth = (panel != null ? panel.depth : 0) * 1000 + WidgetDepth(go);
            if (depth >= bestDepth) { bestDepth = depth; best = go; }
        }
        return best;
    }

    static bool IsReceiver(GameObject go) =>
        go.GetComponent<Collider>() != null || go.GetComponent<UIEventListener>() != null || go.GetComponent<UIWidgetContainer>() != null || go.GetComponent<UIDragScrollView>() != null
        || go.GetComponent<UnityEngine.UI.Selectable>() != null;

    static bool Hit(GameObject go, Vector3 world)
    {
        Vector3 p = go.transform.InverseTransformPoint(world);
        UIWidget w = go.GetComponent<UIWidget>();
        if (w != null)
        {
            Vector4 d = w.drawingDimensions;
            return p.x >= d.x && p.x <= d.z && p.y >= d.y && p.y <= d.w;
        }
        BoxCollider box = go.GetComponent<BoxCollider>();
        // A uGUI control without a collider is hit within its rectangle.
        if (box == null) return go.transform is RectTransform rt && p.x >= -rt.sizeDelta.x * rt.pivot.x && p.x <= rt.sizeDelta.x * (1 - rt.pivot.x)
            && p.y >= -rt.sizeDelta.y * rt.pivot.y && p.y <= rt.sizeDelta.y * (1 - rt.pivot.y);
        return Mathf.Abs(p.x - box.center.x) <= box.size.x * 0.5f && Mathf.Abs(p.y - box.center.y) <= box.size.y * 0.5f;
    }

    static int WidgetDepth(GameObject go)
    {
        UIWidget w = go.GetComponent<UIWidget>();
        if (w != null) return w.depth;
        int depth = 0;
        foreach (UIWidget child in go.GetComponentsInChildren<UIWidget>()) depth = Mathf.Max(depth, child.depth);
        return depth;
    }
}

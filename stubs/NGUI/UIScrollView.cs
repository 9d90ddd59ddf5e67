// Stand-in for NGUI's UIScrollView, UIDragScrollView, SpringPanel and UICenterOnChild: panel content moved by drags, wheel steps and springs over game time.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public float scrollWheelFactor = 0.25f;
    public bool restrictWithinPanel = true;
    public Vector3 currentMomentum = Vector3.zero;
    public OnDragNotification onDragFinished;
    bool mPressed;
    const float Damping = 8f;

    public UIPanel panel => GetComponent<UIPanel>();
    public bool isDragging => mPressed;
    public Bounds bounds => NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
    bool canMoveX => movement != Movement.Vertical;
    bool canMoveY => movement != Movement.Horizontal;

    Vector3 Axes(Vector3 v) => new Vector3(canMoveX ? v.x : 0f, canMoveY ? v.y : 0f, 0f);

    /// <summary>Moves the content by the offset relative to the clip region.</summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p != null) p.clipOffset -= new Vector2(relative.x, relative.y);
    }

    /// <summary>
    /// The updateScrollbars argument is ignored here, since this stub has no scroll bars, while
    /// NGUI's version refreshes the attached scroll bars when it is true.
    /// </summary>
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        UIPanel p = panel;
        if (p == null) return;
        Vector4 clip = p.finalClipRegion;
        Bounds b = bounds;
        float left = b.min.x + clip.z * 0.5f, right = b.max.x - clip.z * 0.5f;
        float top = b.max.y - clip.w * 0.5f, bottom = b.min.y + clip.w * 0.5f;
        if (right < left) left = right = (left + right) * 0.5f;
        if (top < bottom) top = bottom = (top + bottom) * 0.5f;
        Vector3 target = new Vector3(Mathf.Lerp(left, right, x), Mathf.Lerp(top, bottom, y), 0f);
        MoveRelative(Axes(new Vector3(clip.x, clip.y, 0f) - target));
    }

    public void ResetPosition()
    {
        currentMomentum = Vector3.zero;
        Vector2 pv = PivotOffset(contentPivot);
        SetDragAmount(pv.x, 1f - pv.y, false);
    }

    static Vector2 PivotOffset(UIWidget.Pivot pivot) { int p = (int)pivot; return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f); }

    /// <summary>Offset that brings the content back inside the clip region (or aligns it by the content pivot when it is smaller).</summary>
    public Vector3 CalculateConstrainOffset()
    {
        UIPanel p = panel;
        if (p == null) return Vector3.zero;
        Vector4 clip = p.finalClipRegion;
        Bounds b = bounds;
        Vector2 pv = PivotOffset(contentPivot);
        return Axes(new Vector3(Constrain(b.min.x, b.max.x, clip.x, clip.z, pv.x), Constrain(b.min.y, b.max.y, clip.y, clip.w, pv.y), 0f));
    }

    static float Constrain(float min, float max, float center, float size, float pivot)
    {
        float c0 = center - size * 0.5f, c1 = center + size * 0.5f;
        if (max - min <= size) return c0 + (size - (max - min)) * pivot - min;
        if (min > c0) return c0 - min;
        if (max < c1) return c1 - max;
        return 0f;
    }

    public bool RestrictWithinBounds(bool instant)
    {
        Vector3 offset = CalculateConstrainOffset();
        if (offset.sqrMagnitude < 0.01f) return false;
        if (instant) MoveRelative(offset);
        else SpringPanel.Begin(gameObject, transform.localPosition + offset, 13f);
        return true;
    }

    public void Press(bool pressed)
    {
        mPressed = pressed;
        if (pressed) { currentMomentum = Vector3.zero; StopSpring(); }
        else if (currentMomentum.sqrMagnitude < 1f) Finish();
    }

    /// <summary>
    /// NGUI's Drag takes no arguments: it reads the current touch from UICamera and projects it
    /// onto the panel plane. This stub is handed the screen delta instead and scales it by the
    /// root's pixel-size adjustment.
    /// </summary>
    public void Drag(Vector2 screenDelta)
    {
        Vector3 offset = Axes((Vector3)screenDelta * UIRoot.GetPixelSizeAdjustment(gameObject));
        MoveRelative(offset);
        float dt = Time.unscaledDeltaTime;
        if (dt > 0f) currentMomentum = Vector3.Lerp(currentMomentum, offset / dt, 0.5f);
    }

    /// <summary>A wheel step: sets the content gliding by delta * scrollWheelFactor of the view size.</summary>
    public void Scroll(float delta)
    {
        UIPanel p = panel;
        Vector4 clip = p != null ? p.finalClipRegion : Vector4.zero;
        float travel = delta * scrollWheelFactor;
        StopSpring();
        currentMomentum += Axes(new Vector3(travel * clip.z, travel * clip.w, 0f)) * Damping;
    }

    void StopSpring()
    {
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
    }

    void LateUpdate()
    {
        if (mPressed || currentMomentum == Vector3.zero) return;
        float dt = Time.unscaledDeltaTime;
        MoveRelative(currentMomentum * dt);
        currentMomentum *= (float)System.Math.Exp(-Damping * dt);
        if (currentMomentum.sqrMagnitude < 1f) { currentMomentum = Vector3.zero; Finish(); }
    }

    void Finish()
    {
        if (restrictWithinPanel) RestrictWithinBounds(false);
        onDragFinished?.Invoke();
    }
}

/// <summary>
/// This stub has no OnScroll handler, unlike NGUI's UIDragScrollView, so mouse-wheel messages on
/// this object never reach the scroll view.
/// </summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void Start() { if (scrollView == null) scrollView = GetComponentInParent<UIScrollView>(); }
    void OnPress(bool pressed) { if (scrollView != null && enabled) scrollView.Press(pressed); }
    void OnDrag(Vector2 delta) { if (scrollView != null && enabled) scrollView.Drag(delta); }
}

[RequireComponent(typeof(UIPanel))]
public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    void Update()
    {
        float dt = Time.unscaledDeltaTime;
        Vector3 before = transform.localPosition;
        Vector3 after = NGUIMath.SpringLerp(before, target, strength, dt);
        bool done = (after - target).sqrMagnitude < 0.01f;
        if (done) after = target;
        transform.localPosition = after;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) panel.clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
        if (!done) return;
        enabled = false;
        onFinished?.Invoke();
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;
    GameObject mCenteredObject;
    UIScrollView mScrollView;

    public GameObject centeredObject => mCenteredObject;

    void OnEnable()
    {
        mScrollView = GetComponentInParent<UIScrollView>();
        if (mScrollView != null) { mScrollView.onDragFinished -= Recenter; mScrollView.onDragFinished += Recenter; }
        Recenter();
    }

    void OnDisable() { if (mScrollView != null) mScrollView.onDragFinished -= Recenter; }

    public void Recenter()
    {
        if (mScrollView == null) mScrollView = GetComponentInParent<UIScrollView>();
        UIPanel panel = mScrollView != null ? mScrollView.panel : null;
        if (panel == null) return;
        Vector4 clip = panel.finalClipRegion;
        Vector3 center = panel.transform.TransformPoint(new Vector3(clip.x, clip.y, 0f));
        Transform closest = null;
        float best = float.MaxValue;
        foreach (Transform t in transform)
        {
            if (!t.gameObject.activeInHierarchy) continue;
            float d = (t.position - center).sqrMagnitude;
            if (d < best) { best = d; closest = t; }
        }
        CenterOn(closest, center);
    }

    public void CenterOn(Transform target)
    {
        UIPanel panel = mScrollView != null ? mScrollView.panel : GetComponentInParent<UIPanel>();
        if (panel == null) return;
        Vector4 clip = panel.finalClipRegion;
        CenterOn(target, panel.transform.TransformPoint(new Vector3(clip.x, clip.y, 0f)));
    }

    void CenterOn(Transform target, Vector3 panelCenter)
    {
        mCenteredObject = target != null ? target.gameObject : null;
        if (target == null || mScrollView == null) return;
        Transform pt = mScrollView.transform;
        Vector3 offset = pt.InverseTransformPoint(target.position) - pt.InverseTransformPoint(panelCenter);
        if (mScrollView.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
        if (mScrollView.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
        offset.z = 0f;
        SpringPanel.Begin(pt.gameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
    }
}

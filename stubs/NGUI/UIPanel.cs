// Stand-in for NGUI's UIPanel, UIRoot and UIAnchor: panel alpha, depth and clip region; the root's virtual screen height.
using UnityEngine;

public class UIPanel : UIRect
{
    public enum Clipping { None, SoftClip }

    public Clipping clipping = Clipping.None;
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipOffset;

    public override float alpha { get => mAlpha; set => mAlpha = Mathf.Clamp01(value); }
    public int depth { get => mDepth; set => mDepth = value; }
    public Vector4 baseClipRegion { get => mClipRange; set => mClipRange = value; }
    public Vector2 clipOffset { get => mClipOffset; set => mClipOffset = value; }
    public bool hasClipping => clipping != Clipping.None;

    /// <summary>Clip centre (x, y) and size (z, w) in the panel's local space; without clipping, the whole virtual screen, moved by the clip offset.</summary>
    public Vector4 finalClipRegion
    {
        get
        {
            if (hasClipping) return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
            float ratio = UIRoot.GetPixelSizeAdjustment(gameObject);
            return new Vector4(mClipOffset.x, mClipOffset.y, Screen.width * ratio, Screen.height * ratio);
        }
    }
    public float width => finalClipRegion.z;

    public bool IsVisible(Vector3 worldPos)
    {
        if (mAlpha < 0.001f) return false;
        if (!hasClipping) return true;
        Vector4 r = finalClipRegion;
        Vector3 p = transform.InverseTransformPoint(worldPos);
        return Mathf.Abs(p.x - r.x) <= r.z * 0.5f && Mathf.Abs(p.y - r.y) <= r.w * 0.5f;
    }

    /// <summary>
    /// NGUI tests only the widget's corners against the clip regions of this panel and its parent
    /// panels, while this stub checks this panel alone and first rejects disabled, inactive or
    /// almost transparent widgets.
    /// </summary>
    public bool IsVisible(UIWidget w)
    {
        if (w == null || !w.enabled || !w.gameObject.activeInHierarchy || w.alpha < 0.001f) return false;
        if (!hasClipping) return mAlpha >= 0.001f;
        Vector4 r = finalClipRegion;
        float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
        foreach (Vector3 c in w.worldCorners)
        {
            Vector3 p = transform.InverseTransformPoint(c);
            minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x); minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
        }
        return maxX >= r.x - r.z * 0.5f && minX <= r.x + r.z * 0.5f && maxY >= r.y - r.w * 0.5f && minY <= r.y + r.w * 0.5f;
    }

    public override string DescribeForDump() => mAlpha < 1f ? $"panel alpha {mAlpha:0.##}" : null;
}

public class UIRoot : MonoBehaviour
{
    public enum Scaling { Flexible, Constrained }

    public Scaling scalingStyle = Scaling.Flexible;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    /// <summary>Height of the screen in UI units.</summary>
    public int activeHeight
    {
        get
        {
            if (scalingStyle != Scaling.Flexible) return manualHeight;
            return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
        }
    }

    public float pixelSizeAdjustment => Screen.height > 0 ? activeHeight / (float)Screen.height : 1f;

    public static float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = go.GetComponentInParent<UIRoot>();
        return root != null ? root.pixelSizeAdjustment : 1f;
    }
}

/// <summary>
/// This stub only stores side and never moves its object, unlike NGUI's UIAnchor, which places its
/// object at that side of the screen or of its container.
/// </summary>
public class UIAnchor : MonoBehaviour
{
    public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }
    public Side side = Side.Center;
}

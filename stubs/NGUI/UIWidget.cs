// Stand-in for NGUI's UIRect and UIWidget: alpha, anchors, colour, depth, size and pivot of a 2D element.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;
        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }
    }

    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    [SerializeField] AspectRatioSource mKeepAspect = AspectRatioSource.Free;
    public float aspectRatio = 1f;

    /// <summary>Which side drives the other; switching it on keeps the current proportions.</summary>
    public AspectRatioSource keepAspectRatio
    {
        get => mKeepAspect;
        set
        {
            if (mKeepAspect == AspectRatioSource.Free && value != AspectRatioSource.Free) aspectRatio = mWidth / (float)mHeight;
            mKeepAspect = value;
        }
    }

    public Color color { get => mColor; set => mColor = value; }
    public override float alpha { get => mColor.a; set => mColor.a = value; }
    public int depth { get => mDepth; set => mDepth = value; }
    public Pivot pivot { get => mPivot; set => mPivot = value; }

    /// <summary>
    /// In NGUI, a width set while keepAspectRatio is BasedOnHeight, or a height set while it is
    /// BasedOnWidth, is ignored. This stub stores the value anyway.
    /// </summary>
    public virtual int width
    {
        get => mWidth;
        set
        {
            mWidth = Mathf.Max(2, value);
            if (mKeepAspect == AspectRatioSource.BasedOnWidth) mHeight = Mathf.Max(2, Mathf.RoundToInt(mWidth / aspectRatio));
        }
    }
    public virtual int height
    {
        get => mHeight;
        set
        {
            mHeight = Mathf.Max(2, value);
            if (mKeepAspect == AspectRatioSource.BasedOnHeight) mWidth = Mathf.Max(2, Mathf.RoundToInt(mHeight * aspectRatio));
        }
    }

    public Vector2 pivotOffset
    {
        get
        {
            int p = (int)mPivot;
            return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
        }
    }

    /// <summary>x0, y0, x1, y1 of the drawn rectangle in local space.</summary>
    public virtual Vector4 drawingDimensions
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * width, y0 = -po.y * height;
            return new Vector4(x0, y0, x0 + width, y0 + height);
        }
    }

    public Vector3[] worldCorners
    {
        get
        {
            Vector4 d = drawingDimensions;
            return new[] { transform.TransformPoint(d.x, d.y, 0), transform.TransformPoint(d.x, d.w, 0), transform.TransformPoint(d.z, d.w, 0), transform.TransformPoint(d.z, d.y, 0) };
        }
    }

    public virtual Texture mainTexture { get; set; }
    /// <summary>
    /// NGUI's base widget rounds its local position to whole units here, and UITexture is the class
    /// that takes its texture's size. This stub moves nothing and sizes any widget that has a
    /// texture, bypassing the width and height setters.
    /// </summary>
    public virtual void MakePixelPerfect()
    {
        Texture tex = mainTexture;
        if (tex != null && tex.width > 0 && tex.height > 0) { mWidth = tex.width; mHeight = tex.height; }
    }

    public override string DescribeForDump() => $"depth {depth} {width}x{height}" + (mColor.a < 1f ? $" alpha {mColor.a:0.##}" : "");
}

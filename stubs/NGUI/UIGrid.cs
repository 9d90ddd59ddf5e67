// Stand-in for NGUI's UIGrid, UITable and BetterList: containers that lay out their children in cells or by their widget bounds.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BetterList<T> : IEnumerable<T>
{
    public T[] buffer = new T[0];
    public int size;

    public T this[int i] { get => buffer[i]; set => buffer[i] = value; }

    public void Add(T item)
    {
        if (size == buffer.Length) System.Array.Resize(ref buffer, System.Math.Max(8, size * 2));
        buffer[size++] = item;
    }

    /// <summary>
    /// NGUI's BetterList.Clear only sets size to 0 and keeps the buffer for reuse, while this stub
    /// also swaps in an empty buffer, so code that reads buffer after Clear finds a zero-length
    /// array.
    /// </summary>
    public void Clear() { size = 0; buffer = new T[0]; }

    public IEnumerator<T> GetEnumerator() { for (int i = 0; i < size; i++) yield return buffer[i]; }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal, Vertical }
    public delegate void OnReposition();

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
    public bool hideInactive = true;
    public bool repositionNow;
    public OnReposition onReposition;

    public BetterList<Transform> GetChildList()
    {
        BetterList<Transform> list = new BetterList<Transform>();
        foreach (Transform t in transform)
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        return list;
    }

    public void AddChild(Transform trans)
    {
        if (trans == null) return;
        trans.SetParent(transform, false);
        Reposition();
    }

    void Start() { Reposition(); }
    void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

    public void Reposition()
    {
        BetterList<Transform> list = GetChildList();
        int x = 0, y = 0, maxX = 0, maxY = 0;
        Vector3[] positions = new Vector3[list.size];
        for (int i = 0; i < list.size; i++)
        {
            positions[i] = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, 0f) : new Vector3(cellWidth * y, -cellHeight * x, 0f);
            maxX = Mathf.Max(maxX, x); maxY = Mathf.Max(maxY, y);
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
        if (pivot != UIWidget.Pivot.TopLeft)
        {
            int p = (int)pivot;
            float px = (p % 3) * 0.5f, py = 1f - (p / 3) * 0.5f;
            int cols = arrangement == Arrangement.Horizontal ? maxX : maxY, rows = arrangement == Arrangement.Horizontal ? maxY : maxX;
            Vector3 shift = new Vector3(Mathf.Lerp(0f, cols * cellWidth, px), Mathf.Lerp(-rows * cellHeight, 0f, py), 0f);
            for (int i = 0; i < positions.Length; i++) positions[i] -= shift;
        }
        for (int i = 0; i < list.size; i++)
            list[i].localPosition = new Vector3(positions[i].x, positions[i].y, list[i].localPosition.z);
        onReposition?.Invoke();
    }
}

public class UITable : UIWidgetContainer
{
    public int columns;
    public Vector2 padding = Vector2.zero;
    public bool hideInactive = true;
    public bool repositionNow;

    void Start() { Reposition(); }
    void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

    /// <summary>Places the children in rows of `columns` (0 = one row), each cell as large as the widest/tallest widget bounds in its column/row.</summary>
    public void Reposition()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform t in transform) if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        int cols = columns > 0 ? columns : Mathf.Max(1, list.Count);
        Bounds[] bounds = new Bounds[list.Count];
        float[] colWidth = new float[cols];
        float[] rowHeight = new float[(list.Count + cols - 1) / cols];
        for (int i = 0; i < list.Count; i++)
        {
            bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i]);
            colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
            rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
        }
        float y = 0f;
        for (int r = 0; r < rowHeight.Length; r++)
        {
            float x = 0f;
            for (int c = 0; c < cols && r * cols + c < list.Count; c++)
            {
                int i = r * cols + c;
                Vector3 pos = list[i].localPosition;
                list[i].localPosition = new Vector3(x - bounds[i].min.x + padding.x, y - bounds[i].max.y - padding.y, pos.z);
                x += colWidth[c] + padding.x * 2f;
            }
            y -= rowHeight[r] + padding.y * 2f;
        }
    }
}

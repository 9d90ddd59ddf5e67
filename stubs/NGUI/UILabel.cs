// Stand-in for NGUI's UILabel, NGUIText (text measuring) and UIFont: text with font settings and a printed size.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    public enum Effect { None, Shadow, Outline, Outline8 }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    public Font trueTypeFont;
    public UIFont bitmapFont;
    public Effect effectStyle = Effect.None;
    public Color effectColor = Color.black;
    public int maxLineCount;
    public int spacingX;
    public int spacingY;

    public string text { get => mText; set { mText = value ?? ""; Resize(); } }
    public int fontSize { get => mFontSize; set { mFontSize = value; Resize(); } }
    public Overflow overflowMethod { get => mOverflow; set { mOverflow = value; Resize(); } }

    public Vector2 printedSize { get { UpdateNGUIText(); return NGUIText.CalculatePrintedSize(mText); } }

    /// <summary>Loads this label's settings into NGUIText for measuring.</summary>
    public void UpdateNGUIText()
    {
        NGUIText.fontSize = mFontSize;
        NGUIText.spacingX = spacingX;
        NGUIText.spacingY = spacingY;
        NGUIText.maxLines = maxLineCount;
    }

    void Resize()
    {
        if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
        Vector2 size = printedSize;
        if (mOverflow == Overflow.ResizeFreely) mWidth = Mathf.Max(2, Mathf.CeilToInt(size.x));
        mHeight = Mathf.Max(2, Mathf.CeilToInt(size.y));
    }

    public override string DescribeForDump() => "label \"" + mText.Replace("\n", "\\n") + "\"" + (mColor.a < 1f ? $" alpha {mColor.a:0.##}" : "");
}

public static class NGUIText
{
    public static int fontSize = 16;
    public static float spacingX;
    public static float spacingY;
    public static int maxLines;

    static readonly Regex Tags = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bius]|/?sub|/?sup|/?c|url=[^\]]*|/url)\]");

    /// <summary>Size of the text as printed with the current settings: a half-em per narrow glyph, an em per wide one; the fonts have no glyphs outside the basic plane (emoji), which print nothing.</summary>
    public static Vector2 CalculatePrintedSize(string text)
    {
        if (string.IsNullOrEmpty(text)) return Vector2.zero;
        string[] lines = Tags.Replace(text, "").Replace("\\n", "\n").Split('\n');
        int count = maxLines > 0 ? Mathf.Min(maxLines, lines.Length) : lines.Length;
        float width = 0f;
        for (int i = 0; i < count; i++)
        {
            float w = 0f;
            foreach (char c in lines[i]) if (!char.IsSurrogate(c)) w += (c >= 0x2E80 ? fontSize : fontSize * 0.5f) + spacingX;
            width = Mathf.Max(width, w);
        }
        return new Vector2(width, count * fontSize + (count - 1) * spacingY);
    }
}

public class UIFont : MonoBehaviour { }

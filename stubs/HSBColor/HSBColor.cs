// Stand-in for the community HSBColor script: a colour as hue, saturation, brightness and alpha (all 0..1), converted to and from Color.
using System;
using UnityEngine;

[Serializable]
public struct HSBColor
{
    public float h, s, b, a;

    /// <summary>
    /// Only this constructor exists here; the community script also has a three-value constructor,
    /// one taking a Color, a static ToColor, and Lerp.
    /// </summary>
    public HSBColor(float h, float s, float b, float a) { this.h = h; this.s = s; this.b = b; this.a = a; }

    public static HSBColor FromColor(Color color)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float delta = max - min;
        float hue = 0f;
        if (delta > 0f)
        {
            if (max == color.r) hue = (color.g - color.b) / delta;
            else if (max == color.g) hue = 2f + (color.b - color.r) / delta;
            else hue = 4f + (color.r - color.g) / delta;
            hue /= 6f;
            if (hue < 0f) hue += 1f;
        }
        return new HSBColor(hue, max > 0f ? delta / max : 0f, max, color.a);
    }

    public Color ToColor()
    {
        float hue = h - Mathf.Floor(h);
        float sat = Mathf.Clamp01(s), v = Mathf.Clamp01(b);
        if (sat <= 0f) return new Color(v, v, v, a);
        float sector = hue * 6f;
        int i = Mathf.FloorToInt(sector) % 6;
        float f = sector - Mathf.Floor(sector);
        float p = v * (1f - sat), q = v * (1f - sat * f), t = v * (1f - sat * (1f - f));
        switch (i)
        {
            case 0: return new Color(v, t, p, a);
            case 1: return new Color(q, v, p, a);
            case 2: return new Color(p, v, t, a);
            case 3: return new Color(p, q, v, a);
            case 4: return new Color(t, p, v, a);
            default: return new Color(v, p, q, a);
        }
    }
}

/*
 * Parses six hex digits into an opaque Color, scaling each pair to 0–1. For example, "FF8000"
 * gives (1, 0.502, 0). Characters after the sixth are ignored.
 */
using UnityEngine;
using System.Globalization;

public class ColorHelper : MonoBehaviour
{
    public static Color ParseRgbString(string rgbString)
    {
        byte red = byte.Parse(rgbString.Substring(0, 2), NumberStyles.HexNumber);
        byte green = byte.Parse(rgbString.Substring(2, 2), NumberStyles.HexNumber);
        byte blue = byte.Parse(rgbString.Substring(4, 2), NumberStyles.HexNumber);

        return new Color(red / 255f, green / 255f, blue / 255f);
    }
}

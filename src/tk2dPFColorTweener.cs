using System.Collections;
using UnityEngine;

/// <summary>
/// Tweens the colour of the tk2d sprite on this object, by default fading it out.
/// </summary>
public class tk2dPFColorTweener : MonoBehaviour
{
    public Color from = Color.white;
    public Color to = new Color(1f, 1f, 1f, 0f);
    public float duration = 0.5f;

    /// <summary>
    /// Forward goes from "from" to "to", backward the other way.
    /// </summary>
    public void Play(bool forward)
    {
        tk2dSprite sprite = GetComponent<tk2dSprite>();
        if (sprite != null)
        {
            StartCoroutine(Tween(sprite, forward ? from : to, forward ? to : from));
        }
    }

    IEnumerator Tween(tk2dSprite sprite, Color start, Color end)
    {
        float passed = 0f;
        while (passed < duration)
        {
            sprite.color = Color.Lerp(start, end, passed / duration);
            yield return null;
            passed += Time.deltaTime;
        }
        sprite.color = end;
    }
}

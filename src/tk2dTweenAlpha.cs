/*
 * Tweens the alpha of the first tk2dBaseSprite found on the object or its children and leaves its
 * RGB unchanged. Without a sprite, the alpha reads as 1 and writes do nothing.
 */
using UnityEngine;

public class tk2dTweenAlpha : UITweener
{
	public float from;
	public float to = 1f;

    private tk2dBaseSprite _sprite;
	
	private tk2dBaseSprite Sprite
    {
		get
        {
			// The lookup repeats on each access until a sprite is found, and the result is cached
			// after that.
			if (_sprite == null)
            {
				_sprite = GetComponentInChildren<tk2dBaseSprite>();
            }
			return _sprite;
		}
	}
	
	private float alpha
    {
		get
        {
			return Sprite != null ? Sprite.color.a : 1f;
        }

        set
        {
			if (Sprite != null)
            {
				Sprite.color = new Color(Sprite.color.r, Sprite.color.g, Sprite.color.b, value);
            }
        }
    }
	
	protected override void OnUpdate (float factor, bool isFinished)
    {
		alpha = Mathf.Lerp(from, to, factor);
	}
	
	public static tk2dTweenAlpha Begin(GameObject go, float duration, float alpha)
    {
		tk2dTweenAlpha comp = UITweener.Begin<tk2dTweenAlpha>(go, duration);
		// Starting from the sprite's current alpha means the tween begins without a visible jump.
		comp.from = comp.alpha;
		comp.to = alpha;
		return comp;
    }
}

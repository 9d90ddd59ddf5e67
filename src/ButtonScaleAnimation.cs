/*
 * Builds one press tween and one release tween once in Start, both on the first child rather than
 * on this object. Each press event then replays the matching tween from its beginning.
 */
using UnityEngine;

public class ButtonScaleAnimation : MonoBehaviour 
{
	TweenScale tweenPress;
	TweenScale tweenUnpress;

	void Start()
	{
		tweenPress = Create (new Vector3 (0.9f, 0.9f, 1f));
		tweenUnpress = Create (Vector3.one);

		tweenPress.enabled = false;
		tweenUnpress.enabled = false;
	}

	void OnPress(bool IsPressed)
	{
		if (IsPressed)
		{
			tweenPress.ResetToBeginning ();
			tweenPress.enabled = true;
		}
		else
		{
			tweenUnpress.ResetToBeginning ();
			tweenUnpress.enabled = true;
		}
	}

	TweenScale Create(Vector3 finalScale)
	{
		// Needs at least one child. The starting scale is read from this object's own transform,
		// not from the child's.
		var tweenScale = transform.GetChild (0).gameObject.AddComponent<TweenScale>();

		tweenScale.animationCurve.AddKey(new Keyframe(0f, 0f));
		tweenScale.animationCurve.AddKey(new Keyframe(0.333f, 1.2f));
		tweenScale.animationCurve.AddKey(new Keyframe(0.666f, 0.8f));
		tweenScale.animationCurve.AddKey(new Keyframe(1f, 1f));

		tweenScale.from = gameObject.transform.localScale;
		tweenScale.to = finalScale;
		tweenScale.duration = 0.15f;

		return tweenScale;
	}
}

/*
 * Gives a button a bouncy squeeze. Pressing shrinks it toward 0.9 on X and Y, and releasing
 * restores full scale, each over 0.15 seconds with a new TweenScale added for every press event.
 */
using UnityEngine;

public class ButtonAnimation : MonoBehaviour 
{
	void OnPress(bool pressed)
	{
		if (pressed)
		{
			var tweenScale = gameObject.AddComponent<TweenScale>();

			// The curve overshoots and then settles. Pressing from scale 1 gives about 0.88 at a
			// third of the time, 0.92 at two thirds and 0.9 at the end.
			tweenScale.animationCurve.AddKey(new Keyframe(0f, 0f));
			tweenScale.animationCurve.AddKey(new Keyframe(0.333f, 1.2f));
			tweenScale.animationCurve.AddKey(new Keyframe(0.666f, 0.8f));
			tweenScale.animationCurve.AddKey(new Keyframe(1f, 1f));

			tweenScale.from = gameObject.transform.localScale;
			tweenScale.to = new Vector3(0.9f, 0.9f, 1f);
			tweenScale.duration = 0.15f;
		}
		else
		{
			var tweenScale = gameObject.AddComponent<TweenScale>();

			tweenScale.animationCurve.AddKey(new Keyframe(0f, 0f));
			tweenScale.animationCurve.AddKey(new Keyframe(0.333f, 1.2f));
			tweenScale.animationCurve.AddKey(new Keyframe(0.666f, 0.8f));
			tweenScale.animationCurve.AddKey(new Keyframe(1f, 1f));

			tweenScale.from = gameObject.transform.localScale;
			tweenScale.to = Vector3.one;
			tweenScale.duration = 0.15f;
		}
	}
}

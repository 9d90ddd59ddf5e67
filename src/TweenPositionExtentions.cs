/*
 * Each setup method copies a base position into both tween endpoints and offsets one of them by
 * delta, so the tween either leaves that base or arrives at it. It then enables the tween and
 * restarts it from the beginning.
 */
using UnityEngine;

public static class TweenPositionExtentions
{
	public static void AnimateFromCurrentPosition(this TweenPosition animator,Vector2 delta)
	{
		// With position (0,0,z) and delta (5,2), this gives a tween from (0,0,z) to (5,2,z); z is
		// never offset.
		animator.to = animator.from = animator.gameObject.transform.localPosition;
		animator.to.x += delta.x;
		animator.to.y += delta.y;
		animator.enabled = true;
		
		animator.ResetToBeginning ();				
	}
	public static void AnimateToCurrentPosition(this TweenPosition animator, Vector2 delta, float delay, float duration)
	{
		animator.to = animator.from = animator.gameObject.transform.localPosition;
		animator.from.x += delta.x;
		animator.from.y +=  delta.y;
		animator.delay = delay;
		animator.duration = duration;
		animator.enabled = true;
		animator.ResetToBeginning ();
	}
	
	public static void AnimateToPosition(this TweenPosition animator, Vector3 finalPosition, Vector2 delta, float delay, float duration)
	{
		animator.to = animator.from = finalPosition;
		animator.from.x += delta.x;
		animator.from.y +=  delta.y;
		animator.delay = delay;
		animator.duration = duration;
		animator.enabled = true;
		animator.ResetToBeginning ();
	}	
	
	public static void AnimateToStartPosition(this TweenPosition animator, Vector2 delta, float delay, float duration)
	{
		// The existing end point is the base, so to must already be set before this call.
		animator.from = animator.to;
		animator.from.x += delta.x;
		animator.from.y += delta.y;
		animator.delay = delay;
		animator.duration = duration;
		animator.enabled = true;
		animator.ResetToBeginning ();
	}
	
	public static void RewindToEnd(this TweenPosition animator)
	{
		animator.PlayReverse();
		animator.ResetToBeginning();
		animator.PlayForward();
		animator.enabled = false;
	}
	
	public static void Restart(this TweenPosition animator)
	{
		animator.ResetToBeginning();
		animator.enabled = true;
	}
	
	public static TweenPosition SetupForLevelAnimation(this TweenPosition animator) {
    	// Leaves the tween disabled and on scaled time, and returns it for chaining.
    	animator.ignoreTimeScale = false;
		animator.enabled = false;
		return animator;
   	}	
}

/*
 * Holds inspector-assigned tween references for ivy mechanics and has no behavior of its own.
 */
using Newtonsoft.Json;

public class IvyView : UnityEngine.MonoBehaviour
{
	public TweenPosition[] ivyMechanicsPositionAnimators;

	public TweenScale ivyMechanicsRopeScaleAnimator;
}

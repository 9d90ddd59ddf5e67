/*
 * Serialized references into the snitch prefab: born and main child objects, position, rotation
 * and scale tweens, wing sprite animators and the ball sprite. SnitchViewState drives all of them.
 */
using UnityEngine;

public class SnitchView : MonoBehaviour {


	[SerializeField]
	public GameObject snitchGameObject;
	[SerializeField]
	public GameObject bornGameObject;
	[SerializeField]
	public GameObject mainGameObject;

	[SerializeField]
	public TweenPosition idleAnimator;
	[SerializeField]
	public TweenRotation leftWingAnimator;
	[SerializeField]
	public TweenRotation rightWingAnimator;

	[SerializeField]
	public tk2dSpriteAnimator leftWingSpriteAnimator;
	[SerializeField]
	public tk2dSpriteAnimator rightWingSpriteAnimator;

	[SerializeField]
	public TweenScale scaleAnimator;

	[SerializeField]
	public tk2dSpriteAnimator bornAnimator;

	[SerializeField]
	public tk2dSprite ballSprite;

	[SerializeField]
	public TweenPosition moveOutAnimator;

	[SerializeField]
	public TweenPosition moveInAnimator;

	[SerializeField]
	public TweenPosition restoreAnimator;

}

/*
 * Creates a disabled sprite at start and, on request, adds an enabled sprite over it that tweens
 * from its original to its final position and scale. Start instantiates the disabled prefab.
 * Activate waits activateTimeoutDuration seconds, then ActivateDelayed instantiates the enabled
 * prefab at its original position and scale and attaches position and scale tweens toward the
 * final values. Both instances are children of this object and use their own widget depths.
 */
using UnityEngine;

public class ActivatableSprite : MonoBehaviour
{
	#region Inspector Settings

	private GameObject spriteDisabledInstance;

	[SerializeField]
	public GameObject spriteDisabled;
	[SerializeField]
	public Vector3 spriteDisabledScale;
	[SerializeField]
	public Vector3 spriteDisabledPosition;
	[SerializeField]
	public int spriteDisabledDepth;

	private GameObject spriteEnabledInstance;

	[SerializeField]
	public GameObject spriteEnabled;
	[SerializeField]
	public Vector3 spriteEnabledScaleOriginal;
	[SerializeField]
	public Vector3 spriteEnabledScaleFinal;
	[SerializeField]
	public Vector3 spriteEnabledPositionOriginal;
	[SerializeField]
	public Vector3 spriteEnabledPositionFinal;
	[SerializeField]
	public int spriteEnabledDepth;

	[SerializeField]
	public float activateTimeoutDuration;

	[SerializeField]
	private float animationDuration;

	#endregion



	public void Activate ()
	{
		// Invoke finds the method by its name string, so renaming ActivateDelayed silently stops
		// activation. Each call creates another enabled instance, and spriteEnabledInstance then
		// refers to the newest one.
		Invoke ("ActivateDelayed", activateTimeoutDuration);
	}

	protected void ActivateDelayed ()
	{
		CreateSpriteEnabled ();
		// Must run after creation, because the tweens read their starting values from the
		// transform that CreateSpriteEnabled just set.
		AnimateSpriteEnabled ();
	}

	protected void CreateSpriteDisabled()
	{
		spriteDisabledInstance = PrefabHelper.InstantiatePrefab (spriteDisabled, gameObject);
		spriteDisabledInstance.transform.localPosition = spriteDisabledPosition;
		spriteDisabledInstance.transform.localScale = spriteDisabledScale;
		// The prefab must carry a UIWidget; otherwise GetComponent yields null and setting depth
		// throws.
		spriteDisabledInstance.GetComponent <UIWidget> ().depth = spriteDisabledDepth;
	}

	protected void CreateSpriteEnabled()
	{
		spriteEnabledInstance = PrefabHelper.InstantiatePrefab (spriteEnabled, gameObject);
		spriteEnabledInstance.transform.localPosition = spriteEnabledPositionOriginal;
		spriteEnabledInstance.transform.localScale = spriteEnabledScaleOriginal;
		// Same requirement as the disabled sprite: the prefab needs a UIWidget.
		spriteEnabledInstance.GetComponent <UIWidget> ().depth = spriteEnabledDepth;
	}

	protected void AnimateSpriteEnabled ()
	{
		AnimateSpriteEnabledPosition ();
		AnimateSpriteEnabledScale ();
	}

	protected void AnimateSpriteEnabledPosition ()
	{
		TweenPosition tweenPosition = spriteEnabledInstance.AddComponent <TweenPosition> ();
		tweenPosition.duration = animationDuration;
		tweenPosition.from = spriteEnabledInstance.transform.localPosition;
		tweenPosition.to = spriteEnabledPositionFinal;
	}

	protected void AnimateSpriteEnabledScale()
	{
		TweenScale tweenScale = spriteEnabledInstance.AddComponent <TweenScale> ();
		tweenScale.duration = animationDuration;
		tweenScale.from = spriteEnabledInstance.transform.localScale;
		tweenScale.to = spriteEnabledScaleFinal;
	}

    protected void Start()
    {
        CreateSpriteDisabled();
    }
}

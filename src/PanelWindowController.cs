/*
 * Base for panel windows that animate their contents with position tweens. On an orientation
 * change it hides the panel, waits for the splash duration and replays the tweens. On exit it
 * plays the tweens backwards and closes after a quarter second.
 */
using UnityEngine;
using System.Collections;

public class PanelWindowController : OrientableWindowController {

	private const float ANIMATION_DURATION = 0.25f;

	[SerializeField]
	protected TweenPosition[] animatorsList;

	[SerializeField]
	protected UIPanel changebaleObjectsPanel;

	protected override void OnOrientationChanged()
	{
		base.OnOrientationChanged ();
		StartCoroutine(AnimateForChangeOrientationCoroutine ());
	}

	/// <summary>
	/// The arguments are ignored: the base always receives forced false and needHide true.
	/// </summary>
	public override void Close(bool forced = false, bool needHide = true)
	{
		base.Close(false, true);
	}

	protected IEnumerator AnimateForChangeOrientationCoroutine()
	{
		changebaleObjectsPanel.alpha = 0f;
		yield return new WaitForSeconds (GlobalSceneManager.splashDuration);

		System.Array.ForEach(animatorsList, f => f.Restart() );
		changebaleObjectsPanel.alpha = 1f;
	}

	/// <summary>
	/// The reversed tweens start at once, and a coroutine calls Close ANIMATION_DURATION (0.25 s)
	/// later.
	/// </summary>
	public void AnimateForExit()
	{
		System.Array.ForEach(animatorsList, f => f.PlayReverse() );
		StartCoroutine(ExitCoroutine ());
	}

	private IEnumerator ExitCoroutine()
	{
		yield return new WaitForSeconds (ANIMATION_DURATION);
		Close(false, true);
	}

	protected override void OnDestroy()
	{
		// Hides the loading indicator when the window is destroyed.
		WindowsManager.instance.HideLoading ();
	}
}

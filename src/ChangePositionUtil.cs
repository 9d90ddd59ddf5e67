/*
 * Offsets an object's position, or the destination of its TweenPosition, by a fixed amount when
 * the screen enters an orientation enabled in the inspector. It also holds the shared offsets and
 * play-panel scale that the other orientation utilities read. Awake stores the baseline: the
 * tween's to value when a tween exists and is not ignored, otherwise the local position. An
 * orientation change queues a restore when the object is shifted, then a shift. All coroutines
 * wait two end-of-frame points before writing, and the check flag only adds log lines.
 */
using UnityEngine;
using System.Collections;

public class ChangePositionUtil : MonoBehaviour
{
	[SerializeField]
	private bool portrait;
	
	[SerializeField]
	private bool portraitUpsideDown;
	
	[SerializeField]
	private bool landscapeRight;

	[SerializeField]
	private bool landscapeLeft;

	[SerializeField]
	private bool ignoreTween;

	[SerializeField]
	private bool playTweenOnChangePosition;

	[SerializeField]
	private bool check;

	[SerializeField]
	private bool portraitUp;

	/// <summary>
	/// These offsets are read by the other orientation utilities, and several convert them to int
	/// for anchors and sprite sizes.
	/// </summary>
	public static float YAxisOffset = 80f;

	public static float XAxisOffset = 80f;

	public static Vector3 PlayPanelScale = new Vector3(0.9f,0.9f,0.9f);

	private Vector3 startPosition;

	private TweenPosition bornTween;

	private Vector3 normalTweenTo;

	private bool currentNormalPosition = true;

	void Awake()
	{          
		currentNormalPosition = true;
		bornTween = gameObject.GetComponent<TweenPosition>();
		SetStartPosition();
	}

	private void SetStartPosition()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		if (bornTween != null && !ignoreTween)
		{
			normalTweenTo = bornTween.to;
			// The tween's destination is used, so position offsets are measured from where the
			// tween ends, not from where the object sits at Awake.
			startPosition = new Vector3(bornTween.to.x, bornTween.to.y, bornTween.to.z);
		}
		else
		{
			startPosition = gameObject.transform.localPosition;
		}
	}

	private void TryChangeOnStartPosition()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		
		ScreenOrientation currentOrientation = Screen.orientation;
		if (bornTween != null && !ignoreTween)
		{
			StartCoroutine(TryChangeTweenPosition(currentOrientation));
		}
		else
		{
			StartCoroutine(TryChangePosition(currentOrientation));
		}
	}

	private void UpdateOrientation(ScreenOrientation newOrientation)
	{
		if (check)
		{
			Debug.Log("dw");
		}
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		if(!currentNormalPosition)
		{
			StartCoroutine(SetNormalPosition());
		}
		// On a change, the tween path also needs playTweenOnChangePosition. Without it, the
		// localPosition path runs even when a tween exists, unlike at start.
		if (bornTween != null && !ignoreTween && playTweenOnChangePosition)
		{
			StartCoroutine(TryChangeTweenPosition(newOrientation));
		}
		else
		{
			StartCoroutine(TryChangePosition(newOrientation));
		}
	}

	private IEnumerator TryChangeTweenPosition(ScreenOrientation orientation)
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if (check)
		{
			Debug.Log("dw");
		}
		// The object is marked shifted up front, and the final else clears the mark when no
		// enabled orientation matched. The portrait flags take the Portrait case and stop;
		// otherwise the remaining flags are checked in order.
		currentNormalPosition = false;
		if (portrait || portraitUp)
		{
			if (orientation == ScreenOrientation.Portrait)
			{
				if(portrait)
				{
					// The tween destination is changed in place, so the change builds up: a to.y
					// of 100 becomes 20, and then -60 if no restore to normalTweenTo runs in
					// between.
					bornTween.to.y -= YAxisOffset ;
				}
				else if (portraitUp)
				{
					bornTween.to.y += YAxisOffset ;
				}
				yield break;
			}
		}
		if (portraitUpsideDown && orientation == ScreenOrientation.PortraitUpsideDown)
		{
			bornTween.to.y += YAxisOffset;
		}
		else if (landscapeRight && orientation == ScreenOrientation.LandscapeRight)
		{
			bornTween.to.x -= XAxisOffset;
		}
		else if (landscapeLeft && orientation == ScreenOrientation.LandscapeLeft)
		{
			bornTween.to.x += XAxisOffset;
		}
		else
		{
			currentNormalPosition = true;
		}

	}

	private IEnumerator TryChangePosition(ScreenOrientation orientation)
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if (check)
		{
			Debug.Log("dw");
		}
		currentNormalPosition = false;
		if (portrait || portraitUp)
		{
			if (orientation == ScreenOrientation.Portrait)
			{
				if(portrait)
				{
					// The result is built from startPosition, so it never drifts: a start of (0,
					// 100, 0) becomes (0, 20, 0).
					gameObject.transform.localPosition = new Vector3(startPosition.x, startPosition.y - YAxisOffset, startPosition.z);
				}
				else if(portraitUp)
				{
					gameObject.transform.localPosition = new Vector3(startPosition.x, startPosition.y + YAxisOffset, startPosition.z);
				}
				yield break;
			}
		}
		if (portraitUpsideDown && orientation == ScreenOrientation.PortraitUpsideDown)
		{
			gameObject.transform.localPosition = new Vector3(startPosition.x, startPosition.y + YAxisOffset, startPosition.z);
		}
		else if (landscapeRight && orientation == ScreenOrientation.LandscapeRight)
		{
			gameObject.transform.localPosition = new Vector3(startPosition.x - XAxisOffset, startPosition.y, startPosition.z);
		}
		else if (landscapeLeft && orientation == ScreenOrientation.LandscapeLeft)
		{
			gameObject.transform.localPosition = new Vector3(startPosition.x + XAxisOffset, startPosition.y, startPosition.z);
		}
		else
		{
			currentNormalPosition = true;
		}
	}

	private IEnumerator SetNormalPosition()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if (check)
		{
			Debug.Log("dw");
		}
		gameObject.transform.localPosition = startPosition;

		if (bornTween != null && !ignoreTween)
		{
			bornTween.to = normalTweenTo;
		}
	}

	void OnDestroy()
	{
		GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
	}
}

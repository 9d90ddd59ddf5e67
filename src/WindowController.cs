/*
 * Base behaviour for NGUI windows. Open registers the window with WindowsManager, waits a few
 * frames, then starts the open animation and sound and makes the panel visible. Close releases the
 * list entry and the curtain count, then destroys the object at once when forced or when there is
 * no close callback; otherwise the close animation's callback does it. Start builds both callbacks
 * and, when showHider is set, asks the manager for a curtain under the parent. Hide and Show only
 * change panel alpha, which the manager uses to stack windows.
 */
using System.Collections;
using UnityEngine;

public class WindowController : MonoBehaviour
{
	[SerializeField]
	protected UISprite background;

	[SerializeField]
	protected GameObject header;

	[SerializeField]
	protected GameObject body;

	protected global::EventDelegate openDelegate;

	protected global::EventDelegate closeDelegate;

	protected bool isOpened;

	protected bool isHideByAnotherWindow;

	protected bool showHider = true;

	/// <summary>
	/// With needHide false the window is kept out of the manager's list, so it neither hides the
	/// windows below nor is closed by Escape.
	/// </summary>
	public void Open(bool needHide = true)
	{
		Debug.Log("Hider: window Open: " + base.gameObject.name);
		if (needHide)
		{
			WindowsManager.instance.AddOpenedWindow(this);
		}
		isOpened = true;
		StartCoroutine(OpenCoroutine());
	}

	public bool HideByAnotherWindow
	{
		get
		{
			return isHideByAnotherWindow;
		}
		set
		{
			isHideByAnotherWindow = value;
		}
	}

	/// <summary>
	/// The five end-of-frame waits push the animation, sound and Show to a later frame;
	/// openDelegate, passed to the animation, is assigned only in Start.
	/// </summary>
	protected IEnumerator OpenCoroutine()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		WindowAnimation anim = GetComponent<WindowAnimation>();
		if (anim != null)
		{
			anim.Open(openDelegate);
		}
		AudioManager.instance.Play("window_open", false, null);
		Show();
	}

	public virtual void Close(bool forced = false, bool needHide = true)
	{
		SettingsManager.UnlockOrientation();
		// Pan and zoom return only on the map scene with at most one curtain request left, which
		// here is still this window's own, since RemoveHider runs further down.
		if ((bool)GameObject.Find("MapScene(Clone)") && WindowsManager.instance.hiderCounter <= 1)
		{
			TouchMove.touchAvailable = true;
			TouchZoom.touchAvailable = true;
		}
		// Unity's overloaded equality makes a destroyed window compare equal to null; then only
		// the curtain count is released.
		if (this == null || ((this == null) ? null : base.gameObject) == null)
		{
			Debug.LogWarning("Hider: Trying to close destroyed window!!");
			WindowsManager.instance.RemoveHider();
			return;
		}
		Debug.Log("Hider: Closing window with name: " + base.gameObject.name);
		if (needHide)
		{
			WindowsManager.instance.RemoveOpenedWindow(this);
		}
		if (showHider)
		{
			WindowsManager.instance.RemoveHider();
		}
		// Object.Destroy takes effect at the end of the frame, so the animation, sound and flag
		// below still run after an immediate close.
		if (closeDelegate == null || forced)
		{
			OnFadeOutComplete();
		}
		WindowAnimation anim = GetComponent<WindowAnimation>();
		if (anim != null)
		{
			anim.Close(closeDelegate);
		}
		AudioManager.instance.Play("window_close", false, null);
		isOpened = false;
	}

	protected virtual void OnClosed()
	{
	}

	public void DisableHider()
	{
		WindowsManager.instance.RemoveHider();
	}

	public GameObject GetBody()
	{
		GameObject child = base.transform.Find("Body").gameObject;
		if (child == null)
		{
			throw new global::System.NullReferenceException();
		}
		return child;
	}

	public GameObject GetHeader()
	{
		GameObject child = base.transform.Find("Header").gameObject;
		if (child == null)
		{
			throw new global::System.NullReferenceException();
		}
		return child;
	}

	protected virtual void Start()
	{
		InstantiateOpenDelegate();
		InstantiateCloseDelegate();
		if (showHider)
		{
			WindowsManager.instance.ShowHider(base.transform.parent.gameObject);
		}
	}

	protected virtual void OnOpened()
	{
	}

	protected virtual void OnDestroy()
	{
		Debug.Log("Hider: window OnDestroy, name is " + base.gameObject.name);
	}

	protected void OnFadeOutComplete()
	{
		Object.Destroy(base.gameObject);
		OnClosed();
	}

	/// <summary>
	/// Both callbacks bind methods by name, so renaming OnOpened or OnFadeOutComplete would stop
	/// them being found.
	/// </summary>
	protected void InstantiateOpenDelegate()
	{
		openDelegate = new global::EventDelegate(this, "OnOpened");
		openDelegate.oneShot = true;
	}

	protected void InstantiateCloseDelegate()
	{
		closeDelegate = new global::EventDelegate(this, "OnFadeOutComplete");
		closeDelegate.oneShot = true;
	}

	protected virtual void Reposition()
	{
		StartCoroutine(RepositionCoroutine());
	}

	/// <summary>
	/// Offsets the window by half its measured size: bounds of 400 by 300 give localPosition (-200,
	/// 150, 0); the three listed controllers go to the origin instead.
	/// </summary>
	protected IEnumerator RepositionCoroutine()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		Vector3 windowDimensions = NGUIMath.CalculateRelativeWidgetBounds(base.transform).size;
		Vector3 windowPosition = default(Vector3);
		windowPosition.x = (GetComponent<IntegrationNewsViewController>() || GetComponent<BookViewController>() || GetComponent<NoLivesWindowController>()) ? 0f : (-1f * windowDimensions.x) / 2f;
		windowPosition.y = ((GetComponent<IntegrationNewsViewController>() || GetComponent<BookViewController>() || GetComponent<NoLivesWindowController>()) ? 0f : (windowDimensions.y / 2f));
		base.transform.localPosition = windowPosition;
	}

	public virtual void Hide()
	{
		UIPanel component = GetComponent<UIPanel>();
		if (component != null)
		{
			component.alpha = 0f;
		}
	}

	public virtual void Show()
	{
		UIPanel component = GetComponent<UIPanel>();
		if (component != null)
		{
			component.alpha = 1f;
		}
	}
}

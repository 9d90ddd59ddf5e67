/*
 * Sign-in choice window: the VK and Facebook buttons end the current platform session, start
 * sign-in on the chosen platform and close the window, while the other three buttons only close
 * it. Start attaches every handler and then opens the window.
 */
using UnityEngine;

public class AuthorizeWindowController : WindowController {

	[SerializeField]
	private GameObject VKBtn;
	[SerializeField]
	private GameObject FBBtn;
	[SerializeField]
	private GameObject OKBtn;
	[SerializeField]
	private GameObject MMBtn;
	[SerializeField]
	private GameObject closeBtn;

	protected override void Start()
	{
		base.Start ();
		
		UIEventListener.Get(VKBtn).onPress += OnVKClick;
		UIEventListener.Get(FBBtn).onPress += OnFBClick;
		UIEventListener.Get(OKBtn).onPress += OnOKClick;
		UIEventListener.Get(MMBtn).onPress += OnMMClick;
		UIEventListener.Get(closeBtn).onPress += OnCloseClick;
		
		Open(true);
	}
	
	private void OnVKClick(GameObject btn, bool isPressed)
	{
		// onPress fires on both press and release, so checking isPressed makes the handler act
		// once per tap, on the way down.
		if(isPressed)
		{
			// The current session is ended before sign-in on the new platform starts.
			PlatformCurrent.LogOut();
			PlatformVK.instance.SignIn(null, null);
			Close(false);
		}
	}
	
	private void OnFBClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			PlatformCurrent.LogOut();
			PlatformFB.Instance.SignIn(null, null);
			Close(false);
		}
	}
	
	private void OnOKClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			Close (false);
		}
	}
	
	private void OnMMClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			Close (false);
		}
	}
	
	private void OnCloseClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			Close (false);
		}
	}
}

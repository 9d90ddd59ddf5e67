/*
 * Puts the Android activity's decor view into sticky immersive full-screen mode through JNI calls.
 * EnableFullScreen fetches the current activity's decor view, caches it in viewInstance and posts
 * Process to the Android UI thread, where the visibility flags are applied. HideNavigationBar
 * calls EnableFullScreen again when exactly one touch ends or is cancelled.
 */
using UnityEngine;
using Garmerel.Native.Crossplatform;

/// <summary>
/// Implements Android SystemUiVisibility method.
/// </summary>
public class AndroidUI : MonoBehaviour
{
	private delegate
    void ProcessPtr();
	
	/// <summary>
	/// Each value is a distinct bit, so the sum in Process equals OR-ing them:
	/// 256+2+512+1024+4096+4 = 5894.
	/// </summary>
	private const int SYSTEM_UI_FLAG_HIDE_NAVIGATION		 = 2;
	private const int SYSTEM_UI_FLAG_LAYOUT_STABLE			 = 256;
	private const int SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION  = 512;
	private const int SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN		 = 1024;
	private const int SYSTEM_UI_FLAG_IMMERSIVE				 = 2048;
	private const int SYSTEM_UI_FLAG_IMMERSIVE_STICKY		 = 4096;
	private const int SYSTEM_UI_FLAG_FULLSCREEN				 = 4;
	private const int SYSTEM_UI_FLAG_LOW_PROFILE			 = 1;
	
	private static AndroidJavaObject viewInstance;
	
	private static
    void Process()
	{
		if(viewInstance != null)
			viewInstance.Call("setSystemUiVisibility", SYSTEM_UI_FLAG_LAYOUT_STABLE +
			                                           SYSTEM_UI_FLAG_HIDE_NAVIGATION +
			                                           SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION +
			                                           SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN +
			                                           SYSTEM_UI_FLAG_IMMERSIVE_STICKY +
			                                           SYSTEM_UI_FLAG_FULLSCREEN);
		else
			Debug.Log("Android view instance is null");
	}
	
	public static
	void EnableFullScreen()
	{
		// Below SDK level 19 nothing happens and viewInstance keeps its previous value.
		if(DeviceInfo.SDKVersion >= 19)
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject view = activity.Call<AndroidJavaObject>("getWindow").Call<AndroidJavaObject>("getDecorView");
			viewInstance = view;
			// setSystemUiVisibility is a View call, so it is posted to the Android UI thread
			// instead of running on Unity's thread.
			AndroidJavaRunnable r = new AndroidJavaRunnable(Process);
			activity.Call("runOnUiThread", r);
		}
	}
	
	public static 
	void HideNavigationBar()
	{
		if(Input.touchCount == 1)
		{
			if(Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
				EnableFullScreen();
		}
	}
}

/*
 * Copies a string to the Android clipboard as plain text labelled "text". The work is posted to
 * the activity's UI thread, which gets the clipboard service, builds the clip with
 * ClipData.newPlainText and sets it as the primary clip.
 */
using UnityEngine;
using Garmerel.Native.Crossplatform;

public class Clipboard : MonoBehaviour {

	public static void Push(string message)
    {
          
        var unityActivity = DeviceInfo.Android.GetUnityActivity();
        unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            var clipboardManager = unityActivity.Call<AndroidJavaObject>("getSystemService", "clipboard");
            var clipData = new AndroidJavaClass("android.content.ClipData");
            var clip = clipData.CallStatic<AndroidJavaObject>("newPlainText", "text", message);
            clipboardManager.Call("setPrimaryClip", clip);
        }));
        
    }
}

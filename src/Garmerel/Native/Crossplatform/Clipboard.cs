#if UNITY_ANDROID && !AMAZON && !UNITY_EDITOR
#define GOOGLE_NATIVE
using UnityEngine;
#else
using UnityEngine;
#endif

namespace Garmerel.Native.Crossplatform
{
    public class Clipboard : MonoBehaviour {
#if !UNITY_EDITOR && (UNITY_ANDROID && !AMAZON)
        public static void Push(string message)
        {
            AndroidJavaObject androidActivity = DeviceInfo.Android.GetUnityActivity();
            androidActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                AndroidJavaObject clipboard = androidActivity.Call<AndroidJavaObject>("getSystemService", "clipboard");

                AndroidJavaClass ClipData = new AndroidJavaClass("android.content.ClipData");
                AndroidJavaObject text = ClipData.CallStatic<AndroidJavaObject>("newPlainText", "text", message);

                clipboard.Call("setPrimaryClip", text);
            }));
        }
#else
        public static void Push(string message)
        {
        }
#endif
    }
}

// Stand-in for the Android side of the Unity player (com.unity3d.player.UnityPlayer, its activity, and the system services the game reaches through it).
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AndroidNative
{
    [JavaClass("com.unity3d.player.UnityPlayer")]
    public class UnityPlayer
    {
        public static Activity currentActivity = new Activity();

        // Delivers a message from the Java side: on the next frame, to the active object of that name (a null message calls a method without arguments).
        public static void UnitySendMessage(string gameObject, string methodName, string message)
        {
            StandInTimer.After(0f, () =>
            {
                GameObject target = GameObject.Find(gameObject);
                if (target == null)
                    Debug.LogWarning("UnitySendMessage: object " + gameObject + " not found");
                else
                    target.SendMessage(methodName, message);
            });
        }
    }

    [JavaClass("com.unity3d.player.UnityPlayerActivity")]
    public class Activity
    {
        readonly Window window = new Window();
        readonly PackageManager packageManager = new PackageManager();
        readonly ClipboardManager clipboard = new ClipboardManager();

        public void runOnUiThread(AndroidJavaRunnable runnable) => runnable();
        public Window getWindow() => window;
        public PackageManager getPackageManager() => packageManager;
        public object getSystemService(string name) => name == "clipboard" ? clipboard : null;
    }

    [JavaClass("android.view.Window")]
    public class Window
    {
        readonly View decorView = new View();
        public View getDecorView() => decorView;
    }

    [JavaClass("android.view.View")]
    public class View
    {
        public int systemUiVisibility;
        public void setSystemUiVisibility(int visibility) => systemUiVisibility = visibility;
    }

    // Installed apps: this game, plus the package names listed one a line in <data>/native/installed_packages.txt.
    [JavaClass("android.content.pm.PackageManager")]
    public class PackageManager
    {
        public object getLaunchIntentForPackage(string packageName)
        {
            string list = Path.Combine(Application.persistentDataPath, "native", "installed_packages.txt");
            HashSet<string> installed = new HashSet<string> { Application.identifier };
            if (File.Exists(list)) installed.UnionWith(File.ReadAllLines(list));
            return installed.Contains(packageName) ? new Intent(packageName) : null;
        }
    }

    [JavaClass("android.content.Intent")]
    public class Intent
    {
        public readonly string package;
        public Intent(string package) { this.package = package; }
    }

    [JavaClass("android.content.ClipboardManager")]
    public class ClipboardManager
    {
        public static ClipData primaryClip;
        public void setPrimaryClip(ClipData clip) => primaryClip = clip;
    }

    [JavaClass("android.content.ClipData")]
    public class ClipData
    {
        public readonly string label, text;
        ClipData(string label, string text) { this.label = label; this.text = text; }
        public static ClipData newPlainText(string label, string text) => new ClipData(label, text);
    }
}

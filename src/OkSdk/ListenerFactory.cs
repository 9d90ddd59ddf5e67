/*
 * Builds a GameObject with an AndroidListener attached, marks it to survive scene loads, and
 * returns it.
 */
using OkSdk.Listeners;
using UnityEngine;

namespace OkSdk {
public static class ListenerFactory {
    public static GameObject Create() {
        var go = new GameObject("OkSdkListiner");
        go.AddComponent<AndroidListener>();
        Object.DontDestroyOnLoad(go);
        return go;
    }
}
}

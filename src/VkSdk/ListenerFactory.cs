/*
 * Creates a GameObject that carries AndroidListener and is kept across scene changes, so callbacks
 * always have a target.
 */
using UnityEngine;
using VkSdk.Listeners;

namespace VkSdk
{
    public static class ListenerFactory
    {
        public static GameObject Create()
        {
            var obj = new GameObject("VkSdkListiner");
            obj.AddComponent<AndroidListener>();
            
            Object.DontDestroyOnLoad(obj);
            
            return obj;
        }
    }
}

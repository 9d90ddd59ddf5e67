// Stand-in for UnityEngine.SceneManagement: scenes are builders registered by the start; a load runs at the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        /// <summary>Registers the code that builds a scene's objects.</summary>
        public static void Register(string sceneName, Action build) => scenes[sceneName] = build;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!scenes.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, op));
            return op;
        }

        internal static void RunPending()
        {
            foreach (var (name, mode, op) in pending.ToList())
            {
                pending.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                    foreach (GameObject g in FrameLoop.SceneObjects().Where(g => g.transform.parent == null && !g.dontDestroy))
                        FrameLoop.DestroyNow(g);
                scenes[name]();
                op.Finish();
            }
        }

        internal static void Reset() { scenes.Clear(); pending.Clear(); }
    }
}

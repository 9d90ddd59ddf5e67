// Stands in for Unity Ads (UnityEngine.Advertisements): every placement has a blank ad ready, which plays over game time and reports Finished.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        internal const float AdSeconds = 2f;

        static bool showing;

        static Advertisement()
        {
            FrameLoop.Resetting += () => showing = false;
        }

        public static bool isSupported
        {
            get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        // The engine starts the ads service with the player (services setting), so it is initialised wherever it is supported.
        public static bool isInitialized { get { return isSupported; } }

        public static bool IsReady(string placementId)
        {
            return isInitialized && !showing;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            Action<ShowResult> callback = options != null ? options.resultCallback : null;
            if (!IsReady(placementId))
            {
                if (callback != null)
                    StandInTimer.After(0f, () => callback(ShowResult.Failed));
                return;
            }
            showing = true;
            StandInTimer.After(AdSeconds, () =>
            {
                showing = false;
                if (callback != null)
                    callback(ShowResult.Finished);
            });
        }
    }
}

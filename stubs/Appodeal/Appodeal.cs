// Stands in for the Appodeal ads plugin (AppodealAds.Unity): each initialised ad type has a blank ad loaded, which plays over game time and reports through the registered listeners.
using System;
using System.Collections.Generic;
using AppodealAds.Unity.Common;

namespace AppodealAds.Unity.Common
{
    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool isPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClosed();
        void onInterstitialClicked();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded(bool precache);
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoClosed(bool finished);
    }

    public interface INonSkippableVideoAdListener
    {
        void onNonSkippableVideoLoaded(bool isPrecache);
        void onNonSkippableVideoFailedToLoad();
        void onNonSkippableVideoShown();
        void onNonSkippableVideoFinished();
        void onNonSkippableVideoClosed(bool finished);
    }

    public interface IAppodealAdsClient
    {
        void initialize(string appKey, int adTypes);
        bool show(int adTypes);
        bool isLoaded(int adTypes);
        bool isPrecache(int adTypes);
        void setInterstitialCallbacks(IInterstitialAdListener listener);
        void setRewardedVideoCallbacks(IRewardedVideoAdListener listener);
        void disableNetwork(string network);
        void disableLocationPermissionCheck();
    }
}

namespace AppodealAds.Unity.Android
{
    public class AndroidAppodealClient : IAppodealAdsClient
    {
        const float AdSeconds = 2f;

        IInterstitialAdListener interstitialListener;
        IRewardedVideoAdListener rewardedListener;
        readonly HashSet<string> disabledNetworks = new HashSet<string>();
        bool locationPermissionCheck = true;
        int initialized;
        int loaded;
        int precache; // the blank ads here are never low-price precache ads

        public void initialize(string appKey, int adTypes)
        {
            // The app key is ignored here; the real SDK uses it to identify the app.
            initialized |= adTypes;
            Load(adTypes);
        }

        // The ad arrives on the next frame and the listener of its type hears of it.
        void Load(int adTypes)
        {
            // Loading never fails here, so no FailedToLoad callback ever comes, unlike the real
            // SDK.
            StandInTimer.After(0f, () =>
            {
                loaded |= adTypes & initialized;
                if ((adTypes & Api.Appodeal.INTERSTITIAL) != 0 && interstitialListener != null)
                    interstitialListener.onInterstitialLoaded(false);
                if ((adTypes & Api.Appodeal.REWARDED_VIDEO) != 0 && rewardedListener != null)
                    rewardedListener.onRewardedVideoLoaded(false);
            });
        }

        // Interstitial first when both are asked for; the shown ad is used up, played, then the next one loads.
        public bool show(int adTypes)
        {
            int type = (adTypes & loaded & Api.Appodeal.INTERSTITIAL) != 0 ? Api.Appodeal.INTERSTITIAL
                : (adTypes & loaded & Api.Appodeal.REWARDED_VIDEO) != 0 ? Api.Appodeal.REWARDED_VIDEO : 0;
            if (type == 0)
                return false;
            loaded &= ~type;
            IInterstitialAdListener interstitial = interstitialListener;
            IRewardedVideoAdListener rewarded = rewardedListener;
            bool skipped = type == Api.Appodeal.REWARDED_VIDEO && Api.Appodeal.skipNextVideo;
            Api.Appodeal.skipNextVideo = false;
            StandInTimer.After(0f, () =>
            {
                if (type == Api.Appodeal.INTERSTITIAL)
                    interstitial?.onInterstitialShown();
                else
                    rewarded?.onRewardedVideoShown();
            });
            StandInTimer.After(AdSeconds, () =>
            {
                if (type == Api.Appodeal.INTERSTITIAL)
                    interstitial?.onInterstitialClosed();
                else if (rewarded != null)
                {
                    if (!skipped)
                        rewarded.onRewardedVideoFinished(0, "");
                    rewarded.onRewardedVideoClosed(!skipped);
                }
                Load(type);
            });
            return true;
        }

        public bool isLoaded(int adTypes) { return (loaded & adTypes) != 0; }

        public bool isPrecache(int adTypes) { return (loaded & precache & adTypes) != 0; }

        public void setInterstitialCallbacks(IInterstitialAdListener listener) { interstitialListener = listener; }

        public void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) { rewardedListener = listener; }

        /// <summary>
        /// Only recorded here and ads are not affected; the real SDK stops using that network.
        /// </summary>
        public void disableNetwork(string network) { disabledNetworks.Add(network); }

        public void disableLocationPermissionCheck() { locationPermissionCheck = false; }
    }
}

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int REWARDED_VIDEO = 2;
        // One ad type: the game initialises NON_SKIPPABLE_VIDEO with rewarded-video callbacks and counts a REWARDED_VIDEO show as non-skippable.
        public const int NON_SKIPPABLE_VIDEO = REWARDED_VIDEO;

        static IAppodealAdsClient client = new Android.AndroidAppodealClient();
        internal static bool skipNextVideo;

        static Appodeal()
        {
            UnityEngine.FrameLoop.Resetting += () => { client = new Android.AndroidAppodealClient(); skipNextVideo = false; };
        }

        // Test hook only (no game code calls it): the player closes the next rewarded video before its end.
        public static void TestSkipNextVideo() { skipNextVideo = true; }

        public static void initialize(string appKey, int adTypes) { client.initialize(appKey, adTypes); }

        public static bool show(int adTypes) { return client.show(adTypes); }

        public static bool isLoaded(int adTypes) { return client.isLoaded(adTypes); }

        public static bool isPrecache(int adTypes) { return client.isPrecache(adTypes); }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener) { client.setInterstitialCallbacks(listener); }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) { client.setRewardedVideoCallbacks(listener); }

        public static void disableNetwork(string network) { client.disableNetwork(network); }

        public static void disableLocationPermissionCheck() { client.disableLocationPermissionCheck(); }
    }
}

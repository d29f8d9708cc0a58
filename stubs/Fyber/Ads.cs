// Stand-in for the Fyber ad network SDK (namespace Fyber): a rewarded video is always available and reports
// it was watched to the end (at the end of the frame it is shown in), unless a test sets VideoFails.
using System;
using UnityEngine;

namespace Fyber
{
    public static class Ads
    {
        /// <summary>Test setting: shown videos report that they were not watched to the end.</summary>
        public static bool VideoFails;
        /// <summary>How many interstitials have been shown, for tests to read.</summary>
        public static int InterstitialsShown;
        static Action pending;

        static Ads()
        {
            Host.Frame += (scaled, unscaled) => { Action a = pending; pending = null; if (a != null) a(); };
            Host.Resetting += () => { VideoFails = false; InterstitialsShown = 0; pending = null; };
        }

        public static bool IsVideoAvailable { get { return true; } }

        public static void RequestVideo() { }

        /// <summary>onFinished(true) when the video was watched to the end, false when it failed.</summary>
        public static void ShowVideo(Action<bool> onFinished)
        {
            bool watched = !VideoFails;
            pending += () => onFinished(watched);
        }

        public static void ShowInterstitial() { InterstitialsShown++; }
    }
}

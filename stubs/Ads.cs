// Stand-ins for the two ad SDKs, which can't be had here: AdMob (GoogleMobileAds.Api) and Unity Ads
// (UnityEngine.Advertisements). Nothing is fetched or shown: they print what would show and raise
// the events and callbacks that ADSManager subscribes to.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public enum AdSize { SmartBanner }

    public enum AdPosition { Bottom }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;
#pragma warning disable CS0067 // Raised when the player closes the banner, which this stand-in has no way to do.
        public event EventHandler<EventArgs> OnAdClosed;
#pragma warning restore CS0067

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

        public void LoadAd(AdRequest request)
        {
            Console.WriteLine("ad: banner loaded");
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Show() => Console.WriteLine("ad: banner shown");
        public void Hide() => Console.WriteLine("ad: banner hidden");
    }

    /// <summary>Shows once per load, then closes at once. A destroyed ad loads and shows nothing.</summary>
    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdClosed;
        bool loaded, destroyed;

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request) => loaded = !destroyed;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            Console.WriteLine("ad: interstitial shown, then closed");
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy() => destroyed = true;
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        /// <summary>How the next video ends; it finishes unless the player skips it or a test sets otherwise.</summary>
        public static ShowResult nextResult = ShowResult.Finished;

        public static void Initialize(string gameId) => isInitialized = true;
        public static bool IsReady() => isInitialized;

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Console.WriteLine("ad: video " + placementId + " " + nextResult);
            showOptions.resultCallback(nextResult);
        }
    }
}

// Stand-in for the IronSource mediation SDK (legacy pre-7.3 API, global namespace): after init a rewarded
// video and an interstitial are ready; showing one raises, on the next frames, the events a watched ad
// raises; banners load, show and hide. IronSourceStandIn holds the test switches and what was shown.
using System;
using System.Collections.Generic;
using UnityEngine;
using static IronSourceStandIn;

public interface IronSourceIAgent
{
    void init(string appKey, params string[] adUnits);
    void validateIntegration();
    void onApplicationPause(bool isPaused);
    void setSegment(IronSourceSegment segment);
    bool isRewardedVideoAvailable();
    void showRewardedVideo(string placementName);
    void loadInterstitial();
    bool isInterstitialReady();
    void showInterstitial();
    void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position);
    void displayBanner();
    void hideBanner();
}

public class IronSource
{
    public static IronSourceIAgent Agent { get; } = new IronSourceEvents.Agent();
}

public class IronSourceConfig
{
    public static IronSourceConfig Instance { get; } = new IronSourceConfig();
    /// <summary>
    /// Does nothing here, while the SDK uses this setting to switch on client-side reward
    /// callbacks.
    /// </summary>
    public void setClientSideCallbacks(bool status) { }
}

public class IronSourceError
{
    readonly int code;
    readonly string description;
    public IronSourceError(int errorCode, string errorDescription) { code = errorCode; description = errorDescription; }
    public int getCode() => code;
    public string getDescription() => description;
}

public class IronSourcePlacement
{
    readonly string name;
    public IronSourcePlacement(string placementName) { name = placementName; }
    public string getPlacementName() => name;
}

public class IronSourceSegment
{
    public Dictionary<string, string> customs = new Dictionary<string, string>();
    public void setCustom(string key, string value) => customs[key] = value;
}

public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER");
    IronSourceBannerSize(string description) { Description = description; }
    public string Description { get; }
}

public enum IronSourceBannerPosition { TOP = 1, BOTTOM = 2 }

public class IronSourceEvents
{
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action onBannerAdLoadedEvent;
    public static event Action<IronSourceError> onBannerAdLoadFailedEvent;
#pragma warning disable CS0067 // clicks, ad screens and segment answers: nothing here raises them
    public static event Action onInterstitialAdClickedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdClickedEvent;
    public static event Action onBannerAdClickedEvent;
    public static event Action onBannerAdScreenPresentedEvent;
    public static event Action onBannerAdScreenDismissedEvent;
    public static event Action onBannerAdLeftApplicationEvent;
    public static event Action<string> onSegmentReceivedEvent;
#pragma warning restore CS0067

    internal sealed class Agent : IronSourceIAgent
    {
        public void init(string appKey, params string[] adUnits)
        {
            AdUnits = adUnits ?? new string[0];
            Initialized = true;
            // In the SDK no interstitial is ready until loadInterstitial has answered, but here
            // one is ready straight after init when the interstitial unit is present.
            InterstitialReady = Has("interstitial");
        }

        /// <summary>
        /// Empty here, while the SDK's validateIntegration writes an integration report to the log.
        /// </summary>
        public void validateIntegration() { }
        /// <summary>
        /// Ignored here, while the SDK passes the pause state on to its native layer.
        /// </summary>
        public void onApplicationPause(bool isPaused) { }
        public void setSegment(IronSourceSegment segment) { }
        public bool isRewardedVideoAvailable() => Has("rewardedvideo") && RewardedVideoAvailable;

        // A watched video raises ended, rewarded, closed (in that order, from the next frame); a skipped one only closed.
        public void showRewardedVideo(string placementName)
        {
            if (!isRewardedVideoAvailable())
            {
                Next(() => onRewardedVideoAdShowFailedEvent?.Invoke(new IronSourceError(509, "Show Fail - No ads to show")));
                return;
            }
            if (SkipNextVideo)
            {
                SkipNextVideo = false;
                Next(() => onRewardedVideoAdClosedEvent?.Invoke());
                return;
            }
            // The SDK also raises opened and started events around a watched video and does not
            // promise the order of rewarded and closed, but here only ended, rewarded and closed
            // come, one frame apart.
            var placement = new IronSourcePlacement(placementName ?? "DefaultRewardedVideo");
            Next(() =>
            {
                onRewardedVideoAdEndedEvent?.Invoke();
                Next(() =>
                {
                    RewardedVideosWatched++;
                    onRewardedVideoAdRewardedEvent?.Invoke(placement);
                    Next(() => onRewardedVideoAdClosedEvent?.Invoke());
                });
            });
        }

        public void loadInterstitial() => Next(() =>
        {
            if (!Has("interstitial")) { onInterstitialAdLoadFailedEvent?.Invoke(new IronSourceError(510, "Load Fail - init was not called")); return; }
            InterstitialReady = true;
            onInterstitialAdReadyEvent?.Invoke();
        });

        public bool isInterstitialReady() => Initialized && InterstitialReady;

        public void showInterstitial()
        {
            // Showing with no interstitial ready returns silently here, while the SDK raises a
            // show-failed event instead.
            if (!isInterstitialReady()) return;
            InterstitialReady = false;
            InterstitialShows++;
            // Only closed is raised here, while the SDK raises opened and show-succeeded before
            // it.
            Next(() => onInterstitialAdClosedEvent?.Invoke());
        }

        public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
        {
            BannerHidden = false;
            Next(() =>
            {
                if (!Has("banner")) { onBannerAdLoadFailedEvent?.Invoke(new IronSourceError(510, "Load Fail - init was not called")); return; }
                BannerLoaded = true;
                onBannerAdLoadedEvent?.Invoke();
            });
        }

        public void displayBanner() => BannerHidden = false;
        public void hideBanner() => BannerHidden = true;
    }
}

// Host/test-facing switches and records of the IronSource stand-in.
public static class IronSourceStandIn
{
    // The next rewarded video is skipped (only "closed" fires); whether rewarded videos have fill.
    public static bool SkipNextVideo, RewardedVideoAvailable = true;

    public static bool Initialized;
    public static string[] AdUnits = new string[0];
    public static int RewardedVideosWatched, InterstitialShows;
    public static bool InterstitialReady, BannerLoaded, BannerHidden;
    public static bool BannerVisible => BannerLoaded && !BannerHidden;

    internal static bool Has(string unit) => Initialized && (AdUnits.Length == 0 || Array.IndexOf(AdUnits, unit) >= 0);
    internal static void Next(Action a) => PlayerLoop.Post(a);
}

/*
 * Adapts the IronSource ads SDK to the game's AdNetwork interface, and init must run before the
 * other calls. It builds a custom segment from the shared segments list, starts the SDK for
 * rewarded video, interstitial and banner units, and subscribes the callbacks once. The show, load
 * and availability methods pass straight to IronSource.Agent. The SDK callbacks forward to
 * AdsManager.instance, and failure callbacks pass on only the error description. Banner callbacks
 * and the show and hide methods keep bannerStatus current and report banner impressions and clicks
 * to analytics.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
public class AdIronSource : AdNetwork
{
    /// <summary>
    /// Static and shared, and also appended to by ItemContainer.JsonDecode, so a segment reaches
    /// the SDK only if it is added before init reads the list, and init reads it once per instance.
    /// Nothing filters duplicates.
    /// </summary>
    public static List<string> segments = new List<string>();
    public string androidAppKey;
    public string iosAppKey;
    /// <summary>
    /// Guards init so that the SDK starts, and each handler is subscribed, only once per instance;
    /// later init calls do nothing.
    /// </summary>
    bool _listenerAttached = false;
    public override void init()
    {
        if (!_listenerAttached)
        {
            try
            {
                if (!string.IsNullOrEmpty(RemoteCfg.GetString(RemoteCfg.Key.IronSourceSegment)))
                {
                    segments.Add(RemoteCfg.GetString(RemoteCfg.Key.IronSourceSegment));
                }

                string playerprefString = "segment";
                if (segments.Count > 0)
                {
                    IronSourceSegment ironSourceSegment = new IronSourceSegment();
                    foreach (string s in segments)
                    {
                        // A segment seen during the tutorial is remembered in PlayerPrefs under
                        // "segment" plus its name, so it keeps applying in later sessions when the
                        // flag is read back on the next line.
                        if (Configuration.instance.isTutorial)
                        {
                            PlayerPrefs.SetInt(playerprefString + s, 1);
                        }
                        // A segment is applied during the tutorial, when its stored flag is 1, or
                        // for admin users, and any other segment is skipped. For example, segments
                        // ["a","b"] outside the tutorial with only "segmenta" stored as 1 give a
                        // segment holding just a=1.
                        if (Configuration.instance.isTutorial || PlayerPrefs.GetInt(playerprefString + s, 0) == 1 || Configuration.isAdmin())
                        {
                            ironSourceSegment.setCustom(s, "1");
                            AnalyticHelper.FireString(s);

                        }
                    }

                    // setSegment is called only when at least one custom value was set, so a list
                    // with no matching segments sends nothing to the SDK.
                    if(ironSourceSegment.customs.Count > 0)
                    {
                        IronSource.Agent.setSegment(ironSourceSegment);
                    }

                }

            }
            catch (Exception e)
            {
                // A failure while building segments is only logged, and SDK setup below still goes
                // ahead.
                Debug.Log(e.ToString());
            }
            IronSourceConfig.Instance.setClientSideCallbacks(true);
            IronSource.Agent.validateIntegration();
            // Each platform starts the SDK with its own app key.
            IronSource.Agent.init(Application.platform == RuntimePlatform.IPhonePlayer ? iosAppKey : androidAppKey, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.BANNER);

            //--> Add Interstitial Events
            IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
            IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
            IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
            IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
            //--> Add Rewarded Video Events
            IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
            IronSourceEvents.onRewardedVideoAdClickedEvent += RewardedVideoAdClickedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
            /************* Banner AdInfo Delegates *************/
            IronSourceEvents.onBannerAdLoadedEvent += BannerAdLoadedEvent;
            IronSourceEvents.onBannerAdLoadFailedEvent += BannerAdLoadFailedEvent;
            IronSourceEvents.onBannerAdClickedEvent += BannerAdClickedEvent;
            IronSourceEvents.onBannerAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
            IronSourceEvents.onBannerAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
            IronSourceEvents.onBannerAdLeftApplicationEvent += BannerAdLeftApplicationEvent;

            IronSourceEvents.onSegmentReceivedEvent += OnSegmentReceived;

            // Set only after every handler is attached, so an exception thrown by the setup
            // outside the try block leaves the flag false and a later init would run the whole
            // setup again.
            _listenerAttached = true;
        }
    }

    void OnSegmentReceived(string segment)
    {
        Debug.Log("Received segment: " + segment);
    }

    public override bool isAdVideoAvailable()
    {
        return IronSource.Agent.isRewardedVideoAvailable();
    }
    /// <summary>
    /// Does not check availability itself; the outcome arrives through the rewarded-video callbacks
    /// below.
    /// </summary>
    public override void showAdVideo(string placement = null)
    {
        IronSource.Agent.showRewardedVideo(placement);
    }

    public override void cacheAdVideo()
    {
    }

    //--> Interstitial
    public override bool isInterstitialVideoAvailable()
    {
        return IronSource.Agent.isInterstitialReady();
    }

    public override void cacheInterstitialVideo()
    {
        IronSource.Agent.loadInterstitial();
    }

    public override void showInterstitialVideo()
    {
        IronSource.Agent.showInterstitial();
    }

    //--> Ads Banner
    public override void loadBanner()
    {
        // Loads a bottom banner and hides it at once, so it stays invisible until showBanner. The
        // load result arrives in BannerAdLoadedEvent or BannerAdLoadFailedEvent, which set
        // bannerStatus.
        IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.BOTTOM);
        IronSource.Agent.hideBanner();
    }

    public override void showBanner()
    {
        IronSource.Agent.displayBanner();
        // The status and the impression event are recorded as soon as display is requested,
        // without waiting for a banner to be loaded.
        bannerStatus = BANNER_STATUS.SHOWED;
        AnalyticHelper.Bad(Click_Impression.impression);
    }

    public override void hideBanner()
    {
        IronSource.Agent.hideBanner();
        bannerStatus = BANNER_STATUS.HIDE;
    }

    public override void appPause(bool pauseStatus)
    {
        IronSource.Agent.onApplicationPause (pauseStatus);
    }

    void InterstitialAdReadyEvent()
    {
        AdsManager.instance.InterstitialAdReadyEvent();
    }

    void InterstitialAdClickedEvent()
    {
        // call when interstitial ad is click and will leave game(will pause game).
        AdsManager.instance.InterstitialAdClickedEvent();
    }

    void InterstitialAdLoadFailedEvent(IronSourceError error)
    {
        AdsManager.instance.InterstitialAdLoadFailedEvent(error.getDescription());
    }
    void InterstitialAdClosedEvent()
    {
        AdsManager.instance.InterstitialAdClosedEvent();
    }
    /// RewardedVideo
    void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        AdsManager.instance.RewardedVideoAdRewardedEvent();
    }
    void RewardedVideoAdClosedEvent()
    {
        AdsManager.instance.RewardedVideoAdClosedEvent();
    }
    void RewardedVideoAdEndedEvent()
    {
        AdsManager.instance.RewardedVideoAdEndedEvent();
    }
    void RewardedVideoAdShowFailedEvent(IronSourceError error)
    {
        AdsManager.instance.RewardedVideoAdShowFailedEvent(error.getDescription());
    }
    void RewardedVideoAdClickedEvent(IronSourcePlacement placement)
    {
        // call when rewarded ad is click and will leave game(will pause game).
        AdsManager.instance.RewardedVideoClickedEvent();
    }

    //--> Banner events
    void BannerAdLoadedEvent()
    {
        bannerStatus = BANNER_STATUS.LOADED;
    }

    void BannerAdLoadFailedEvent(IronSourceError error)
    {
        bannerStatus = BANNER_STATUS.FAILED;
    }

    void BannerAdClickedEvent()
    {
        // Clicks go through the same analytics call as impressions in showBanner, told apart only
        // by the Click_Impression value.
        AnalyticHelper.Bad(Click_Impression.click);
    }
    void BannerAdScreenPresentedEvent()
    {
    }

    void BannerAdScreenDismissedEvent()
    {
    }

    void BannerAdLeftApplicationEvent()
    {
        // call when click banner and will leave game (pause game)
    }

}

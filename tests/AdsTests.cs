/*
 * Checks AdsManager's handling of rewarded videos, the Android ad callbacks, banners and
 * interstitial pacing, with IronSourceStandIn counting what was shown and switching video
 * availability or skipping. Rewards are read back as diamonds from CoreData.instance, and
 * Session.Run advances game time so delayed steps can happen.
 */
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AdsTests
    {
        [Fact]
        public void AWatchedVideoGrantsItsRewardOnceAndASkippedOneNothing()
        {
            GameSession.StartAtHome(() => PlayerPrefs.SetInt("diamonds", 10));

            AdsManager.instance.ShowRewardAds(VIDEOREWARD.GETDIAMOND);
            Session.Run(0.5f);
            Assert.Equal(1, IronSourceStandIn.RewardedVideosWatched);
            // The 10 seeded diamonds plus the 20 that a GETDIAMOND video pays.
            Assert.Equal(30, CoreData.instance.GetDiamonds());

            // The skipped video pays nothing, so the diamonds stay at 30.
            IronSourceStandIn.SkipNextVideo = true;
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.GETDIAMOND);
            Session.Run(0.5f);
            Assert.Equal(30, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void TheRewardWaitsForTheRewardedEventAfterTheClosedOneAndComesOnce()
        {
            GameSession.StartAtHome();
            // With no video ready, none plays, so the test raises the ad events by hand in the
            // order it needs.
            IronSourceStandIn.RewardedVideoAvailable = false;
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.GETDIAMOND);

            AdsManager.instance.RewardedVideoAdClosedEvent();
            // A close that comes before the rewarded event pays nothing yet; the reward arrives
            // with the rewarded event, and a later close does not pay it again.
            Assert.Equal(0, CoreData.instance.GetDiamonds());
            AdsManager.instance.RewardedVideoAdRewardedEvent();
            Assert.Equal(20, CoreData.instance.GetDiamonds());
            AdsManager.instance.RewardedVideoAdClosedEvent();
            Assert.Equal(20, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void WithNoVideoReadyTheOverlayWaitsAndTriesOnceMore()
        {
            GameSession.StartAtHome();
            IronSourceStandIn.RewardedVideoAvailable = false;

            AdsManager.instance.ShowRewardAds(VIDEOREWARD.GETDIAMOND, null, true);
            // Passing true as the third argument shows the waiting overlay while no video is
            // ready.
            Assert.True(SceneFader.instance.overlay.activeSelf);
            IronSourceStandIn.RewardedVideoAvailable = true;
            // Within 3.5 seconds of game time, the one retry finds the video now ready, hides the
            // overlay and pays 20.
            Session.Run(3.5f);

            Assert.False(SceneFader.instance.overlay.activeSelf);
            Assert.Equal(1, IronSourceStandIn.RewardedVideosWatched);
            Assert.Equal(20, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void TheAndroidAdShellsRewardAndFailureReachAdsManager()
        {
            GameSession.StartAtHome(() =>
            {
                PlayerPrefs.SetInt("rc_Reborn_MinScore", 0);
                PlayerPrefs.SetInt("diamonds", 5);
            });
            AndroidCustomAPI shell = GameObject.Find("AndroidCustomAPI").GetComponent<AndroidCustomAPI>();
            // The shell's "reward" message names no reward, so rewardType decides what it pays:
            // GETDIAMOND adds 20 to the seeded 5.
            AdsManager.instance.rewardType = VIDEOREWARD.GETDIAMOND;
            shell.OnRewardCall("reward");
            Assert.Equal(25, CoreData.instance.GetDiamonds());

            GameSession.OpenSong("TrapHipHop.mp3");
            GameSession.PlayAndMiss(0.5f);
            Assert.True(UIController.ui.continueui.activeSelf);
            // A failed ad while the continue offer is up closes the offer and goes to game over.
            shell.OnRewardCall("adfailed");

            Assert.False(UIController.ui.continueui.activeSelf);
            Assert.True(UIController.ui.gameover.activeSelf);
        }

        [Fact]
        public void WithBannersOnTheBannerLoadsAndShowsOnceTheScreenHasFadedIn()
        {
            GameSession.StartAtHome(() => PlayerPrefs.SetInt("rc_BannerAd_Enable", 1));
            GameSession.OpenSong("TrapHipHop.mp3");
            // One second lets the screen fade in, after which the banner has been loaded and
            // shown.
            Session.Run(1f);

            Assert.True(IronSourceStandIn.BannerVisible);
        }

        [Fact]
        public void InterstitialsWaitForTheDelayOrTheGameCount()
        {
            GameSession.StartAtHome(() =>
            {
                PlayerPrefs.SetInt("rc_Ad_DelayBeforeFirstFS", 30);
                PlayerPrefs.SetInt("rc_Ad_DelayBetweenFS", 20);
                PlayerPrefs.SetInt("rc_Ad_MaxGamesBetweenFS", 3);
            });

            // Traced: the third request shows an interstitial because three games have passed,
            // well before the 30-second first delay; the fourth, one second later, is held back;
            // the fifth, 21 seconds after the show and only two games on, passes because the 20
            // seconds between interstitials have gone by.
            AdsManager.instance.RequestInterstitialVideo();
            AdsManager.instance.RequestInterstitialVideo();
            Assert.Equal(0, IronSourceStandIn.InterstitialShows);
            AdsManager.instance.RequestInterstitialVideo();
            Assert.Equal(1, IronSourceStandIn.InterstitialShows);
            Session.Run(1f);

            AdsManager.instance.RequestInterstitialVideo();
            Session.Run(1f);
            Assert.Equal(1, IronSourceStandIn.InterstitialShows);
            Session.Run(19f);
            AdsManager.instance.RequestInterstitialVideo();
            Assert.Equal(2, IronSourceStandIn.InterstitialShows);
        }
    }
}

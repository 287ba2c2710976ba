/*
 * Checks the diamond shop, the top-bar counter, the need-more popup and the free gift list. Store
 * purchases pay only after UnityPurchasing.PayNextPurchase marks the next one paid; a click
 * without it leaves the balance unchanged. Short-on-diamonds actions open either the video popup
 * or the shop, depending on how many diamonds are missing.
 */
using System;
using Host;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ShopTests
    {
        /// <summary>
        /// Finds a text under a shop package by package number and child path.
        /// </summary>
        static Text Package(int id, string part)
        {
            return Shop.instance.transform.Find("Window/Package" + id + "/" + part).GetComponent<Text>();
        }

        [Fact]
        public void TheShopShowsStorePricesAndAPurchasePaysOnlyWhenTheStorePaid()
        {
            GameSession.StartAtHome(() => PlayerPrefs.SetInt("diamonds", 10));

            Assert.True(Screens.Click("TopBar/Shop"));
            Session.Run(0.5f);
            // The shop shows the price as the store reports it, currency included.
            Assert.Equal("22,000 ₫", Package(2, "Btn/Price").text);
            // The store's "(game name)" suffix is cut from the title.
            Assert.Equal("500 Diamonds ", Package(2, "Title").text);
            Assert.Equal("No ads", Package(1, "Title").text);
            Assert.Equal("Best value", Package(1, "Label/Text").text);
            Assert.False(Screens.Click("Package0/Btn"));

            Assert.True(Screens.Click("Package2/Btn"));
            Session.Run(0.5f);
            // The click went through but was not paid, so the balance stays at 10.
            Assert.Equal(10, CoreData.instance.GetDiamonds());

            UnityPurchasing.PayNextPurchase();
            Assert.True(Screens.Click("Package2/Btn"));
            Session.Run(1f);
            // Paid this time: 10 + 500 = 510.
            Assert.Equal(510, CoreData.instance.GetDiamonds());
            Assert.Equal("Purchase complete", MessagePopup.instance.message.text);

            UnityPurchasing.PayNextPurchase();
            Assert.True(Screens.Click("Package1/Btn"));
            Session.Run(1f);
            Assert.True(Configuration.instance.isNoAds);
            Assert.Equal(1, PlayerPrefs.GetInt("noads"));
            // Once no-ads is owned, its package is hidden.
            Assert.False(Package(1, "Title").transform.parent.gameObject.activeSelf);
        }

        [Fact]
        public void TheDiamondCounterEndsOnTheTotalWhenASpendComesWhileAGainRolls()
        {
            GameSession.StartAtHome(() => PlayerPrefs.SetInt("diamonds", 500));
            Session.Run(1f);

            // Starting at 500, a gain of 300 begins rolling, and the −100 arrives 0.1 seconds in.
            // The text must end on 500 + 300 − 100 = 700, not on a value from the roll.
            TopBar.instance.UpdateDiamond(300);
            Session.Run(0.1f);
            TopBar.instance.UpdateDiamond(-100);
            Session.Run(2f);

            Assert.Equal("700", TopBar.instance.diamiondText.text);
        }

        [Theory]
        [InlineData(10, true)]
        [InlineData(9, false)]
        public void NeedMoreOffersTheVideoUpToTwoThirdsOfThePriceElseTheShop(int diamonds, bool video)
        {
            GameSession.StartAtHome(() => PlayerPrefs.SetInt("diamonds", diamonds));

            // At a price of 30, two thirds is 20. Holding 10 leaves 20 missing, which opens the
            // video; holding 9 leaves 21 missing, which opens the shop.
            Util.ShowNeedMore(30, VIDEOREWARD.UNLOCKSONG);
            Session.Run(0.5f);

            Assert.Equal(video, NeedDiamonds.instance != null);
            Assert.Equal(!video, Shop.instance != null);
        }

        [Fact]
        public void TheNeedMoreVideoUnlocksTheSongOrBallAndTakesTheDiamondsHeld()
        {
            GameSession.StartAtHome(() => PlayerPrefs.SetInt("diamonds", 50));
            Session.Run(1f);
            Assert.True(Screens.Click("LockedRow[SummerBeat.mp3]/Button"));
            Session.Run(0.5f);
            // Holding 50, the title shows the 50 still missing.
            Assert.Equal("You need 50 more diamonds", NeedDiamonds.instance.title.text);

            Assert.True(Screens.Click("NeedDiamonds/Window/Video"));
            Session.Run(1f);

            Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("SummerBeat.mp3", "LOCK"));
            // The video unlocks the song and takes all diamonds held, 50 to 0. Below, the same
            // happens for ball 1, 20 to 0.
            Assert.Equal(0, CoreData.instance.GetDiamonds());

            CoreData.instance.SetDiamonds(20);
            Assert.True(Screens.Click("BallsButton"));
            Assert.True(Screens.Click("Container/Ball1"));
            Session.Run(0.5f);
            Assert.True(Screens.Click("NeedDiamonds/Window/Video"));
            Session.Run(1f);

            Assert.True(CoreData.IsOpenBall(1));
            Assert.Equal(0, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void TheFreeGiftListOffersTheHourlyGiftOnceAndTheVideoBalls()
        {
            GameSession.StartAtHome(() => PlayerPrefs.SetString("balls", ",3,"));
            Assert.True(Screens.Click("TopBar/FreeVideo"));
            Session.Run(0.5f);

            Assert.Contains(Screens.Texts(), t => t.Key.EndsWith("Gift/Text") && t.Value == "Free");
            // The hourly gift and the two video balls still locked.
            Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<FreeVideoItem>().Length);
            Assert.True(Screens.Click("Gift/Button"));
            Session.Frame();
            // The gift pays 5 once. A second tap right after pays nothing.
            Assert.Equal(5, CoreData.instance.GetDiamonds());
            Assert.True(Screens.Click("Gift/Button"));
            Session.Frame();
            Assert.Equal(5, CoreData.instance.GetDiamonds());

            // Closed, the list goes and opens anew.
            Assert.True(Screens.Click("FreeVideo/Window/Close"));
            Session.Run(1f);
            Assert.True(Screens.Click("TopBar/FreeVideo"));
            Session.Run(0.5f);
            // After reopening, the first item is a video ball, and watching it opens ball 6.
            Assert.True(Screens.Click("Content/Item/Button"));
            Session.Run(1f);
            Assert.True(CoreData.IsOpenBall(6));
        }
    }
}

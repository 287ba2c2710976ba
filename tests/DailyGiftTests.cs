/*
 * Exercises the daily gift window: which day can be claimed given the saved last claim, what each
 * day pays, and that a claim holds for the rest of the day. Configuration.SetDailyGift seeds the
 * claimed day index and its date in prepare. OpenGift opens the window from home before each
 * claim.
 */
using System;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DailyGiftTests
    {
        static void OpenGift()
        {
            Assert.True(Screens.Click("DailyGiftButton"));
            Session.Run(0.5f);
        }

        [Fact]
        public void TheFirstDayPaysItsDiamondsOnceADay()
        {
            GameSession.StartAtHome();
            OpenGift();
            Assert.True(DailyGift.instance.claimBtn.activeSelf);
            // Day index 0 shows 20 diamonds, which the claim below adds to an empty balance.
            Assert.Equal("20", DailyGift.instance.days[0].transform.Find("Item/Diamond/Text").GetComponent<UnityEngine.UI.Text>().text);

            Assert.True(Screens.Click("DailyGift/Window/Buttons/Claim"));
            Session.Run(1f);

            Assert.Equal(20, CoreData.instance.GetDiamonds());
            Assert.False(DailyGift.instance.claimBtn.activeSelf);
            Assert.Equal(0, Configuration.GetDailyGiftNumber());
            // After the claim no day is active; -1 means there is nothing left to claim today.
            Assert.Equal(-1, DailyGift.GetActiveDay());

            // Another visit that day offers only Close.
            GameSession.StartAtHome(null, Application.persistentDataPath);
            OpenGift();
            Assert.False(DailyGift.instance.claimBtn.activeSelf);
            Assert.True(Screens.Click("DailyGift/Window/Buttons/Close"));
        }

        [Theory]
        [InlineData(2, 1, 3)]
        [InlineData(4, 1, 0)]
        [InlineData(1, 0, -1)]
        [InlineData(3, 2, 0)]
        public void TheDayToClaimFollowsTheLastClaimAndAMissedDayStartsAgain(int claimed, int daysAgo, int expected)
        {
            // The claim date is stored as DateTime.ToString in the current culture.
            GameSession.StartAtHome(() => Configuration.SetDailyGift(claimed, DateTime.Now.AddDays(-daysAgo).ToString()));

            Assert.Equal(expected, DailyGift.GetActiveDay());
        }

        [Fact]
        public void TheFifthDayGivesASongAndTheBallGiftGivesABall()
        {
            // Index 3 claimed yesterday makes index 4, the fifth day, the one to claim. It opens
            // RainyRoad.mp3 and pays no diamonds.
            GameSession.StartAtHome(() => Configuration.SetDailyGift(3, DateTime.Now.AddDays(-1).ToString()));
            OpenGift();
            Assert.True(Screens.Click("DailyGift/Window/Buttons/Claim"));
            Session.Run(0.5f);
            Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("RainyRoad.mp3", "LOCK"));
            Assert.Contains(Screens.Texts(), t => t.Key.EndsWith("Day5/SongPreview/Text") && t.Value == "Rainy Road");
            Assert.Equal(0, CoreData.instance.GetDiamonds());

            GameSession.StartAtHome(() =>
            {
                // "B" as day 1's gift makes that day give a ball. With balls 1 to 10 already
                // saved, the claim opens ball 11 and selects it.
                PlayerPrefs.SetString("rc_DailyGift_Day1", "B");
                PlayerPrefs.SetString("balls", ",1,,2,,3,,4,,5,,6,,7,,8,,9,,10,");
            });
            OpenGift();
            Assert.True(Screens.Click("DailyGift/Window/Buttons/Claim"));
            Session.Run(0.5f);
            Assert.True(CoreData.IsOpenBall(11));
            Assert.Equal(11, CoreData.GetSelectedBall());
            Assert.True(DailyGift.instance.days[0].transform.Find("BallPreview(Clone)").gameObject.activeInHierarchy);
        }
    }
}

/*
 * Drives the continue screen that appears when the ball falls: paying diamonds or watching a video
 * to revive, the countdown that leads to the results, the price list, and the option string that
 * decides which buttons show. StartRound puts diamonds and rc_ remote config values on the device
 * before the app wakes, then opens TrapHipHop.mp3. Each test then misses with PlayAndMiss and
 * clicks through Screen.
 */
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ContinueTests
    {
        static ContinueUI Screen
        {
            // Looked up on every access, so it always follows the UI of the current session.
            get { return UIController.ui.continueui.GetComponent<ContinueUI>(); }
        }

        static void StartRound(int diamonds, string price = null, string options = null, int style = 1)
        {
            // The lambda runs as GameSession's prepare step, so these values are what the game
            // reads when it starts.
            GameSession.StartAtHome(() =>
            {
                PlayerPrefs.SetInt("diamonds", diamonds);
                PlayerPrefs.SetInt("rc_RebornUIStyle", style);
                PlayerPrefs.SetInt("rc_Reborn_MinScore", 0);
                if (price != null)
                {
                    PlayerPrefs.SetString("rc_Reborn_Price", price);
                }
                if (options != null)
                {
                    PlayerPrefs.SetString("rc_Reborn_Options", options);
                }
            });
            GameSession.OpenSong("TrapHipHop.mp3");
        }

        [Fact]
        public void ReviveWithDiamondsTakesThePriceAndPlayGoesOnFromTheTileBeforeTheMiss()
        {
            StartRound(100);
            GameSession.PlayAndMiss(2f);
            Assert.True(UIController.ui.continueui.activeSelf);
            // With the default price the screen asks for 50 of the 100 diamonds, as the balance of
            // 50 below confirms.
            Assert.Equal("-50", Screen.priceText.text);
            // This is the music time saved at the miss; the resume check at the end is measured
            // from it.
            float musicAtMiss = Spawner.s.savedMusicTime;
            int score = GameController.controller.score;

            Assert.True(Screen.continueButtonDiamond.Click());
            Session.Run(0.5f);

            Assert.False(UIController.ui.continueui.activeSelf);
            Assert.Equal(50, CoreData.instance.GetDiamonds());
            Assert.Equal(1, GameController.controller.replayCount);
            Assert.Equal(1, PlayerPrefs.GetInt("revive"));
            Assert.True(Ball.b.gameObject.activeSelf);
            Assert.True(Spawner.s.blockList.TrueForAll(b => b.gameObject.activeSelf));
            // After the revive the round waits in DIE, with the ball and every tile shown again,
            // until the next press.
            Assert.Equal(GameStatus.DIE, GameController.controller.game);

            GameSession.Hold();
            Session.Run(2f);
            Assert.Equal(GameStatus.LIVE, GameController.controller.game);
            Assert.True(GameController.controller.score > score);
            // Two seconds of play after the press put the music about 2 seconds past the saved
            // time, within half a second either way.
            Assert.InRange(SuperpoweredSDK.instance.GetPosition(), musicAtMiss + 1.5f, musicAtMiss + 2.5f);
        }

        [Fact]
        public void ReviveByVideoThenLettingTheCountdownRunOutShowsTheResults()
        {
            StartRound(0, null, null, 2);
            GameSession.PlayAndMiss(2f);
            // With 0 diamonds the diamond button is hidden, so the video is the only way to
            // revive.
            Assert.False(Screen.continueButtonDiamond.gameObject.activeSelf);

            Assert.True(Screen.continueVideoButton.Click());
            // The screen closes within a second of the video, and the revive is counted in
            // replayCount like a diamond revive.
            Assert.True(Session.RunUntil(() => !UIController.ui.continueui.activeSelf, 1f));
            Assert.Equal(1, IronSourceStandIn.RewardedVideosWatched);
            Assert.Equal(1, GameController.controller.replayCount);

            GameSession.PlayAndMiss(1f);
            Assert.True(UIController.ui.continueui.activeSelf);
            // Style 2 counts down 3 seconds.
            Session.Run(2.5f);
            Assert.False(UIController.ui.gameover.activeSelf);
            // At 3.5 seconds the 3-second countdown has run out.
            Session.Run(1f);

            Assert.False(UIController.ui.continueui.activeSelf);
            Assert.True(UIController.ui.gameover.activeSelf);
        }

        [Fact]
        public void ThePriceFollowsTheReviveCountAndTheLastPriceRepeats()
        {
            StartRound(100, "10,20");
            int[] paid = new int[3];
            for (int i = 0; i < 3; i++)
            {
                GameSession.PlayAndMiss(0.5f);
                int before = CoreData.instance.GetDiamonds();
                Assert.True(Screen.continueButtonDiamond.Click());
                Session.Run(1f);
                paid[i] = before - CoreData.instance.GetDiamonds();
            }
            // The first revive costs 10 and the second 20; the third repeats the last entry, 20.
            // The loop measures each cost from the balance just before its click.
            Assert.Equal(new[] { 10, 20, 20 }, paid);
        }

        [Theory]
        [InlineData("1:1", 0, true, true)]
        [InlineData("0:1", 100, true, false)]
        [InlineData("1:0", 100, false, true)]
        [InlineData("1:0", 0, true, false)]
        [InlineData("", 100, true, true)]
        [InlineData("", 0, true, false)]
        public void TheOptionStringDecidesTheReviveButtons(string options, int diamonds, bool video, bool diamond)
        {
            StartRound(diamonds, null, options);
            GameSession.PlayAndMiss(0.5f);

            Assert.Equal(video, Screen.continueVideoButton.transform.parent.gameObject.activeSelf);
            Assert.Equal(diamond, Screen.continueButtonDiamond.gameObject.activeSelf);
        }

        [Fact]
        public void UnderOneThreeDiamondsReviveOnlyOnce()
        {
            // With "1:3" the first diamond revive goes through. The second miss offers only the
            // video, despite the 200 diamonds at the start.
            StartRound(200, null, "1:3");
            GameSession.PlayAndMiss(0.5f);
            Assert.True(Screen.continueButtonDiamond.Click());
            Session.Run(1f);

            GameSession.PlayAndMiss(0.5f);

            Assert.False(Screen.continueButtonDiamond.gameObject.activeSelf);
            Assert.True(Screen.continueVideoButton.transform.parent.gameObject.activeSelf);
        }
    }
}

/*
 * Plays TrapHipHop.mp3 to the results screen and checks what that screen counts, stores and
 * offers. PlayToResults seeds preferences with revival turned off, opens the song and misses after
 * the given seconds, so each of its callers lands on the game-over panel. Most tests then run
 * about 1.5 seconds so the count-up finishes before texts are read. The offer follows the diamonds
 * held: a ball when its price is covered, else the next locked song. Star bonuses and the x2 video
 * add diamonds.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ResultsTests
    {
        static GameCompletedUI Results
        {
            get { return UIController.ui.gameover.GetComponent<GameCompletedUI>(); }
        }

        /// <summary>
        /// A round that cannot be revived, ended by a miss after seconds of play.
        /// </summary>
        static void PlayToResults(float seconds, System.Action prepare = null)
        {
            GameSession.StartAtHome(() =>
            {
                // A MaxReborn of 0 removes the revive offer, so the miss goes straight to results.
                PlayerPrefs.SetInt("rc_Reborn_MaxReborn", 0);
                if (prepare != null)
                {
                    prepare();
                }
            });
            GameSession.OpenSong("TrapHipHop.mp3");
            GameSession.PlayAndMiss(seconds);
            Assert.True(UIController.ui.gameover.activeSelf);
        }

        [Fact]
        public void ResultsCountUpSaveTheBestScoreOpenTheBoardAndReplayStartsAFreshRound()
        {
            AppsFlyer.Events.Clear();
            PlayToResults(3f, () =>
            {
                PlayerPrefs.SetInt("diamonds", 200);
                // An opened video song, so each round's start reaches AppsFlyer as lv_video.
                PlayerPrefs.SetString("rc_Songs_MIDI", "{\"songs\":[{\"path\":\"TrapHipHop.mp3\",\"name\":\"Trap Hip Hop\",\"type\":\"VIDEO\"},{\"path\":\"DanceNight.mp3\",\"name\":\"Dance Night\",\"type\":\"OPEN\"}]}");
                PlayerPrefs.SetString("TrapHipHop.mp3", "OPEN");
            });
            int score = GameController.controller.score;
            Assert.True(score > 3);
            // One frame in, the score text is not yet the final score, which shows it counts up.
            // After 1.5 seconds it has arrived.
            Session.Frame();
            Assert.NotEqual(score.ToString(), Results.scoreText.text);
            Session.Run(1.5f);

            Assert.Equal(score.ToString(), Results.scoreText.text);
            Assert.Equal(score.ToString(), Results.bestScoreText.text);
            Assert.Equal(score, CoreData.GetBestScore("TrapHipHop.mp3"));
            Assert.Equal(score, PlayerPrefs.GetInt("bestscoreTotal"));
            // With diamonds for it, a locked ball is offered for its price.
            Assert.True(Results.unlockBall.activeSelf);
            // The 200 diamonds seeded cover the ball price of 50.
            Assert.Equal("50", Results.unlockBall.transform.Find("Btn/Purchase/Text").GetComponent<Text>().text);

            Assert.True(Screens.Click("Results/RankButton"));
            Session.Run(0.5f);
            Assert.NotNull(BoardManager.instance);
            Assert.Equal("Trap Hip Hop", BoardManager.instance.titleText.text);

            // Replay hides results, resets the score to 0 and waits in DIE with the ball showing,
            // with the retry count at 1. Hold and Release then start the round, which sends the
            // second lv_video after the first round's.
            Assert.True(Results.replayButton.Click());
            Session.Frame();
            Assert.False(UIController.ui.gameover.activeSelf);
            Assert.Equal(0, GameController.controller.score);
            Assert.Equal(GameStatus.DIE, GameController.controller.game);
            Assert.True(Ball.b.gameObject.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("retry"));
            GameSession.Hold();
            GameSession.Release();
            lock (AppsFlyer.Events) Assert.Equal(2, AppsFlyer.Events.Count(e => e.Key == "lv_video"));
        }

        [Fact]
        public void TheOfferedBallIsBoughtAndTheSongStartsAgainWithIt()
        {
            PlayToResults(1f, () => PlayerPrefs.SetInt("diamonds", 200));
            Session.Run(1.5f);

            Assert.True(Screens.Click("Results/NextBall"));
            Session.Frame();

            // The ball cost 50, so 200 − 50 = 150.
            Assert.Equal(150, CoreData.instance.GetDiamonds());
            int ball = CoreData.GetSelectedBall();
            Assert.NotEqual(0, ball);
            Assert.True(CoreData.IsOpenBall(ball));
            GameSession.WaitForRound();
            Assert.Equal(0, GameController.controller.score);
        }

        [Fact]
        public void WithNoBallToOfferTheNextLockedSongIsOfferedAndUnlocked()
        {
            PlayToResults(1f, () =>
            {
                PlayerPrefs.SetInt("diamonds", 100);
                PlayerPrefs.SetInt("rc_Price_Ball", 500);
                // A ball price of 500 is above the 100 held, so no ball is offered. The next
                // locked song, Summer Beat at 100, is offered instead, and buying it leaves 0.
                PlayerPrefs.SetString("balls", ",3,,6,,9,");
            });
            Session.Run(1.5f);

            Assert.False(Results.unlockBall.activeSelf);
            Assert.True(Results.unlockSong.activeSelf);
            Assert.Equal("Summer Beat", Results.unlockSongName.text);
            Assert.Equal("100", Results.unlockSongPrice.text);

            Assert.True(Screens.Click("Results/NextSong"));
            Session.Frame();

            Assert.Equal(0, CoreData.instance.GetDiamonds());
            Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("SummerBeat.mp3", "LOCK"));
        }

        [Fact]
        public void EachNewStarAboveTheOldBestPaysTheStarBonus()
        {
            GameSession.StartAtHome(() =>
            {
                PlayerPrefs.SetInt("rc_Reborn_MaxReborn", 0);
                PlayerPrefs.SetInt("rc_Diamond_StarBonus", 5);
                // The old best is one star and the bonus is 5. Autoplay runs until two stars, then
                // is switched off so the miss ends the round. One new star pays 5, so the balance
                // rises by 5 and the screen shows "+5".
                PlayerPrefs.SetInt("beststarsTrapHipHop.mp3", 1);
                PlayerPrefs.SetInt("isAutoPlay", 1);
            });
            GameSession.OpenSong("TrapHipHop.mp3");
            GameSession.Hold();
            GameSession.Release();
            Assert.True(Session.RunUntil(() => GameController.controller.stars == 2, 30f));
            Configuration.instance.isAutoPlay = false;
            GameSession.PlayAndMiss(0.1f);
            // The balance is read before results count up, so the bonus is seen being added
            // afterwards.
            int diamonds = CoreData.instance.GetDiamonds();

            Session.Run(3f);

            Assert.Equal(2, CoreData.GetBestStars("TrapHipHop.mp3"));
            Assert.Equal(5, GameController.controller.diamond);
            Assert.Equal(diamonds + 5, CoreData.instance.GetDiamonds());
            Assert.Equal("+5", Results.diamondText.text);
        }

        [Fact]
        public void X2DiamondsByVideoPaysTheRoundsDiamondsAgain()
        {
            // A condition of 0 lets the x2 button show even after a one-second round.
            PlayToResults(1f, () => PlayerPrefs.SetInt("rc_X2Diamond_Condition", 0));
            Session.Run(1.5f);
            Assert.True(Results.x2Diamond.activeSelf);

            Assert.True(Screens.Click("Results/X2Diamond"));
            Session.Run(0.5f);

            Assert.False(Results.x2Diamond.activeSelf);
            // Nothing was earned in the round, so the first-video amount is paid.
            Assert.Equal(20, GameController.controller.diamond);
            Assert.Equal(20, CoreData.instance.GetDiamonds());

            Assert.True(Screens.Click("Results/Menu"));
            // Waits for up to five seconds for the home screen after Menu.
            Assert.True(Session.RunUntil(() => HomeManager.instance != null, 5f));
        }
    }
}

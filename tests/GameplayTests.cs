/*
 * Plays songs through the host loop. A press starts the round and the score grows as the ball
 * lands on notes. The first run goes straight to the tutorial, where letting go pauses. Autoplay
 * carries on past the last note into endless mode, and backgrounds come back fully visible on each
 * replay. Input is simulated with GameSession.Hold and Release, and time passes with Session.Run.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameplayTests
    {
        [Fact]
        public void TapStartsTheRoundAndTheBallHopsOnTheNotesPastTheFirstTiles()
        {
            GameSession.StartAtHome();
            GameSession.OpenSong("TrapHipHop.mp3");

            // Before the first press the round waits in DIE with the music stopped, and a second
            // of idle time below scores nothing.
            Assert.Equal(GameStatus.DIE, GameController.controller.game);
            // The number of tiles laid out equals the Tile_Total remote config value.
            Assert.Equal(RemoteCfg.GetInt(RemoteCfg.Key.Tile_Total), Spawner.s.blockList.Count);
            Assert.True(RemoteFilesData.instance.noteDatas.Count >= 50);
            Assert.False(SuperpoweredSDK.instance.IsPlaying());
            Session.Run(1f);
            Assert.Equal(0, GameController.controller.score);

            GameSession.Hold();
            Session.Run(6f);

            Assert.Equal(GameStatus.LIVE, GameController.controller.game);
            Assert.True(SuperpoweredSDK.instance.IsPlaying());
            // Six seconds of holding leave the music between 5.5 and 7 seconds in.
            Assert.InRange(SuperpoweredSDK.instance.GetPosition(), 5.5f, 7f);
            // More hops than tiles: passed tiles were laid out again ahead.
            Assert.True(GameController.controller.score > Spawner.s.blockList.Count + 2, "score " + GameController.controller.score);
            // StartAtHome saved PlayCount 1, and this round raised it to 2.
            Assert.Equal(2, PlayerPrefs.GetInt("PlayCount"));
        }

        [Fact]
        public void FirstRunGoesToTheTutorialWhereLettingGoPausesAndATapResumes()
        {
            // No PlayCount is saved, so the run skips home and opens the tutorial round.
            GameSession.Start();
            GameSession.WaitForRound();
            Assert.True(Configuration.instance.isTutorial);

            GameSession.Hold();
            Session.Run(2f);
            GameSession.Release();
            Assert.True(Session.RunUntil(() => UIController.ui.pauseui.gameObject.activeSelf, 2f));
            // The pause sets the time scale to 0, and the music position holds still over a second
            // of frames.
            Assert.Equal(0f, Time.timeScale);
            float paused = SuperpoweredSDK.instance.GetPosition();
            Session.Run(1f);
            Assert.Equal(paused, SuperpoweredSDK.instance.GetPosition());

            GameSession.Hold();
            Session.Run(0.5f);

            Assert.False(UIController.ui.pauseui.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            // A new press hides the pause screen and restores time scale 1, and the music moves on
            // again.
            Assert.True(SuperpoweredSDK.instance.GetPosition() > paused);
        }

        [Fact]
        public void AutoplayPlaysPastTheLastNoteIntoFasterEndlessMode()
        {
            GameSession.StartAtHome(() => PlayerPrefs.SetInt("isAutoPlay", 1));
            GameSession.OpenSong("TrapHipHop.mp3");
            // One press and release starts the round; autoplay steers from then on.
            GameSession.Hold();
            GameSession.Release();

            // Waits up to 40 seconds of play for endless mode to begin.
            Assert.True(Session.RunUntil(() => Ball.b.endlessMode > 0, 40f), "score " + GameController.controller.score);
            Session.Run(3f);

            Assert.Equal(GameStatus.LIVE, GameController.controller.game);
            // In endless mode the ball's time scale runs above 1.
            Assert.True(Ball.b.timeScale > 1f);
            // The three star pickups of the song were all collected on the way.
            Assert.Equal(3, GameController.controller.stars);
            Assert.True(GameController.controller.score > RemoteFilesData.instance.noteDatas.Count);
        }

        [Fact]
        public void EachNewRoundShowsItsBackgroundAfterAChangeFadedOneOut()
        {
            GameSession.StartAtHome(() =>
            {
                // With MaxReborn 0 no revive is offered, so each miss leads to the results screen
                // and its Replay button.
                PlayerPrefs.SetInt("rc_Reborn_MaxReborn", 0);
                PlayerPrefs.SetInt("rc_Distance_Interval", 5);
                PlayerPrefs.SetInt("isAutoPlay", 1);
            });
            GameSession.OpenSong("TrapHipHop.mp3");
            GameSession.Hold();
            GameSession.Release();
            // Autoplay runs until at least one background has faded to alpha 0.
            Assert.True(Session.RunUntil(() => Spawner.s.skinSet.Any(s => s.bg.canvasRenderer.GetAlpha() == 0f), 20f));
            // Autoplay is turned off so that PlayAndMiss can steer the ball off the tiles.
            Configuration.instance.isAutoPlay = false;

            // Each replay picks a background at random, the faded one among them.
            for (int round = 0; round < 6; round++)
            {
                GameSession.PlayAndMiss(0.1f);
                Assert.True(Screens.Click("Results/Replay"));
                Session.Frame();
                // Every background shown after a replay is fully opaque, including one that had
                // faded out.
                Assert.All(Spawner.s.skinSet.Where(s => s.bg.gameObject.activeSelf), s => Assert.Equal(1f, s.bg.canvasRenderer.GetAlpha()));
            }
        }
    }
}

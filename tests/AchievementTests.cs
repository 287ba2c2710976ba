/*
 * Drives the game from its home screen through GameSession, Session and Screens to check
 * achievements: each one unlocks when a counter kept in PlayerPrefs reaches its value, a claim
 * pays diamonds once and stores the received state, the share row pays and then waits a day, and
 * the new challenge adds tiles. Tests seed PlayerPrefs through the callback given to StartAtHome,
 * advance game time with Session.Run or RunUntil, and read achievement state back from
 * CoreData.instance.achievementList.
 */
using System;
using System.Linq;
using Facebook.Unity;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AchievementTests
    {
        /// <summary>
        /// First throws when no achievement has the type, so a missing entry fails the test at once
        /// instead of giving null.
        /// </summary>
        static AchievementObj Find(AchievementType type)
        {
            return CoreData.instance.achievementList.First(a => a.type == type);
        }

        [Fact]
        public void AReplayThatReachesFiftyRetriesUnlocksItsAchievementWhichPaysOnce()
        {
            GameSession.StartAtHome(() =>
            {
                PlayerPrefs.SetInt("rc_Reborn_MaxReborn", 0);
                // One short of fifty: the first play leaves RETRY_50 locked, and the Replay click
                // below brings the count to 50.
                PlayerPrefs.SetInt("retry", 49);
            });
            GameSession.OpenSong("TrapHipHop.mp3");
            GameSession.PlayAndMiss(0.5f);
            Session.Run(2f);
            Assert.Equal(AchievementStatus.LOCK, Find(AchievementType.RETRY_50).status);

            Assert.True(Screens.Click("Results/Replay"));
            GameSession.PlayAndMiss(0.5f);

            // RunUntil stops after 5 seconds of game time, so a popup that never appears fails the
            // assertion instead of hanging the test.
            Assert.True(Session.RunUntil(() => AchievementPopUp.instance != null, 5f));
            Assert.Equal("Retry 50 times", AchievementPopUp.instance.achievementName.text);
            Assert.Equal(AchievementStatus.UNLOCK, Find(AchievementType.RETRY_50).status);
            int diamonds = CoreData.instance.GetDiamonds();
            Assert.True(Screens.Click("AchievementPopUp/Window/Claim"));
            Session.Run(0.5f);

            // Claiming RETRY_50 pays 20 diamonds on top of what was held before the click.
            Assert.Equal(diamonds + 20, CoreData.instance.GetDiamonds());
            Assert.Equal(AchievementStatus.RECEIVED, Find(AchievementType.RETRY_50).status);
            // RECEIVED is kept in PlayerPrefs as 2, under PRE_STATUS followed by the type name.
            Assert.Equal(2, PlayerPrefs.GetInt(AchievementObj.PRE_STATUS + "RETRY_50"));
        }

        [Fact]
        public void TheListShowsProgressAndAClaimedRowPaysNothingMore()
        {
            GameSession.StartAtHome(() =>
            {
                PlayerPrefs.SetInt("retry", 20);
                PlayerPrefs.SetInt("revive", 25);
                // Status 1 leaves REVIVE_20 unlocked but unclaimed, so its row starts with the
                // claim button shown.
                PlayerPrefs.SetInt(AchievementObj.PRE_STATUS + "REVIVE_20", 1);
            });
            Assert.True(Screens.Click("AchievementsButton"));
            Session.Run(0.5f);

            // Texts pairs each text's path with its content; with 20 retries seeded, the retry row
            // reads 20 of 50.
            Assert.Contains(Screens.Texts(), t => t.Key.EndsWith("ProgressText") && t.Value == "20/50");
            AchievementItem revive = UnityEngine.Object.FindObjectsOfType<AchievementItem>().First(i => i.obj.type == AchievementType.REVIVE_20);
            Assert.True(revive.claimBtn.activeSelf);

            Assert.True(revive.claimBtn.GetComponent<UnityEngine.UI.Button>().Click());
            // A second claim, as a quick double tap would make, pays nothing more.
            revive.Claim();
            Session.Run(0.5f);
            // Nothing seeds diamonds here, so 20 is exactly one payment, and the second claim
            // added nothing.
            Assert.Equal(20, CoreData.instance.GetDiamonds());
            Assert.False(revive.claimBtn.activeSelf);
            // Rows are reused as the list re-sorts: a received row shows no progress.
            Assert.All(UnityEngine.Object.FindObjectsOfType<AchievementItem>().Where(i => i.obj.status == AchievementStatus.RECEIVED),
                i => Assert.False(i.progressText.gameObject.activeInHierarchy));
        }

        [Theory]
        [InlineData(AchievementType.RETRY_50, "retry", 49, AchievementStatus.LOCK)]
        [InlineData(AchievementType.RETRY_50, "retry", 50, AchievementStatus.UNLOCK)]
        [InlineData(AchievementType.PERFECT_10, "perfect_count", 10, AchievementStatus.UNLOCK)]
        [InlineData(AchievementType.HIGHEST_SCORE, "istop1", 1, AchievementStatus.UNLOCK)]
        [InlineData(AchievementType.UNLOCK_BALL_5, "balls", 4, AchievementStatus.UNLOCK)]
        [InlineData(AchievementType.UNLOCK_BALL_5, "balls", 3, AchievementStatus.LOCK)]
        public void AnAchievementUnlocksWhenWhatTheGameKeepsReachesItsValue(AchievementType type, string key, int value, AchievementStatus status)
        {
            GameSession.StartAtHome(() =>
            {
                // Bought balls are kept as one string of ",n," entries: for value 4 it is
                // ",1,,2,,3,,4,".
                if (key == "balls")
                {
                    // Ball 0 is always open, so four bought balls make five.
                    PlayerPrefs.SetString(key, string.Concat(Enumerable.Range(1, value).Select(i => "," + i + ",")));
                }
                else
                {
                    PlayerPrefs.SetInt(key, value);
                }
            });

            // Checked straight after start with no play, so the status comes from PlayerPrefs
            // alone; 49 and 50 retries, like 3 and 4 balls, sit on either side of a limit.
            Assert.Equal(status, Find(type).status);
        }

        [Fact]
        public void ShareTasksPayAfterAShareAndThenWaitADay()
        {
            GameSession.StartAtHome();
            Assert.True(Screens.Click("AchievementsButton"));
            Session.Run(0.5f);

            Assert.True(Screens.Click("FBShare/Do"));
            Session.Run(0.5f);
            // The first Do click shares a link and pays 20 diamonds.
            Assert.NotNull(FB.LastSharedLink);
            Assert.Equal(20, CoreData.instance.GetDiamonds());
            // The row counts down the day until the next share pays.
            Assert.Contains(Screens.Texts(), t => t.Key.EndsWith("FBShare/Sub") && (t.Value == "24 : 00 : 00" || t.Value.StartsWith("23 : 59")));

            // A second share inside the day leaves diamonds at 20.
            Assert.True(Screens.Click("FBShare/Do"));
            Session.Run(0.5f);
            Assert.Equal(20, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void TheNewChallengeOnceUnlockedLaysFakeTilesInTheGridModes()
        {
            using SongMirror mirror = new SongMirror("SummerBeat.mp3");
            GameSession.StartAtHome(() =>
            {
                mirror.Point();
                PlayerPrefs.SetInt("SongUnlockCount", 5);
                PlayerPrefs.SetString("SummerBeat.mp3", "OPEN");
                PlayerPrefs.SetInt("rc_Distance_Interval", 3);
                PlayerPrefs.SetInt("isAutoPlay", 1);
            });
            // The challenge counts as unlocked from the seeded PlayerPrefs alone, before any song
            // is played.
            Assert.True(CoreData.CheckNewChallenge());

            GameSession.OpenSong("SummerBeat.mp3");
            GameSession.Hold();
            GameSession.Release();

            // More Platform objects than entries in Spawner.s.blockList means tiles were laid
            // beyond the song's own blocks, the fake tiles of the test name; the wait lasts at
            // most 10 seconds.
            Assert.True(Session.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Platform>().Length > Spawner.s.blockList.Count, 10f));
        }
    }
}

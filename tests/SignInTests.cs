/*
 * Checks Facebook login against a Firebase database that each test resets first. StartSignedOut
 * seeds a best score and diamonds. LogIn opens the leaderboard, taps Friends then Facebook login,
 * and waits up to ten seconds for a user and a loaded friend list. SeedPlayer writes another
 * player's records so a login can find them, and Cloud reads a value back by path. Tests check
 * what a login uploads or downloads and how the boards are ordered.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Firebase.Database;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SignInTests
    {
        static object Cloud(string path)
        {
            // Blocks on Result, so a value can be checked right after the game's writes.
            return FirebaseDatabase.DefaultInstance.RootReference.Child(path).GetValueAsync().Result.Value;
        }

        /// <summary>
        /// Another player's save, as their own device wrote it.
        /// </summary>
        static void SeedPlayer(string fbId, int score)
        {
            string uid = "uid-other-" + fbId;
            // Keys are full paths, so one UpdateChildrenAsync writes the user, the link and both
            // boards together, and Wait blocks until it is done.
            var update = new Dictionary<string, object>
            {
                { "/Users/" + uid + "/name", "Friend " + fbId },
                { "/Users/" + uid + "/fbId", fbId },
                { "/Users/" + uid + "/score", new Dictionary<string, object> { { "TrapHipHop", score }, { "Total", score } } },
                { "/Links/" + fbId, uid },
                { "/LeaderBoards/TrapHipHop/" + uid, score },
                { "/LeaderBoards/Total/" + uid, score }
            };
            FirebaseDatabase.DefaultInstance.RootReference.UpdateChildrenAsync(update).Wait();
        }

        static string StartSignedOut(int bestScore, int diamonds, string data = null)
        {
            // When data is given, the start reuses that earlier save folder.
            return GameSession.StartAtHome(() =>
            {
                PlayerPrefs.SetInt("bestscoreTrapHipHop.mp3", bestScore);
                PlayerPrefs.SetInt("diamonds", diamonds);
            }, data);
        }

        static void LogIn()
        {
            Session.Run(1f);
            Assert.True(Screens.Click("TopBar/LeaderBoard"));
            Session.Run(0.5f);
            Assert.True(Screens.Click("LeaderBoard/Window/Friends"));
            Assert.True(Screens.Click("LeaderBoard/Window/FacebookLogin"));
            Assert.True(Session.RunUntil(() => CoreUser.instance.user != null && CoreUser.instance.loadedFriend, 10f));
            Session.Run(0.5f);
        }

        [Fact]
        public void ANewPlayersLoginBacksUpTheirProgressAndPaysTheFirstLoginBonusOnce()
        {
            FirebaseDatabase.DefaultInstance.Reset();
            string data = StartSignedOut(120, 10);
            LogIn();

            string uid = CoreUser.instance.user.auId;
            // The first login bonus gives 10 + 20 = 30. The link under Facebook id 10001 points to
            // the uid, both boards get 120, and gameData records the 10 held before the bonus.
            Assert.Equal(30, CoreData.instance.GetDiamonds());
            Assert.Equal(uid, Cloud("Links/10001"));
            Assert.Equal(120L, System.Convert.ToInt64(Cloud("LeaderBoards/TrapHipHop/" + uid)));
            Assert.Equal(120L, System.Convert.ToInt64(Cloud("LeaderBoards/Total/" + uid)));
            string gameData = (string)Cloud("Users/" + uid + "/gameData");
            var saved = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(gameData);
            Assert.Equal("10", saved["diamonds"].ToString());

            // Restarting over the same data with 30 and logging in again leaves 30, so the bonus
            // is paid only once.
            StartSignedOut(120, 30, data);
            LogIn();
            Assert.Equal(30, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void AnExistingCloudPlayerReplacesTheDevicesProgress()
        {
            FirebaseDatabase.DefaultInstance.Reset();
            StartSignedOut(120, 77);
            LogIn();

            // A start without the earlier data, holding 5, finds the cloud player on login and
            // takes its 77 diamonds and its best of 120. The top bar shows 77.
            StartSignedOut(0, 5);
            LogIn();

            Assert.Equal(77, CoreData.instance.GetDiamonds());
            Assert.Equal(120, CoreData.GetBestScore("TrapHipHop.mp3"));
            Assert.Equal("77", HomeManager.instance.transform.Find("TopBar/Diamonds/Text").GetComponent<UnityEngine.UI.Text>().text);
        }

        [Fact]
        public void FriendsFillTheFriendsBoardInRankOrderAndSongRowsShowThePlayersRank()
        {
            FirebaseDatabase.DefaultInstance.Reset();
            SeedPlayer("20001", 200);
            SeedPlayer("20002", 50);
            StartSignedOut(120, 0);
            FB.Friends = new List<string> { "20001", "20002" };
            LogIn();

            List<UserEntry> board = CoreUser.instance.GetFriendList("TrapHipHop");
            // Scores of 200, 120 and 50 give ranks 1, 2 and 3. The player's rank of 2 also shows
            // on the song row and the profile.
            Assert.Equal(new[] { "Friend 20001", "Player", "Friend 20002" }, board.Select(e => e.name));
            Assert.Equal(new[] { 1L, 2L, 3L }, board.Select(e => e.ranks["TrapHipHop"]));
            Assert.Equal("2", SongList.instance.items["TrapHipHop.mp3"].GetComponent<SongItem>().rankPanel.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal("2", LeaderBoardUI.instance.profileText.text);

            Assert.True(Screens.Click("OpenedRow[TrapHipHop.mp3]/Rank"));
            Assert.True(Session.RunUntil(() => BoardManager.instance != null && !BoardManager.instance.loading.activeSelf, 5f));
            string[] rows = Screens.Texts().Where(t => t.Key.EndsWith("Row/Name")).Select(t => t.Value).ToArray();
            Assert.Equal(new[] { "Friend 20001", "Player", "Friend 20002" }, rows);
        }

        [Fact]
        public void TheGlobalBoardShowsTheScoresAroundThePlayers()
        {
            FirebaseDatabase.DefaultInstance.Reset();
            // Thirty players scoring 10, 20 and so on up to 300.
            for (int i = 1; i <= 30; i++)
            {
                SeedPlayer((30000 + i).ToString(), i * 10);
            }
            StartSignedOut(125, 0);
            LogIn();
            Assert.True(Screens.Click("LeaderBoard/Window/Global"));
            Assert.True(Session.RunUntil(() => !BoardManager.instance.loading.activeSelf, 5f));
            Session.Run(0.5f);

            string[] scores = Screens.Texts().Where(t => t.Key.EndsWith("Row/Score")).Select(t => t.Value).ToArray();
            // Eighteen players score 130 or more, then the player, then the scores just below.
            Assert.Equal(20, scores.Length);
            // Rows run from the top: 300 first and 120 last, just below the player's 125.
            Assert.Equal("Score: 300", scores[0]);
            Assert.Contains("Score: 125", scores);
            Assert.Equal("Score: 120", scores[19]);
        }

        [Fact]
        public void OnlyANewBestScoreInARoundUpdatesTheBoards()
        {
            FirebaseDatabase.DefaultInstance.Reset();
            StartSignedOut(1, 0);
            LogIn();
            string uid = CoreUser.instance.user.auId;
            GameSession.OpenSong("TrapHipHop.mp3");
            GameSession.PlayAndMiss(2f);
            Session.Run(1f);
            int score = GameController.controller.score;
            Assert.True(score > 1);

            // The round beat the seeded best of 1, so the board and the user's own score both hold
            // the round's score.
            Assert.Equal((long)score, System.Convert.ToInt64(Cloud("LeaderBoards/TrapHipHop/" + uid)));
            Assert.Equal((long)score, System.Convert.ToInt64(Cloud("Users/" + uid + "/score/TrapHipHop")));

            Assert.True(Screens.Click("Results/Replay"));
            GameSession.PlayAndMiss(0.2f);
            Session.Run(1f);
            Assert.True(GameController.controller.score < score);
            // The lower replay score leaves the cloud at the first round's score.
            Assert.Equal((long)score, System.Convert.ToInt64(Cloud("LeaderBoards/TrapHipHop/" + uid)));
        }
    }
}

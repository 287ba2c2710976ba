/*
 * Checks the home song list and song downloads. It covers which row prefab each song gets from its
 * saved state, when a hidden song turns to push and when the album row goes, and how unlocking
 * spends diamonds. It also covers files copied from the app package or fetched from a SongMirror,
 * failed downloads moving across mirrors, and how versions, themes and previews behave. Mirrors
 * are pointed from prepare so the game reads their location at start, and using blocks dispose
 * each mirror when its test ends.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HomeTests
    {
        static string Row(string song)
        {
            // Row objects are instantiated from prefabs, so their names carry "(Clone)". Removing
            // it leaves the prefab name the tests compare.
            return SongList.instance.items[song].name.Replace("(Clone)", string.Empty);
        }

        [Fact]
        public void HomeListsEachSongWithTheRowItsStateGivesAndSchedulesTheNewSongReminder()
        {
            GameSession.StartAtHome();

            Assert.Equal("OpenedRow", Row("TrapHipHop.mp3"));
            Assert.Equal("LockedRow", Row("SummerBeat.mp3"));
            Assert.Equal("100", SongList.instance.items["SummerBeat.mp3"].GetComponent<SongItem>().priceText.text);
            Assert.Equal("VideoRow", Row("StarLight.mp3"));
            Assert.Equal("PayRow", Row("AlbumOne.mp3"));
            // NewWave.mp3 stays out of the list here. The next test shows it appearing once three
            // days have passed since first open.
            Assert.False(SongList.instance.items.ContainsKey("NewWave.mp3"));
            Assert.True(SongList.instance.stAlbumItem.activeSelf);
            // The album row's Rank cannot be clicked, so the click returns false.
            Assert.False(Screens.Click("AlbumRow/Rank"));
            // Button1, the free import button, shows because nothing has been imported yet.
            Assert.True(SongList.instance.container.Find("Button1").gameObject.activeSelf);
            // Scrolled down the list, the up button shows.
            Assert.True(Screens.Scroll(400));
            Session.Frame();
            Assert.True(SongList.instance.upButton.activeSelf);
            // Notification index 5 is the new song reminder, set 2 * 86400 seconds (two days)
            // ahead.
            var reminder = UTNotifications.Manager.Instance.Scheduled[5];
            Assert.Equal(2 * 86400, reminder.triggerInSeconds);
            Assert.Equal("A new song is waiting for you", reminder.text);
        }

        [Fact]
        public void AHiddenSongTurnsPushOncePushNewSongDateDaysHavePassed()
        {
            // first_open_time is set three days back, written with DateTime.ToString.
            GameSession.StartAtHome(() => PlayerPrefs.SetString("first_open_time", DateTime.Now.AddDays(-3).ToString()));

            Assert.Equal("PushRow", Row("NewWave.mp3"));
            // The new state is saved under the song's path as "PUSH".
            Assert.Equal("PUSH", PlayerPrefs.GetString("NewWave.mp3"));
            // A push row offers a TryButton.
            Assert.True(SongList.instance.items["NewWave.mp3"].transform.Find("TryButton").gameObject.activeSelf);
        }

        [Fact]
        public void TheAlbumRowGoesOnceAPaySongIsOpen()
        {
            // Opening AlbumOne.mp3, a pay song, hides the album row and gives the song an opened
            // row.
            GameSession.StartAtHome(() => PlayerPrefs.SetString("AlbumOne.mp3", "OPEN"));

            Assert.False(SongList.instance.stAlbumItem.activeSelf);
            Assert.Equal("OpenedRow", Row("AlbumOne.mp3"));
        }

        [Fact]
        public void UnlockingALockedSongTakesItsDiamondsDownloadsItAndPlaysIt()
        {
            using (SongMirror mirror = new SongMirror("SummerBeat.mp3"))
            {
                GameSession.StartAtHome(() =>
                {
                    // Calling Point inside prepare makes the mirror the download source before the
                    // app wakes.
                    mirror.Point();
                    PlayerPrefs.SetInt("diamonds", 150);
                });
                Session.Run(1f);
                Assert.True(Screens.Click("LockedRow[SummerBeat.mp3]/Button"));
                // Cancelling the loading bar stops before any round starts, yet the row already
                // shows as opened, so the unlock takes effect on the button press.
                Assert.True(Screens.Click("LoadingBar/Cancel"));
                Session.Run(1f);
                Assert.Null(GameController.controller);
                Assert.Equal("OpenedRow", Row("SummerBeat.mp3"));

                GameSession.OpenSong("SummerBeat.mp3");

                // The 150 diamonds minus the price of 100 shown on the locked row leave 50.
                Assert.Equal(50, CoreData.instance.GetDiamonds());
                Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("SummerBeat.mp3", "LOCK"));
                // The audio is fetched first and then its .bin note file, each once.
                Assert.Equal(new[] { "songs/SummerBeat.mp3", "songs/SummerBeat.bin" }, mirror.Requests);
                Assert.Equal("SummerBeat.mp3", Spawner.s.song.path);
                Assert.True(RemoteFilesData.instance.noteDatas.Count >= 50);
            }
        }

        [Fact]
        public void TheBundledSongIsCopiedFromTheAppInsteadOfDownloaded()
        {
            using (SongMirror mirror = new SongMirror())
            {
                string data = GameSession.StartAtHome(() => mirror.Point());
                GameSession.OpenSong("TrapHipHop.mp3");

                // Only preview requests reach the mirror. The song's audio and note file are
                // copied from the app into the save folder.
                Assert.DoesNotContain(mirror.Requests, r => !r.Contains("Preview/"));
                Assert.True(File.Exists(Path.Combine(data, "TrapHipHop.mp3")));
                Assert.True(File.Exists(Path.Combine(data, "TrapHipHop.bin")));
            }
        }

        [Fact]
        public void TwoFailuresMoveToTheNextMirrorAndSixShowTheFailureMessage()
        {
            using (SongMirror mirror = new SongMirror("DanceNight.mp3"))
            {
                // The first mirror path, "none", serves nothing. After two failed requests there
                // the download moves to "songs", which serves both files.
                GameSession.StartAtHome(() => mirror.Point("none", "songs", "songs"));
                GameSession.OpenSong("DanceNight.mp3");
                Assert.Equal(new[] { "none/DanceNight.mp3", "none/DanceNight.mp3", "songs/DanceNight.mp3", "songs/DanceNight.bin" }, mirror.Requests);
            }
            using (SongMirror mirror = new SongMirror())
            {
                GameSession.StartAtHome(() => mirror.Point("none", "none", "none"));
                Session.Run(1f);
                Assert.True(Screens.Click("Row[DanceNight.mp3]/Button"));
                Assert.True(Session.RunUntil(() => MessagePopup.instance != null, 20f));

                Assert.Equal("Download failed. Please check your connection.", MessagePopup.instance.message.text);
                // Two attempts at each of three mirrors make six requests. Since all three paths
                // are "none", they are one repeated address.
                Assert.Equal(6, mirror.Requests.Length);
                Assert.Equal(new[] { "none/DanceNight.mp3" }, mirror.Requests.Distinct());
            }
        }

        [Fact]
        public void ASongWithoutItsNoteFileFailsToOpenAndTheNextSongStillOpens()
        {
            // The app's package holds the bundled song's audio but not its note file.
            string app = Path.Combine(Path.GetTempPath(), "game-tests", "app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(app, "assets"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "assets", "TrapHipHop.mp3"), Path.Combine(app, "assets", "TrapHipHop.mp3"));
            string installed = Application.dataPath;
            // Application.dataPath is process-wide, so the finally block restores it even when an
            // assertion fails.
            Application.dataPath = app;
            try
            {
                using (SongMirror mirror = new SongMirror("DanceNight.mp3", "SummerBeat.mp3"))
                {
                    // The mirror's copy of DanceNight.bin is removed, so neither failing song has
                    // a note file anywhere.
                    File.Delete(Path.Combine(mirror.Songs, "DanceNight.bin"));
                    GameSession.StartAtHome(() =>
                    {
                        mirror.Point();
                        // SummerBeat.mp3 is saved as open so its row plays without an unlock.
                        PlayerPrefs.SetString("SummerBeat.mp3", "OPEN");
                    });
                    foreach (string song in new[] { "TrapHipHop.mp3", "DanceNight.mp3" })
                    {
                        Session.Run(1f);
                        Assert.True(Screens.Click("Row[" + song + "]/Button"));
                        // Each failing song must end in the download failed popup within ten
                        // seconds. Closing the popup returns to home for the next click.
                        Assert.True(Session.RunUntil(() => MessagePopup.instance != null, 10f), song + " opened");
                        Assert.Equal("Download failed. Please check your connection.", MessagePopup.instance.message.text);
                        Assert.True(Screens.Click("MessagePopup/Window/Close"));
                    }
                    // A complete song still opens after both failures.
                    GameSession.OpenSong("SummerBeat.mp3");
                }
            }
            finally
            {
                Application.dataPath = installed;
            }
        }

        [Fact]
        public void ANewerVersionOfADownloadedSongIsDownloadedAgain()
        {
            using (SongMirror mirror = new SongMirror("Remote.mp3"))
            {
                Action prepare = () =>
                {
                    mirror.Point();
                    // rc_Songs_MIDI sets the song list to Remote.mp3 at version 1.
                    PlayerPrefs.SetString("rc_Songs_MIDI", "{\"songs\":[{\"path\":\"Remote.mp3\",\"name\":\"Remote\",\"bmp\":120,\"type\":\"OPEN\",\"version\":1}]}");
                };
                string data = GameSession.StartAtHome(prepare);
                GameSession.OpenSong("Remote.mp3");
                Assert.Equal(1, CoreData.GetSongVersion("Remote.mp3"));
                // The first open downloads the audio and the note file, which is two requests.
                Assert.Equal(2, mirror.Requests.Length);

                // Saving vRemote.mp3 as 0 marks the stored copy as older than version 1, so the
                // next open downloads both files again.
                GameSession.StartAtHome(() => PlayerPrefs.SetInt("vRemote.mp3", 0), data);
                GameSession.OpenSong("Remote.mp3");
                Assert.Equal(4, mirror.Requests.Length);

                GameSession.StartAtHome(null, data);
                GameSession.OpenSong("Remote.mp3");
                // The stored version is now 1, so opening again makes no new request.
                Assert.Equal(4, mirror.Requests.Length);
            }
        }

        [Fact]
        public void ASongKeepsTheThemeItWasGiven()
        {
            // Without the holiday event every theme is in the shuffled list.
            GameSession.StartAtHome(() => PlayerPrefs.SetInt("rc_Enable_NoelEvent", 0));

            int theme = CoreData.GetSelectedTheme("DanceNight.mp3");
            // The chosen theme is saved under the song path followed by "selected_theme".
            Assert.Equal(theme, PlayerPrefs.GetInt("DanceNight.mp3selected_theme"));
            // Two calls give equal arrays, so the shuffled order holds within a run.
            Assert.Equal(CoreData.instance.GetThemeArray(), CoreData.instance.GetThemeArray());
        }

        [Fact]
        public void ARowsPreviewPlaysFromTheServerAndItsBoardOpens()
        {
            using (SongMirror mirror = new SongMirror("SummerBeat.mp3"))
            {
                GameSession.StartAtHome(() => mirror.Point());
                Session.Run(1f);

                // Play on a locked row's disk streams the preview from the mirror's Preview folder
                // through the home background player.
                Assert.True(Screens.Click("LockedRow[SummerBeat.mp3]/Disk/Play"));
                Assert.True(Session.RunUntil(() => HomeManager.instance.groundMusic.audioSource.isPlaying, 5f));
                Assert.Contains("songs/Preview/SummerBeat.mp3", mirror.Requests);
                // While the preview plays, the disk shows Pause.
                Assert.True(SongList.instance.items["SummerBeat.mp3"].transform.Find("Disk/Pause").gameObject.activeSelf);

                // Rank on an opened row opens the board titled with the song's name.
                Assert.True(Screens.Click("OpenedRow[TrapHipHop.mp3]/Rank"));
                Session.Run(0.5f);
                Assert.Equal("Trap Hip Hop", BoardManager.instance.titleText.text);
            }
        }
    }
}

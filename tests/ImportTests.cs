/*
 * Imports songs from device storage. The upload button, a permission explanation and a file
 * browser lead to an mp3, which is listed as a local row, saved to songlocal.csv and playable in
 * later runs. Each test builds its own storage folder, with Music holding one mp3 and a text file
 * beside an empty Photos folder, and points EXTERNAL_STORAGE at it. Which upload button shows, and
 * what it costs, follows the number of imports already saved and the diamond balance.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// A folder per instance, since xUnit builds a new instance for each test.
        /// </summary>
        readonly string storage = Path.Combine(Path.GetTempPath(), "game-tests", "storage-" + Guid.NewGuid().ToString("N"));
        readonly string song;

        public ImportTests()
        {
            Directory.CreateDirectory(Path.Combine(storage, "Music"));
            Directory.CreateDirectory(Path.Combine(storage, "Photos"));
            song = Path.Combine(storage, "Music", "My_Song.mp3");
            // The bundled mp3 is copied under a name with an underscore, which the browser shows
            // as "My Song".
            File.Copy(Path.Combine(AppContext.BaseDirectory, "assets", "TrapHipHop.mp3"), song);
            // A file that is not an mp3, which the browser leaves out of the Music listing.
            File.WriteAllText(Path.Combine(storage, "Music", "notes.txt"), "not a song");
            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", storage);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", null);
        }

        static string[] Rows()
        {
            // Returns the titles of every browser row in the scene, including the ".." row for
            // going up.
            return UnityEngine.Object.FindObjectsOfType<FileSelectorItem>().Select(i => i.title.text).ToArray();
        }

        static void ClickRow(string title)
        {
            Assert.True(Screens.Click("Row[" + title + "]/Button"));
            Session.Run(0.5f);
        }

        /// <summary>
        /// From home: the upload button, the permission explanation, then the browser.
        /// </summary>
        static void OpenBrowser(string button)
        {
            Session.Run(1f);
            Assert.True(Screens.Click("Content/" + button));
            Session.Run(0.5f);
            // The explanation is confirmed only when it is showing; otherwise the browser must
            // already be open.
            if (PermissionNeeded.instance != null && PermissionNeeded.instance.gameObject.activeSelf)
            {
                Assert.True(Screens.Click("PermissionNeeded/Window/Confirm"));
                Session.Run(0.5f);
            }
            Assert.True(FileSelector.instance != null && FileSelector.instance.gameObject.activeSelf, "no file browser");
        }

        [Fact]
        public void TheFreeImportBrowsesToAnMp3KeepsItOnTopAndItPlays()
        {
            string data = GameSession.StartAtHome();
            OpenBrowser("Button1");
            // The first import asks for storage permission once.
            Assert.Equal(1, AndroidPermissionsManager.RequestCount);

            // Leaving aside any ".." row, the top level lists just the two folders.
            Assert.Equal(new[] { "Music", "Photos" }, Rows().Where(r => r != "..").ToArray());
            ClickRow("Music");
            // Inside Music the mp3 appears by its title and the text file is not listed.
            Assert.Equal(new[] { "..", "My Song" }, Rows());
            ClickRow("My Song");

            Assert.True(RemoteFilesData.instance.IsLocalSong(song));
            Assert.Equal("LocalRow", SongList.instance.localItems[song].name.Replace("(Clone)", ""));
            string saved = File.ReadAllText(Path.Combine(data, "songlocal.csv"));
            Assert.Contains(Util.Base64Encode(song), saved);
            // The file stores the path Base64-encoded and not as plain text.
            Assert.DoesNotContain(song, saved);

            // A new run on the same save folder reads the import back from songlocal.csv.
            GameSession.StartAtHome(null, data);
            Assert.True(RemoteFilesData.instance.IsLocalSong(song));
            Session.Run(1f);
            Assert.True(Screens.Click("LocalRow[" + song + "]/Button"));
            GameSession.WaitForRound();
            Assert.Equal(song, Spawner.s.song.path);
        }
    
        /// <summary>
        /// Imported songs a device already holds, as the game saves them.
        /// </summary>
        void SaveImported(int count)
        {
            // This is the header the game writes. Each row below holds the path and name in
            // Base64, tempo 120, start 0, price 0, type OPEN and version 0.
            string csv = "Path,Name,BMP,StartTime,Diamonds,Type,MP3 version";
            for (int i = 0; i < count; i++)
            {
                string path = Path.Combine(storage, "Music", "Old" + i + ".mp3");
                File.Copy(song, path);
                csv += "\n" + Util.Base64Encode(path) + "," + Util.Base64Encode("Old " + i) + ",120,0,0,OPEN,0";
            }
            // Called inside prepare, so the file is on the device before the app reads it.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "songlocal.csv"), csv);
        }

        [Theory]
        [InlineData(0, 0, "Button1")]
        [InlineData(1, 100, "Button2")]
        [InlineData(2, 100, "Button3")]
        [InlineData(2, 49, "Button2")]
        public void TheUploadButtonOffersAFreeImportThenAVideoThenTheDiamondPrice(int imported, int diamonds, string button)
        {
            GameSession.StartAtHome(() =>
            {
                SaveImported(imported);
                PlayerPrefs.SetInt("diamonds", diamonds);
            });

            string[] shown = new[] { "Button1", "Button2", "Button3" }.Where(b => SongList.instance.container.Find(b).gameObject.activeSelf).ToArray();
            Assert.Equal(new[] { button }, shown);
            Assert.Equal(imported, SongList.instance.localItems.Count);
        }

        [Fact]
        public void ALaterImportIsPaidByAVideoThenByDiamonds()
        {
            GameSession.StartAtHome(() =>
            {
                SaveImported(1);
                PlayerPrefs.SetInt("diamonds", 60);
            });
            OpenBrowser("Button2");
            // Opening through Button2 plays one rewarded video and leaves the 60 diamonds
            // untouched.
            Assert.Equal(1, IronSourceStandIn.RewardedVideosWatched);
            ClickRow("Music");
            ClickRow("My Song");
            Assert.Equal(60, CoreData.instance.GetDiamonds());

            // A second file gives the browser something new to import after the first one.
            File.Copy(song, Path.Combine(storage, "Music", "Other.mp3"));
            Session.Run(1f);
            OpenBrowser("Button3");
            ClickRow("Music");
            ClickRow("Other");

            Assert.Equal(3, RemoteFilesData.instance.localSongList.Count);
            // There are now three local songs, and the diamond import took 50 of the 60 diamonds.
            Assert.Equal(10, CoreData.instance.GetDiamonds());
        }

        [Fact]
        public void SongDetailsRemoveAnImportedSong()
        {
            string data = GameSession.StartAtHome(() => SaveImported(2));
            string removed = Path.Combine(storage, "Music", "Old0.mp3");
            Session.Run(1f);

            Assert.True(Screens.Click("LocalRow[" + removed + "]/Details"));
            Session.Run(0.5f);
            Assert.True(Screens.Click("SongDetails/Window/Remove"));
            Session.Run(0.5f);

            Assert.False(RemoteFilesData.instance.IsLocalSong(removed));
            Assert.Single(SongList.instance.localItems);
            Assert.DoesNotContain(Util.Base64Encode(removed), File.ReadAllText(Path.Combine(data, "songlocal.csv")));
            // Removing takes the song out of the list and the saved file but leaves the mp3 on
            // disk.
            Assert.True(File.Exists(removed));
        }
    }
}

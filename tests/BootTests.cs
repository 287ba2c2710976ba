/*
 * Checks how a run starts: which home scene opens, which songs the bundled catalogue lists, how a
 * catalogue row with unreadable numbers is read, and how remote config values reach the game.
 * Tests that point GAME_REMOTE_CONFIG at a temporary JSON file have it read during start-up.
 * Dispose clears the variable after each test so no later test reads a leftover file.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BootTests : IDisposable
    {
        public void Dispose()
        {
            // xUnit calls Dispose after each test on that test's own instance, so this runs even
            // for tests that never set the variable.
            Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", null);
        }

        [Fact]
        public void LaterRunLoadsIntoHomeWithTheBundledSongs()
        {
            GameSession.StartAtHome();

            Assert.Equal("Home2", GameSession.Scene);
            Assert.True(RemoteCfg.loaded);
            // The keys come back in the order the catalogue lists them, so this assertion also
            // checks that order.
            Assert.Equal(new[] { "TrapHipHop.mp3", "DanceNight.mp3", "SummerBeat.mp3", "RainyRoad.mp3", "StarLight.mp3", "AlbumOne.mp3", "AlbumTwo.mp3" },
                SongList.instance.items.Keys.ToArray());
            Assert.Contains(Screens.Texts(), t => t.Key.EndsWith("LockedRow[SummerBeat.mp3]/Price") && t.Value == "100");
            Assert.True(IronSourceStandIn.Initialized);
        }

        [Fact]
        public void ACatalogueCellThatIsNoNumberTakesTheDefaultTempoAndPrice()
        {
            // The BMP cell is empty and the Diamonds cell reads "many". Neither parses, so the
            // song gets tempo 100 and price 50.
            Item song = CSVReader.GetConfig("Path,Name,BMP,Diamonds\nA.mp3,A,,many\n")["A.mp3"];

            Assert.Equal(100f, song.bmp);
            Assert.Equal(50, song.diamonds);
        }

        /// <summary>
        /// The values the remote config server answers with.
        /// </summary>
        static void RemoteConfig(string json)
        {
            // The "N" format gives 32 hex digits without dashes, so each call writes a new file of
            // its own.
            string config = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N") + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(config, json);
            Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", config);
        }

        [Fact]
        public void ANewPlayerGetsTheNewUserParams()
        {
            // No PlayCount is saved, so the player counts as new. Both keys named in NewUserParams
            // take the fetched values, one sent as a string and one as a number.
            RemoteConfig(@"{ ""NewUserParams"": ""DailyGift_Day3,Price_Upload_Song"", ""DailyGift_Day3"": ""90"", ""Price_Upload_Song"": 30 }");

            GameSession.Start();
            // Start does not wait for the home screen, so the test waits until the fetch has
            // finished before reading.
            Assert.True(Session.RunUntil(() => RemoteCfg.loaded));

            Assert.Equal("90", RemoteCfg.GetString(RemoteCfg.Key.DailyGift_Day3));
            Assert.Equal(30, RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song));
        }

        [Fact]
        public void FetchedValuesOverrideDefaultsAndStaySavedForOfflineRuns()
        {
            RemoteConfig(@"{
                ""Enable_NoelEvent"": 0,
                ""Price_Ball"": 75,
                ""BallSpeed"": 20.5,
                ""JumpHeight"": 9,
                ""PushNewSongDate"": ""soon"",
                ""NewUserParams"": ""JumpHeight"",
                ""Reborn_Settings"": { ""MaxReborn"": 2, ""Price"": ""10,20"" },
                ""Songs_MIDI"": ""{\""songs\"":[{\""path\"":\""Remote.mp3\"",\""name\"":\""Remote Song\"",\""bmp\"":120,\""type\"":\""OPEN\""}]}""
            }");

            string data = GameSession.StartAtHome();

            // The home scene is chosen at start, before the fetch answers.
            Assert.Equal("Home2", GameSession.Scene);
            Assert.Equal(75, RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball));
            Assert.Equal(20.5f, RemoteCfg.GetFloat(RemoteCfg.Key.BallSpeed));
            // JumpHeight is named in NewUserParams, but this run has PlayCount 1, so the fetched 9
            // is not applied and 5.3 is read.
            Assert.Equal(5.3f, RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight));
            // "soon" is no number, so the float read yields 2.
            Assert.Equal(2.0f, RemoteCfg.GetFloat(RemoteCfg.Key.PushNewSongDate));
            // The nested Reborn_Settings object is read as the separate keys Reborn_MaxReborn and
            // Reborn_Price.
            Assert.Equal(2, RemoteCfg.GetInt(RemoteCfg.Key.Reborn_MaxReborn));
            Assert.Equal("10,20", RemoteCfg.GetString(RemoteCfg.Key.Reborn_Price));
            // The song list from Songs_MIDI, a JSON string inside the JSON, replaces the bundled
            // catalogue.
            Assert.Equal(new[] { "Remote.mp3" }, SongList.instance.items.Keys.ToArray());

            Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", null);
            // This reuses the same save folder with no config file set, so the values saved from
            // the fetch above are read back.
            GameSession.StartAtHome(null, data);

            Assert.Equal(75, RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball));
            Assert.Equal("Home", GameSession.Scene);
            Assert.Equal(new[] { "Remote.mp3" }, SongList.instance.items.Keys.ToArray());
        }
    }
}

/*
 * Checks the home-screen popups and what their buttons store or trigger. Each test starts a fresh
 * home session, often seeding player preferences in the setup callback, then clicks by hierarchy
 * path and advances time with Session.Run or Session.Frame so animations and coroutines can
 * finish. Dispose clears the content-tool environment variable so a value set by one test does not
 * reach the next start. Several tests read the saved file or restart over the same data folder to
 * prove values reached disk.
 */
using System;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PopupTests : IDisposable
    {
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("GAME_CONTENT_TOOL", null);
        }

        /// <summary>
        /// Seeds the three values the rate popup is tested against: play count, best score on
        /// TrapHipHop.mp3, and RateLater.
        /// </summary>
        static void Played(int plays, int best, int rateLater = 0)
        {
            PlayerPrefs.SetInt("PlayCount", plays);
            PlayerPrefs.SetInt("bestscoreTrapHipHop.mp3", best);
            PlayerPrefs.SetInt("RateLater", rateLater);
        }

        static bool RateUsShown
        {
            get { return UnityEngine.Object.FindObjectOfType<RateUs>() != null; }
        }

        /// <summary>
        /// Rows: five plays are needed, and four fail. With RateLater 0 the best must be above 200:
        /// 200 fails and 201 opens. With RateLater 1, 250 stays closed while 301 opens. RateLater
        /// 99 keeps it closed even at 9 plays and 900.
        /// </summary>
        [Theory]
        [InlineData(5, 201, 0, true)]
        [InlineData(4, 500, 0, false)]
        [InlineData(5, 200, 0, false)]
        [InlineData(5, 250, 1, false)]
        [InlineData(5, 301, 1, true)]
        [InlineData(9, 900, 99, false)]
        public void RateUsOpensAfterEnoughPlaysWithAHighEnoughScore(int plays, int best, int rateLater, bool shown)
        {
            GameSession.StartAtHome(() => Played(plays, best, rateLater));
            // Gives the home screen half a second to decide and show the popup before checking.
            Session.Run(0.5f);

            Assert.Equal(shown, RateUsShown);
        }

        /// <summary>
        /// Rate and DontAsk both store 99, which keeps the popup closed in the theory above. Later
        /// stores 1, which raises the score it needs.
        /// </summary>
        [Theory]
        [InlineData("Rate", 99)]
        [InlineData("Later", 1)]
        [InlineData("DontAsk", 99)]
        public void RateUsButtonsRateLaterOrStopAsking(string button, int rateLater)
        {
            GameSession.StartAtHome(() => Played(5, 300));
            Session.Run(0.5f);

            Assert.True(Screens.Click("RateUs/Window/" + button));
            Session.Run(0.5f);

            Assert.Equal(rateLater, PlayerPrefs.GetInt("RateLater"));
            Assert.False(RateUsShown);
            // Only Rate opens the store page. The other buttons leave lastOpenedURL null.
            Assert.Equal(button == "Rate" ? "http://play.google.com/store/apps/details?id=com.example.rhythmball" : null, Application.lastOpenedURL);
        }

        [Theory]
        [InlineData("TipsButton", "Tips")]
        [InlineData("CreditButton", "Credit")]
        public void HomePopupsOpenAndClose(string button, string popup)
        {
            GameSession.StartAtHome();
            // The popup object is fetched before the click so its active flag can be checked both
            // after opening and after closing.
            GameObject shown = HomeManager.instance.transform.Find(popup).gameObject;
            Assert.True(Screens.Click(button));
            Session.Run(0.5f);
            Assert.True(shown.activeSelf);

            if (popup == "Credit")
            {
                // Any tap above the bottom strip closes the credits.
                Input.mousePosition = new Vector3(540, 960, 0);
                Input.SetMouseButton(true);
                Session.Frame();
                Input.SetMouseButton(false);
            }
            else
            {
                // Tips closes only through its own Close button.
                Assert.True(Screens.Click(popup + "/Window/Close"));
            }
            Session.Run(0.5f);
            Assert.False(shown.activeSelf);
        }

        [Fact]
        public void TheNoAdsPopupBuysTheNoAdsProduct()
        {
            GameSession.StartAtHome();
            Assert.True(Screens.Click("NoAdsButton"));
            Session.Run(0.5f);

            // Marks the next purchase as paid, so the Purchase click completes and sets isNoAds.
            UnityEngine.Purchasing.UnityPurchasing.PayNextPurchase();
            Assert.True(Screens.Click("AdsPurchase/Window/Purchase"));
            Session.Run(1f);

            Assert.True(Configuration.instance.isNoAds);
        }

        [Fact]
        public void QuittingFromTheExitPopupSavesAndQuits()
        {
            string data = GameSession.StartAtHome();
            CoreData.instance.SetDiamonds(7);
            Assert.True(Screens.Click("ExitButton"));
            Session.Run(0.5f);
            Assert.True(Screens.Click("ExitPopUp/Window/Quit"));

            // Reads the preference file directly rather than through PlayerPrefs, so this fails
            // unless Quit wrote the diamonds to disk before asking to quit.
            string saved = System.IO.File.ReadAllText(System.IO.Path.Combine(data, "playerprefs.json"));
            Assert.Equal(7, System.Text.Json.JsonDocument.Parse(saved).RootElement.GetProperty("ints").GetProperty("diamonds").GetInt32());

            Assert.True(Application.isQuitRequested);
        }

        [Fact]
        public void TwentyTwoHiddenTapsOnTheCreditsOpenDevInfoWhoseTogglesPersist()
        {
            GameSession.StartAtHome();
            Assert.True(Screens.Click("CreditButton"));
            Session.Run(0.5f);
            // Y of 10 is inside the bottom strip that the credits close comment excludes, so these
            // taps count instead of closing the credits.
            Input.mousePosition = new Vector3(540, 10, 0);
            // Each tap needs a press frame and a release frame. Twenty-two of them open DevInfo
            // and set IsAdmin to 1.
            for (int i = 0; i < 22; i++)
            {
                Input.SetMouseButton(true);
                Session.Frame();
                Input.SetMouseButton(false);
                Session.Frame();
            }
            Session.Run(0.5f);
            Assert.NotNull(DevInfo.instance);
            Assert.Equal(1, PlayerPrefs.GetInt("IsAdmin"));
            Assert.Equal("local-app-key", DevInfo.instance.transform.Find("Window/Ironsource/Value").GetComponent<Text>().text);

            Assert.True(Screens.Click("Menu/DebugMode/Enable"));
            Assert.True(Screens.Click("Menu/AutoPlay/Enable"));
            Assert.True(Screens.Click("Menu/Superpowered/Disable"));
            // Option 3 of the Theme picker is stored and read back as theme 2 for TrapHipHop.mp3.
            Assert.True(Screens.Pick("Theme", 3));
            Session.Run(0.5f);
            Assert.Equal(1000, CoreData.instance.GetDiamonds());
            Assert.True(DevInfo.instance.transform.Find("Window/Menu/DebugMode/Disable").gameObject.activeSelf);
            Assert.Equal(2, CoreData.GetSelectedTheme("TrapHipHop.mp3"));

            // Saves before restarting, because the restart reads its preferences from
            // persistentDataPath.
            PlayerPrefs.Save();
            GameSession.StartAtHome(null, Application.persistentDataPath);
            Assert.True(Configuration.instance.isDebug);
            Assert.True(Configuration.instance.isAutoPlay);
            Assert.False(Configuration.instance.isSuperpowered);
            Assert.Equal(2, Configuration.instance.forceTheme);
        }

        [Fact]
        public void DevInfoResetWipesTheSaveAndStartsFromTheInitScene()
        {
            // Seeds 300 diamonds and the admin flag so the reset can be seen clearing both. A
            // fresh save holds 15 diamonds.
            GameSession.StartAtHome(() =>
            {
                PlayerPrefs.SetInt("diamonds", 300);
                PlayerPrefs.SetInt("IsAdmin", 1);
            });
            Util.ShowPopUp("DevInfo");
            Session.Run(0.5f);

            Assert.True(Screens.Click("DevInfo/Window/Reset"));
            Session.Frame();
            Assert.Equal("Init", GameSession.Scene);
            Assert.Equal(15, CoreData.instance.GetDiamonds());
            Assert.Equal(0, PlayerPrefs.GetInt("IsAdmin"));
        }

        [Fact]
        public void TheContentToolListsItsSongsInstead()
        {
            // Writes a one-song list to a temp JSON file, which the game finds through
            // GAME_CONTENT_TOOL.
            string list = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N") + ".json");
            System.IO.File.WriteAllText(list, "[{\"songName\":\"Tool Song\",\"singer\":\"Band\",\"urlSong\":\"http://127.0.0.1:9/tool song.mp3\",\"urlContent\":\"\",\"lastUpdated\":\"2026-01-01\"}]");
            Environment.SetEnvironmentVariable("GAME_CONTENT_TOOL", list);
            GameSession.StartAtHome(() => PlayerPrefs.SetInt("IsAdmin", 1));
            Util.ShowPopUp("DevInfo");
            Session.Run(0.5f);

            Assert.True(Screens.Click("Menu/ContentTool/Enable"));
            Session.Run(0.5f);

            // With the tool on, only its songs stay listed. They are keyed by position as "1.mp3"
            // and named "1. Tool Song", the built-in TrapHipHop row is removed, and the space in
            // the URL is escaped as %20.
            Assert.Equal(new[] { "1.mp3" }, RemoteFilesData.instance.songList.Keys.ToArray());
            Assert.True(SongList.instance.items["1.mp3"] != null);
            Assert.True(SongList.instance.items["TrapHipHop.mp3"] == null);
            Assert.Equal("1. Tool Song", RemoteFilesData.instance.songList["1.mp3"].name);
            Assert.Equal("http://127.0.0.1:9/tool%20song.mp3", RemoteFilesData.instance.songList["1.mp3"].fullPath);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void TheMessagePopupClosesIntoWhatItWasSetFor(int setFunc)
        {
            GameSession.StartAtHome();
            GameSession.OpenSong("TrapHipHop.mp3");
            Util.ShowMessage("Something happened", setFunc);
            Session.Run(0.5f);
            Assert.Equal("Something happened", MessagePopup.instance.message.text);

            Assert.True(Screens.Click("MessagePopup/Window/Close"));
            Session.Run(2f);

            // setFunc 1 closes into Home2, while 0 and 2 stay in Theme0. Only 2 leaves the
            // game-over panel showing.
            Assert.Equal(setFunc == 1 ? "Home2" : "Theme0", GameSession.Scene);
            Assert.Equal(setFunc == 2, setFunc != 1 && UIController.ui.gameover.activeSelf);
        }

        [Fact]
        public void ATriedPushSongOffersItsUnlockOnTheWayHome()
        {
            using (SongMirror mirror = new SongMirror("NewWave.mp3"))
            {
                GameSession.StartAtHome(() =>
                {
                    mirror.Point();
                    // Three days since first open is enough for the NewWave.mp3 push row to show
                    // within the next second.
                    PlayerPrefs.SetString("first_open_time", DateTime.Now.AddDays(-3).ToString());
                });
                Session.Run(1f);
                Assert.True(Screens.Click("PushRow[NewWave.mp3]/Button"));
                GameSession.WaitForRound();

                Util.GoToHome();
                // Polls for up to five seconds, since the unlock offer comes only on the way home
                // after the tried song.
                Assert.True(Session.RunUntil(() => UnityEngine.Object.FindObjectOfType<UnlockPushSong>() != null, 5f));
                Assert.True(Screens.Click("UnlockPushSong/Window/Unlock"));
                Session.Run(1f);

                Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("NewWave.mp3", "HIDE"));
            }
        }

        [Fact]
        public void WithSoundOffTheEffectsAreSilent()
        {
            GameSession.StartAtHome();
            // Sound playback shows up as recorded AndroidJavaObject calls. Clearing first leaves
            // only the calls from the button sound.
            AndroidJavaObject.calls.Clear();
            SoundManager.instance.PlayGameButton();
            Assert.Contains(AndroidJavaObject.calls, c => c.method == "play");

            // A sound preference of 0 turns effects off, so no play call is recorded.
            GameSession.StartAtHome(() => PlayerPrefs.SetInt("sound", 0));
            AndroidJavaObject.calls.Clear();
            SoundManager.instance.PlayGameButton();
            Assert.DoesNotContain(AndroidJavaObject.calls, c => c.method == "play");
        }

        [Fact]
        public void TheNotificationsMenuOpensWithItsItemsAndCloses()
        {
            GameSession.StartAtHome();
            Assert.True(Screens.Click("HomeCanvas/MoreButton"));
            Session.Frame();
            // The open menu lists Language, then Credits. A second click on More closes it and
            // removes every MenuPopup text.
            Assert.Equal(new[] { "Language", "Credits" }, Screens.Texts().Where(t => t.Key.Contains("MenuPopup")).Select(t => t.Value));

            Assert.True(Screens.Click("MenuPopup/MenuItem[Credits]"));
            Session.Run(0.5f);
            Assert.True(HomeManager.instance.transform.Find("Credit").gameObject.activeSelf);

            Assert.True(Screens.Click("HomeCanvas/MoreButton"));
            Session.Frame();
            Assert.DoesNotContain(Screens.Texts(), t => t.Key.Contains("MenuPopup"));
        }

        [Fact]
        public void OnceASongIsPushedAnotherHiddenSongRestartsTheReminder()
        {
            DateTime pushed = DateTime.Now.AddDays(-3);
            GameSession.StartAtHome(() =>
            {
                // Seeds two hidden songs, A and B, and an open song, C. Three days after first
                // open, A is stored as "PUSH" and B stays hidden. Reminder slot 5 fires in 2 ×
                // 86400 = 172800 seconds, and first_open_time moves past pushed plus one day,
                // restarting the count for B.
                PlayerPrefs.SetString("rc_Songs_MIDI", "{\"songs\":[{\"path\":\"A.mp3\",\"name\":\"A\",\"type\":\"HIDE\"},{\"path\":\"B.mp3\",\"name\":\"B\",\"type\":\"HIDE\"},{\"path\":\"C.mp3\",\"name\":\"C\",\"type\":\"OPEN\"}]}");
                PlayerPrefs.SetString("first_open_time", pushed.ToString());
                UTNotifications.Manager.Instance.Scheduled.Clear();
            });

            Assert.Equal("PUSH", PlayerPrefs.GetString("A.mp3"));
            Assert.Equal(SONGTYPE.HIDE, CoreData.GetSongType("B.mp3", "HIDE"));
            Assert.Equal(2 * 86400, UTNotifications.Manager.Instance.Scheduled[5].triggerInSeconds);
            Assert.True(DateTime.Parse(PlayerPrefs.GetString("first_open_time")) > pushed.AddDays(1));
        }

        [Fact]
        public void AnalyticsReachAppsFlyerUnderItsKeyNames()
        {
            // Cleared before the start, so the first-open and session events found are this
            // session's own.
            AppsFlyer.Events.Clear();
            GameSession.StartAtHome();
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.GETDIAMOND);
            Session.Run(0.5f);

            string[] events;
            // Copies the keys while holding the list's own lock, then checks the copy.
            lock (AppsFlyer.Events) events = AppsFlyer.Events.Select(e => e.Key).ToArray();
            Assert.Contains("new_firstopen", events);
            // Sent once the catalogue is known: its two open songs make level 1.
            Assert.Contains("new_lvup_1", events);
            Assert.Contains("new_session_1", events);
            Assert.Contains("video_ads", events);
            Assert.Contains("video_ads_1", events);
        }
    }
}

/*
 * Drives the home screen through language changes and checks the text shown on the shop button.
 * The first test picks Vietnamese from the language list, then starts again over the data folder
 * returned by the first start, so the choice must survive a restart. The second test sets the
 * device language and an optional saved choice before start. The third serves a language file from
 * a local song server, then checks the stored version and, after a restart over the same data, the
 * label.
 */
using System;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LanguageTests
    {
        /// <summary>
        /// Reads the visible label under the home screen's top bar, so tests compare what the
        /// player sees rather than a configuration value.
        /// </summary>
        static string ShopLabel
        {
            get { return HomeManager.instance.transform.Find("TopBar/Shop/Text").GetComponent<Text>().text; }
        }

        [Fact]
        public void TheChosenLanguageChangesEveryTextAndIsKeptForTheNextStart()
        {
            string data = GameSession.StartAtHome();
            Assert.Equal("Shop", ShopLabel);
            Assert.True(Screens.Click("LanguageButton"));
            Session.Run(0.5f);
            // The list opens with English marked active, which is the starting point for the
            // switch below.
            Assert.True(LanguageSelection.instance.langContainer.transform.Find("English/Active") != null);

            Assert.True(Screens.Click("Languages/Vietnamese"));
            // One frame lets the new language reach the labels on screen.
            Session.Frame();

            Assert.Equal("Cửa hàng", ShopLabel);
            Assert.Equal("Vietnamese", Configuration.GetLanguageID());

            // Passing data back in keeps the saved preferences, so the label still being
            // Vietnamese shows the choice was stored.
            GameSession.StartAtHome(null, data);
            Assert.Equal("Cửa hàng", ShopLabel);
        }

        /// <summary>
        /// Rows: no saved choice on a Vietnamese device gives Vietnamese; a French device ends on
        /// English "Shop"; a saved Vietnamese beats an English device; a saved German on a
        /// Vietnamese device still ends on the Vietnamese text.
        /// </summary>
        [Theory]
        [InlineData(null, SystemLanguage.Vietnamese, "Cửa hàng")]
        [InlineData(null, SystemLanguage.French, "Shop")]
        [InlineData("Vietnamese", SystemLanguage.English, "Cửa hàng")]
        [InlineData("German", SystemLanguage.Vietnamese, "Cửa hàng")]
        public void ThePlayersChoiceComesFirstThenTheDevicesLanguageThenEnglish(string saved, SystemLanguage device, string shop)
        {
            GameSession.StartAtHome(() =>
            {
                Application.systemLanguage = device;
                if (saved != null)
                {
                    Configuration.SetLanguageID(saved);
                }
            });

            Assert.Equal(shop, ShopLabel);
        }

        [Theory]
        [InlineData("Key,English\nSHOP,Store\n", "Store", "3.0")]
        [InlineData("Key,Deutsch\nSHOP,Laden\n", "Shop", "2.0")]
        public void ANewerRemoteLanguageFileReplacesTheBundledOneOnlyWhenItParses(string file, string shop, string version)
        {
            // A fresh folder per run keeps each served file apart from other runs.
            string root = Path.Combine(Path.GetTempPath(), "game-tests", "lang-" + Guid.NewGuid().ToString("N"));
            using (StandIns.SongServer server = new StandIns.SongServer(root))
            {
                Directory.CreateDirectory(root);
                File.WriteAllText(Path.Combine(root, "localization.csv"), file);
                string data = GameSession.StartAtHome(() =>
                {
                    PlayerPrefs.SetString("rc_RootPath", server.Url);
                    // The remote version offered is 3.0. The first row parses with an English
                    // column, so the version becomes 3.0 and the label "Store"; the second has
                    // only a Deutsch column, so the version ends at 2.0 and the label stays
                    // "Shop".
                    PlayerPrefs.SetString("rc_LanguageVersion", "3.0");
                });
                Session.Run(1f);

                Assert.Equal(version, Configuration.GetLanguageVersion());
                GameSession.StartAtHome(null, data);
                Assert.Equal(shop, ShopLabel);
            }
        }
    }
}

/*
 * Builds the home screen under one canvas that carries the HomeManager. Build calls the helper
 * builders and stores what they return in HomeManager fields, or uses it as the target of buttons.
 * Most panels and popups start inactive, and their opener button's persistent listener calls
 * SetActive(true) on them. Each panel must therefore exist before the button that targets it.
 * Unity UI draws later siblings over earlier ones, so panels built after the top bar render above
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The home screen: top bar, song list with its row templates and upload buttons, ball list,
    /// background music and the tips screen. Home2 (the Noel event) has the same layout.
    /// </summary>
    public static class HomeScene
    {
        public static void Build()
        {
            // The canvas is the parent of everything below. The HomeManager added to it is the
            // component the rest of Build fills in.
            GameObject canvas = Make.Ui("HomeCanvas");
            canvas.Add<Canvas>();
            HomeManager home = canvas.Add<HomeManager>();

            BuildTopBar(canvas);
            SongList songs = BuildSongList(canvas);
            // HomeManager.home holds the song list's GameObject, not the SongList component.
            home.home = songs.gameObject;

            // The ball list starts hidden. Only BallsButton, created further down, shows it.
            GameObject balls = Make.Ui("BallList", canvas, false);
            BallList ballList = balls.Add<BallList>();
            ballList.ballContainer = Make.Ui("Container", balls);
            // The number of ball buttons comes from InitScene.BallCount, which also sizes the
            // trail gradient array, so there is one button per gradient. Each button passes its
            // index to Ball_Click; for example, Ball3 passes 3.
            for (int i = 0; i < InitScene.BallCount; i++)
            {
                GameObject ball = Make.Button("Ball" + i, ballList.ballContainer, ballList, "Ball_Click", i).gameObject;
                Make.Image("Picture", ball).sprite = new Sprite();
            }
            home.ballList = ballList;

            // The target is null, so Make.Button adds no click listener to this button.
            home.videoDiamondButton = Make.Button("VideoDiamondButton", canvas, null, null).gameObject;
            GameObject music = Make.Go("GroundMusic", canvas.transform);
            home.groundMusic = music.Add<GroundMusic>();
            home.groundMusic.audioSource = music.Add<AudioSource>();

            // Each opener button passes true to SetActive on a panel that was built inactive. The
            // builders run inline so the button has its target.
            Make.Button("BallsButton", canvas, balls, "SetActive", true);
            Make.Button("AchievementsButton", canvas, BuildAchievements(canvas), "SetActive", true);
            Make.Button("DailyGiftButton", canvas, BuildDailyGift(canvas), "SetActive", true);
            // The language popup is kept in a variable because both LanguageButton and the
            // notifications menu open it.
            GameObject languages = BuildLanguages(canvas);
            Make.Button("LanguageButton", canvas, languages, "SetActive", true);
            // The callback assigns the Credit popup's versionText to a new text under the window
            // it is given.
            GameObject credit = Popups.Scene<Credit>("Credit", canvas, (popup, window) =>
                popup.versionText = Make.Text("Version", window));
            Make.Button("CreditButton", canvas, credit, "SetActive", true);
            Make.Button("ExitButton", canvas, Popups.Scene<ExitPopUp>("ExitPopUp", canvas, (popup, window) =>
            {
                Make.Button("Quit", window, popup, "QuitApplication");
                Make.Button("Close", window, popup, "Close");
            }), "SetActive", true);
            Make.Button("NoAdsButton", canvas, Popups.Scene<AdsPurchase>("AdsPurchase", canvas, (popup, window) =>
            {
                Make.Button("Purchase", window, popup, "PurchaseButton");
                Make.Button("Close", window, popup, "Close");
            }), "SetActive", true);
            // The tips button passes 1 to HomeManager.ShowTips.
            Make.Button("TipsButton", canvas, home, "ShowTips", 1);
            // This call must come after the languages and credit objects exist, because the menu
            // items capture both.
            BuildNotificationsMenu(canvas, languages, credit);

            GameObject tipsObject = Make.Ui("Tips", canvas, false);
            Tips tips = tipsObject.Add<Tips>();
            GameObject window = Make.Ui("Window", tipsObject);
            // These titles are fixed English strings with no LocalizedText, unlike the Shop label.
            tips.title1 = Make.Text("Title1", window, "Hold and drag to steer the ball").gameObject;
            tips.title2 = Make.Text("Title2", window, "Downloading the song...").gameObject;
            tips.closeBtn = Make.Button("Close", window, tips, "Close").gameObject;
            home.tips = tips;
        }

        /// <summary>
        /// The achievements panel: the sign-in and share tasks, then one row per achievement.
        /// </summary>
        static GameObject BuildAchievements(GameObject canvas)
        {
            GameObject panel = Make.Ui("Achievements", canvas, false);
            Achievements achievements = panel.Add<Achievements>();
            // Scroll returns the content object, so container is the content's RectTransform,
            // where the rows live.
            GameObject content = Make.Scroll(panel);
            achievements.container = content.GetComponent<RectTransform>();
            // The three fixed rows come first. The Item row uses NONE and is hidden at once, so it
            // never shows as a row of its own.
            AchievementRow("FBLogin", content, AchievementType.LOGIN_1ST);
            AchievementRow("FBShare", content, AchievementType.FB_SHARE);
            AchievementRow("TwitterShare", content, AchievementType.TWITTER_SHARE);
            achievements.item = AchievementRow("Item", content, AchievementType.NONE);
            achievements.item.SetActive(false);
            Make.Button("Close", panel, achievements, "Close");
            return panel;
        }

        static GameObject AchievementRow(string name, GameObject parent, AchievementType type)
        {
            GameObject row = Make.Ui(name, parent);
            AchievementItem item = row.Add<AchievementItem>();
            item.obj = new AchievementObj { type = type };
            item.titleText = Make.Text("Title", row);
            item.subText = Make.Text("Sub", row);
            item.diamondText = Make.Text("Text", Make.Ui("Diamond", row));
            item.icon = Make.Image("Icon", row);
            item.statusIcon = Make.Image("Status", row);
            // Progress icon and text are children of the status icon, so deactivating the status
            // object also hides them.
            item.progressIcon = Make.Image("Progress", item.statusIcon.gameObject);
            item.progressText = Make.Text("ProgressText", item.statusIcon.gameObject);
            // The Claim button starts inactive, with no argument for its listener.
            item.claimBtn = Make.Button("Claim", row, item, "Claim", null, false).gameObject;
            item.diamondClaimText = Make.Text("Text", item.claimBtn);
            // NONE rows get no Do button and no localization. Other rows use the enum name as the
            // key; for example, FB_SHARE looks up "FB_SHARE".
            if (type != AchievementType.NONE)
            {
                Make.Button("Do", row, item, "Claim");
                item.titleText.gameObject.Add<LocalizedText>().key = type.ToString();
            }
            return row;
        }

        /// <summary>
        /// The notifications sample's menu button: a popup listing menu items, each with its action.
        /// </summary>
        static void BuildNotificationsMenu(GameObject canvas, GameObject languages, GameObject credit)
        {
            // The path is null, so the prefab is only returned and not registered under any path.
            GameObject itemPrefab = Make.Asset(null, () =>
            {
                GameObject item = Make.Ui("MenuItem");
                item.Add<Image>();
                item.Add<Button>();
                Make.Text("Text", item);
                item.Add<UTNotifications.ButtonHelper>();
                return item;
            });
            // The popup prefab refers to the item prefab, so it must be built second.
            GameObject popupPrefab = Make.Asset(null, () =>
            {
                GameObject popup = Make.Ui("MenuPopup");
                popup.Add<UTNotifications.Popup>().ItemPrefab = itemPrefab;
                return popup;
            });
            GameObject button = Make.Ui("MoreButton", canvas);
            button.Add<Image>();
            Make.Text("Text", button, "...");
            UTNotifications.MoreButton more = button.Add<UTNotifications.MoreButton>();
            more.PopupPrefab = popupPrefab;
            // The two menu actions only activate the language and credit popups that were passed
            // in.
            more.MenuItems = new[]
            {
                new UTNotifications.MoreButton.PopupMenuItem("Language", () => languages.SetActive(true)),
                new UTNotifications.MoreButton.PopupMenuItem("Credits", () => credit.SetActive(true))
            };
        }

        /// <summary>
        /// The language popup: one button per language of the file, named as the file names it.
        /// </summary>
        static GameObject BuildLanguages(GameObject canvas)
        {
            GameObject root = Make.Ui("LanguageSelection", canvas, false);
            LanguageSelection languages = root.Add<LanguageSelection>();
            GameObject window = Make.Ui("Window", root);
            languages.langContainer = Make.Ui("Languages", window);
            // The language list is fixed here. Each button has a null target and therefore no
            // listener; its child LangText shows the language name.
            foreach (string language in new[] { "English", "Vietnamese" })
            {
                Make.Text("LangText", Make.Button(language, languages.langContainer, null, null).gameObject, language);
            }
            languages.langActive = Make.Ui("Active", window);
            Make.Button("Close", window, languages, "Close");
            return root;
        }

        /// <summary>
        /// The daily gift popup: five days, the claim button and the previews of a won ball or song.
        /// </summary>
        static GameObject BuildDailyGift(GameObject canvas)
        {
            GameObject root = Make.Ui("DailyGift", canvas, false);
            DailyGift gift = root.Add<DailyGift>();
            GameObject window = Make.Ui("Window", root);
            // The array size and the loop count must match. Index i gets the name Day(i+1), so
            // days[0] is "Day1".
            gift.days = new Image[5];
            for (int i = 0; i < 5; i++)
            {
                gift.days[i] = Make.Image("Day" + (i + 1), window);
                // Each day holds an Item with Ball, Song and Diamond/Text children under it.
                GameObject item = Make.Ui("Item", gift.days[i].gameObject);
                Make.Ui("Ball", item);
                Make.Ui("Song", item);
                Make.Text("Text", Make.Ui("Diamond", item));
            }
            gift.receivedSprite = new Sprite();
            // The diamond effect starts hidden.
            gift.diamonEffect = Make.Ui("Effect", window, false);
            GameObject buttons = Make.Ui("Buttons", window);
            gift.claimBtn = Make.Button("Claim", buttons, gift, "Claim").gameObject;
            Make.Button("Close", buttons, gift, "Close");
            gift.countDownText = Make.Text("CountDown", window);
            // Both previews are unregistered assets, each with a ParticleSystem on a child named
            // Effect.
            gift.ballPreview = Make.Asset(null, () =>
            {
                GameObject ball = Make.Ui("BallPreview");
                ball.Add<Image>();
                Make.Go("Effect", ball.transform).Add<ParticleSystem>();
                return ball;
            });
            gift.songPreview = Make.Asset(null, () =>
            {
                GameObject song = Make.Ui("SongPreview");
                Make.Go("Effect", song.transform).Add<ParticleSystem>();
                Make.Text("Text", song);
                return song;
            });
            return root;
        }

        /// <summary>
        /// The bar over both home and theme screens: diamonds, the round's score, shop buttons.
        /// </summary>
        public static void BuildTopBar(GameObject canvas)
        {
            GameObject bar = Make.Ui("TopBar", canvas);
            TopBar top = bar.Add<TopBar>();
            top.diamondContainer = Make.Ui("Diamonds", bar);
            // The field name diamiondText is spelled as the TopBar component declares it.
            top.diamiondText = Make.Text("Text", top.diamondContainer, "0");
            // The plus text starts empty and hidden, with its own Animation for the gain display.
            top.diamondPlusText = Make.Text("Plus", top.diamondContainer, "", false);
            top.diamondPlusAnim = top.diamondPlusText.gameObject.Add<Animation>();
            // The score block starts hidden, while the high-score animation object is active.
            GameObject score = Make.Ui("Score", bar, false);
            top.scoreTextWhite = Make.Text("White", score, "0");
            top.scoreTextBlack = Make.Text("Black", score, "0");
            top.scorePlusAnim = score.Add<Animation>();
            top.highScoreAnim = Make.Ui("HighScore", bar).Add<Animation>();
            // The Shop button's child label is localized with the key SHOP.
            Make.Text("Text", Make.Button("Shop", bar, top, "ShowShop").gameObject, "Shop").gameObject.Add<LocalizedText>().key = "SHOP";
            Make.Button("FreeVideo", bar, top, "ShowFreeVideo");
            Make.Button("LeaderBoard", bar, top, "ShowLeaderBoard");
        }

        static SongList BuildSongList(GameObject canvas)
        {
            GameObject root = Make.Ui("SongList", canvas);
            SongList list = root.Add<SongList>();
            GameObject content = Make.Scroll(root);
            list.container = content.GetComponent<RectTransform>();
            // Scroll made the content a child of ScrollView, so the content's parent is the object
            // holding the ScrollRect. Its value changes call SongList.ScrollChange.
            content.transform.parent.GetComponent<ScrollRect>().onValueChanged.AddPersistentListener(list, "ScrollChange");
            list.stBgs = new[] { new Sprite(), new Sprite() };

            // The album row is a PAY type that calls ShopPayPackage and has no Rank button. It and
            // the opened row are both anchored at y -60.
            list.stAlbumItem = Row("AlbumRow", content, SONGTYPE.PAY, "ShopPayPackage", false);
            list.stAlbumItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -60);
            list.openedItem = Row("OpenedRow", content, SONGTYPE.OPEN, "ItemClick");
            list.openedItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -60);
            list.lockedItem = Row("LockedRow", content, SONGTYPE.LOCK, "ItemClick");
            list.videoItem = Row("VideoRow", content, SONGTYPE.VIDEO, "ItemClick");
            list.pushItem = Row("PushRow", content, SONGTYPE.PUSH, "ItemClick");
            list.payItem = Row("PayRow", content, SONGTYPE.PAY, "ShopPaySingle");
            // The local row is of type OPEN with no board. It adds a Details button that calls its
            // own SongItem.
            list.localItem = Row("LocalRow", content, SONGTYPE.OPEN, "ItemClick", false);
            Make.Button("Details", list.localItem, list.localItem.GetComponent<SongItem>(), "ShowDetails_Click");

            // The three upload buttons start hidden and pass 1, 2 and 3 to UploadButton_Click.
            Make.Button("Button1", content, list, "UploadButton_Click", 1, false);
            Make.Button("Button2", content, list, "UploadButton_Click", 2, false);
            GameObject button3 = Make.Button("Button3", content, list, "UploadButton_Click", 3, false).gameObject;
            Make.Text("Text", Make.Ui("Icon", button3));

            // UpButton sits under the root, not the content, so it stays put while rows scroll. It
            // starts hidden.
            list.upButton = Make.Button("UpButton", root, list, "ScrollToTop", null, false).gameObject;
            return list;
        }

        /// <summary>
        /// A row template, inactive in the list content; SongList places copies of it. Rows of a
        /// song with a board (not the album or an imported song) have its Rank button.
        /// </summary>
        static GameObject Row(string name, GameObject content, SONGTYPE type, string click, bool board = true)
        {
            // Templates are built inactive inside the content itself.
            GameObject row = Make.Ui(name, content, false);
            row.Add<Image>();
            SongItem item = row.Add<SongItem>();
            item.type = type;
            item.nameText = Make.Text("Name", row);
            item.bestScoreText = Make.Text("BestScore", row, "--");
            item.priceText = Make.Text("Price", row);
            if (board)
            {
                item.rankPanel = Make.Button("Rank", row, item, "ShowBoard").gameObject;
                Make.Text("Text", item.rankPanel, "--");
            }
            // All three stars start hidden.
            item.star1 = Make.Image("Star1", row, false).gameObject;
            item.star2 = Make.Image("Star2", row, false).gameObject;
            item.star3 = Make.Image("Star3", row, false).gameObject;
            GameObject disk = Make.Ui("Disk", row);
            item.diskAnim = Make.Ui("Anim", disk).Add<Animation>();
            // Play and Pause both call ItemPlaySong. Pause and Loading start hidden.
            Make.Button("Play", disk, item, "ItemPlaySong");
            Make.Button("Pause", disk, item, "ItemPlaySong", null, false);
            Make.Ui("Loading", disk, false);
            // The main row button calls the method named by click, which differs per template,
            // such as ShopPaySingle for the pay row.
            Make.Button("Button", row, item, click);
            // Only PUSH rows get the hidden TryButton and VideoButton, both wired to ItemClick.
            if (type == SONGTYPE.PUSH)
            {
                Make.Button("TryButton", row, item, "ItemClick", null, false);
                Make.Button("VideoButton", row, item, "ItemClick", null, false);
            }
            return row;
        }
    }
}

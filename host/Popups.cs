/*
 * Builds the popup hierarchies the game loads by name. Register passes each popup's name and a
 * build step to Popup, which hands Make.Asset the path Prefabs/name and a builder that calls
 * Layout. Layout makes a root carrying the popup component and a Background image, then gives the
 * build step a Window child to fill with texts and buttons, storing some of them in the
 * component's fields. Scene runs the same Layout under a given parent, hidden. GiftItem and
 * BoardRow build row objects, some of them hidden templates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The popup prefabs Util.ShowPopUp loads from Resources/Prefabs.
    /// </summary>
    public static class Popups
    {
        /// <summary>
        /// Children and handlers are named only by strings here, so the compiler does not check
        /// them against the components' members.
        /// </summary>
        public static void Register()
        {
            // Each build step gets the new popup component and its Window child; objects added to
            // popup.gameObject instead sit on the root beside Window.
            Popup<MessagePopup>("MessagePopup", (popup, window) =>
            {
                popup.message = Make.Text("Message", window);
                Make.Button("Close", window, popup, "Close");
            });
            Popup<NeedDiamonds>("NeedDiamonds", (popup, window) =>
            {
                popup.title = Make.Text("Title", window);
                Make.Button("Video", window, popup, "Video_Click");
                Make.Button("Close", window, popup, "Close");
            });
            Popup<RateUs>("RateUs", (popup, window) =>
            {
                // The title text is fixed here and not stored in any field of the popup.
                Make.Text("Title", window, "Enjoying the game? Rate us!");
                Make.Button("Rate", window, popup, "Rate");
                Make.Button("Later", window, popup, "RateLater");
                Make.Button("DontAsk", window, popup, "DontAsk");
            });
            Popup<UnlockPushSong>("UnlockPushSong", (popup, window) =>
            {
                popup.title = Make.Text("Title", window);
                Make.Button("Unlock", window, popup, "Unlock_Click");
                Make.Button("Cancel", window, popup, "Cancel");
            });
            Popup<Shop>("Shop", (shop, window) =>
            {
                shop.title = Make.Text("Title", window, "Shop");
                // Indexed by package number: the loop reads entries 1 to 5, so entry 0 is never
                // read and package 1, No ads, shows an empty amount; for i = 3 the row shows
                // Diamonds and +1200.
                string[] amounts = { "", "", "+500", "+1200", "+2500", "+6000" };
                Make.Ui("Package0", window);
                for (int i = 1; i <= 5; i++)
                {
                    GameObject package = Make.Ui("Package" + i, window);
                    // The Price text, starting as ?, sits under the package's Btn button, which
                    // names PurchasePackage with the package number i as its extra argument.
                    Make.Text("Price", Make.Button("Btn", package, shop, "PurchasePackage", i).gameObject, "?");
                    Make.Text("Title", package, i == 1 ? "No ads" : "Diamonds");
                    Make.Text("Text", package, amounts[i]);
                    Make.Text("Text", Make.Ui("Label", package, false));
                }
                Make.Button("Close", window, shop, "Close");
            });
            Popup<FreeVideo>("FreeVideo", (gifts, window) =>
            {
                gifts.ballSprite = new Sprite();
                gifts.diamondSprite = new Sprite();
                gifts.musicSprite = new Sprite();
                // The scroll list hangs off the root, not Window, and its content object becomes
                // the container that the gift rows below are added to.
                GameObject content = Make.Scroll(gifts.gameObject);
                gifts.container = content.GetComponent<RectTransform>();
                // The hourly row is built shown and gets the GIFT shake; the Item row below is
                // built hidden, as the video-gift template.
                FreeVideoItem hourly = GiftItem("Gift", content, true);
                hourly.gameObject.Add<ItweenShakeEffect>().type = ItweenShakeEffect.ShakeType.GIFT;
                gifts.buttonVideoDiamond = Make.Button("FreeDiamond", content, null, null).gameObject;
                gifts.button = GiftItem("Item", content, false).gameObject;
                Make.Button("Close", window, gifts, "Close");
            });
            Popup<SongDetails>("SongDetails", (popup, window) =>
            {
                popup.title = Make.Text("Title", window);
                Make.Button("Remove", window, popup, "Remove");
                Make.Button("Close", window, popup, "Close");
            });
            Popup<PermissionNeeded>("PermissionNeeded", (popup, window) =>
            {
                Make.Text("Text", window, "The game needs to read your music to import songs.");
                Make.Button("Confirm", window, popup, "Confirm");
                Make.Button("Close", window, popup, "Close");
            });
            // The false passed at the end builds this prefab's root inactive, unlike every other
            // popup here.
            Popup<FileSelector>("FileSelector", (selector, window) =>
            {
                selector.folderText = Make.Text("Folder", window);
                GameObject content = Make.Scroll(window);
                selector.container = content.GetComponent<RectTransform>();
                // The hidden Row is the template stored as selector.item; its own FileSelectorItem
                // gets the row's Title, a Button and a hidden Add button.
                GameObject row = Make.Ui("Row", content, false);
                FileSelectorItem item = row.Add<FileSelectorItem>();
                item.title = Make.Text("Title", row);
                Make.Button("Button", row, item, "Item_Click");
                Make.Button("Add", row, item, "Folder_Add", null, false);
                selector.item = row;
                Make.Button("Close", window, selector, "Close");
            }, false);
            Popup<DevInfo>("DevInfo", (info, window) =>
            {
                foreach (string service in new[] { "Firebase", "Facebook", "Ironsource", "Appsflyer" })
                {
                    GameObject row = Make.Ui(service, window);
                    Make.Text("Value", row);
                    Make.Button("Button", row, null, null);
                }
                GameObject menu = Make.Ui("Menu", window);
                foreach (string toggle in new[] { "DebugMode", "ContentTool", "Superpowered", "AutoPlay" })
                {
                    GameObject row = Make.Ui(toggle, menu);
                    // Both buttons of a toggle name the same handler, for example DebugMode_Click
                    // for the DebugMode row.
                    Make.Button("Enable", row, info, toggle + "_Click");
                    Make.Button("Disable", row, info, toggle + "_Click");
                }
                GameObject themes = Make.Ui("Theme", window);
                info.themeSelection = themes.Add<Dropdown>();
                info.themeSelection.onValueChanged.AddPersistentListener(info, "ThemeSelection_Change");
                Make.Button("ShowThemes", window, info, "ShowThemeSelection");
                Make.Button("Settings", window, info, "ShowSetting_Click");
                Make.Button("Reset", window, info, "ResetGame");
                Make.Button("Close", window, info, "Close");
                // The hidden Details panel sits on the root beside Window, its text at
                // Details/Scroll View/Viewport/Content/Text, with a Close button calling
                // CloseDetails.
                GameObject details = Make.Ui("Details", info.gameObject, false);
                Make.Text("Text", Make.Ui("Content", Make.Ui("Viewport", Make.Ui("Scroll View", details))));
                Make.Button("Close", details, info, "CloseDetails");
            });
            Popup<AchievementPopUp>("AchievementPopUp", (popup, window) =>
            {
                popup.achievementName = Make.Text("Name", window);
                popup.diamondText = Make.Text("Diamonds", window);
                Make.Button("Claim", window, popup, "Claim");
            });
            Popup<X2Diamond>("X2Diamond", (popup, window) =>
            {
                popup.diamondText = Make.Text("Diamonds", window);
                Make.Button("Watch", window, popup, "X2Diamond_Click");
                Make.Button("Close", window, popup, "Close");
            });
            Popup<BoardManager>("LeaderBoard", (board, window) =>
            {
                board.titleText = Make.Text("Title", window);
                board.tab1Text = Make.Text("Text", Make.Button("Friends", window, board, "ShowFriendsBoard").gameObject, "Friends");
                board.tab2Text = Make.Text("Text", Make.Button("Global", window, board, "ShowGlobalBoard").gameObject, "Global");
                board.activeTab = Make.Ui("ActiveTab", window);
                board.friendButton = Make.Ui("FriendsActive", window);
                board.globalButton = Make.Ui("GlobalActive", window);
                board.facebookLogin = Make.Button("FacebookLogin", window, board, "FacebookLogin_Click", null, false).gameObject;
                board.loading = Make.Ui("Loading", window, false);
                // The scroll list sits on the board's root; the hidden Row inside its content is
                // the row template, while the hidden Me row sits in Window.
                board.container = Make.Scroll(board.gameObject).GetComponent<RectTransform>();
                board.boardItem = BoardRow("Row", board.container.gameObject, false);
                board.boardItemMe = BoardRow("Me", window, false);
                // Profile carries its own LeaderBoardUI, and its Login button calls that
                // component, not the board.
                LeaderBoardUI profile = Make.Ui("Profile", window).Add<LeaderBoardUI>();
                profile.profileImage = Make.Image("Photo", profile.gameObject, false);
                profile.profileText = Make.Text("Rank", profile.gameObject);
                Make.Button("Login", profile.gameObject, profile, "FacebookLogin_Click");
                Make.Button("Close", window, board, "Close");
            });
        }

        /// <summary>
        /// A free-gift row: the hourly gift, or the template of the video gifts.
        /// </summary>
        static FreeVideoItem GiftItem(string name, GameObject parent, bool active)
        {
            GameObject row = Make.Ui(name, parent, active);
            FreeVideoItem item = row.Add<FreeVideoItem>();
            // The active flag also picks the type: true gives HOURLY, false gives SONG.
            item.type = active ? FREEVIDEO_TYPE.HOURLY : FREEVIDEO_TYPE.SONG;
            item.bg = row.Add<Image>();
            item.title = Make.Text("Title", row);
            item.text = Make.Text("Text", row);
            item.ballPreview = Make.Image("Ball", row, false);
            item.giftColorInactive = Color.black;
            // The Image child and the hidden Play child are created but kept in no field.
            Make.Image("Image", row);
            Make.Ui("Play", row, false);
            Make.Button("Button", row, item, "Button_Click");
            return item;
        }

        /// <summary>
        /// Builds a hidden-or-shown leaderboard row whose BoardItem fields point at the children
        /// made here; only the background Image is on the row itself.
        /// </summary>
        static BoardItem BoardRow(string name, GameObject parent, bool active)
        {
            GameObject row = Make.Ui(name, parent, active);
            BoardItem item = row.Add<BoardItem>();
            item.bg = row.Add<Image>();
            item.avatarImage = Make.Image("Avatar", row);
            item.nameText = Make.Text("Name", row);
            item.scoreText = Make.Text("Score", row);
            item.rankBg = Make.Image("RankBg", row);
            item.rankText = Make.Text("Rank", row);
            return item;
        }

        /// <summary>
        /// A popup laid out in a scene, hidden until a button shows it.
        /// </summary>
        public static GameObject Scene<T>(string name, GameObject parent, Action<T, GameObject> build) where T : PopupUI
        {
            return Layout(name, parent.transform, false, build);
        }

        /// <summary>
        /// A popup prefab: the component on the root, its content in a Window child; a copy the
        /// game shows is destroyed when closed.
        /// </summary>
        public static GameObject Popup<T>(string name, Action<T, GameObject> build, bool active = true) where T : PopupUI
        {
            return Make.Asset("Prefabs/" + name, () => Layout(name, null, active, build));
        }

        static GameObject Layout<T>(string name, Transform parent, bool active, Action<T, GameObject> build) where T : PopupUI
        {
            GameObject root = Make.Ui(name, parent, active);
            T popup = root.Add<T>();
            popup.bg = Make.Image("Background", root);
            // Popup passes a null parent, so prefab copies are destroyed when closed; Scene passes
            // one, so a scene popup stays.
            popup.destroyOnClose = parent == null;
            build(popup, Make.Ui("Window", root));
            return root;
        }
    }
}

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
        public static void Register()
        {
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
            Popup<X2Diamond>("X2Diamond", (popup, window) =>
            {
                popup.diamondText = Make.Text("Diamonds", window);
                Make.Button("Watch", window, popup, "X2Diamond_Click");
                Make.Button("Close", window, popup, "Close");
            });
            Popup<BoardManager>("LeaderBoard", (board, window) =>
            {
                board.titleText = Make.Text("Title", window);
                board.tab1Text = Make.Text("Tab1", window, "Friends");
                board.tab2Text = Make.Text("Tab2", window, "Global");
                board.activeTab = Make.Ui("ActiveTab", window);
                board.friendButton = Make.Button("Friends", window, board, "ShowFriendsBoard").gameObject;
                board.globalButton = Make.Button("Global", window, board, "ShowGlobalBoard").gameObject;
                board.facebookLogin = Make.Button("FacebookLogin", window, board, "FacebookLogin_Click", null, false).gameObject;
                board.loading = Make.Ui("Loading", window, false);
                GameObject scroll = Make.Ui("ScrollView", board.gameObject);
                board.container = Make.Ui("Content", scroll).GetComponent<RectTransform>();
                board.boardItem = BoardRow("Row", board.container.gameObject, false);
                board.boardItemMe = BoardRow("Me", window, false);
                Make.Button("Close", window, board, "Close");
            });
        }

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
        /// A popup prefab: the component on the root, its content in a Window child.
        /// </summary>
        public static GameObject Popup<T>(string name, Action<T, GameObject> build, bool active = true) where T : PopupUI
        {
            return Make.Asset("Prefabs/" + name, () =>
            {
                GameObject root = Make.Ui(name, (Transform)null, active);
                T popup = root.Add<T>();
                popup.bg = Make.Image("Background", root);
                build(popup, Make.Ui("Window", root));
                return root;
            });
        }
    }
}

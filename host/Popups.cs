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

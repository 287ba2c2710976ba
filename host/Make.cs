using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Lays out scene objects as Unity's scene and prefab files would: named objects in a
    /// hierarchy, with components whose fields are set before the scene wakes.
    /// </summary>
    public static class Make
    {
        public static GameObject Go(string name, Transform parent = null, bool active = true)
        {
            return Place(new GameObject(name), parent, active);
        }

        /// <summary>
        /// A UI object: its transform is a RectTransform.
        /// </summary>
        public static GameObject Ui(string name, Transform parent = null, bool active = true)
        {
            return Place(new GameObject(name, typeof(RectTransform)), parent, active);
        }

        public static GameObject Ui(string name, GameObject parent, bool active = true)
        {
            return Ui(name, parent.transform, active);
        }

        static GameObject Place(GameObject go, Transform parent, bool active)
        {
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// A scroll view under parent; returns its content, where the rows go.
        /// </summary>
        public static GameObject Scroll(GameObject parent)
        {
            GameObject scroll = Ui("ScrollView", parent);
            GameObject content = Ui("Content", scroll);
            scroll.Add<ScrollRect>().content = content.GetComponent<RectTransform>();
            return content;
        }

        public static T Add<T>(this GameObject go) where T : Component
        {
            return go.AddComponent<T>();
        }

        public static Text Text(string name, GameObject parent, string text = "", bool active = true)
        {
            Text t = Ui(name, parent, active).Add<Text>();
            t.text = text;
            return t;
        }

        public static Image Image(string name, GameObject parent, bool active = true)
        {
            return Ui(name, parent, active).Add<Image>();
        }

        /// <summary>
        /// A button whose click calls method on target, as a listener set in the inspector.
        /// </summary>
        public static Button Button(string name, GameObject parent, UnityEngine.Object target, string method, object argument = null, bool active = true)
        {
            GameObject go = Ui(name, parent, active);
            go.Add<Image>();
            Button button = go.Add<Button>();
            if (target != null)
            {
                button.onClick.AddPersistentListener(target, method, argument);
            }
            return button;
        }

        /// <summary>
        /// Builds an asset (a prefab or material) and makes it loadable under path.
        /// </summary>
        public static T Asset<T>(string path, Func<T> build) where T : UnityEngine.Object
        {
            T asset = Resources.CreateAsset(build);
            if (path != null)
            {
                Resources.Register(path, asset);
            }
            return asset;
        }
    }
}

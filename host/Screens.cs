using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What the screens show: every visible text with its place in the hierarchy, song rows named
    /// by their song (file rows and menu items by their title), in the order the list lays them out.
    /// </summary>
    public static class Screens
    {
        static Dictionary<string, string> shown = new Dictionary<string, string>();
        static string scene;

        public static List<KeyValuePair<string, string>> Texts()
        {
            List<KeyValuePair<string, string>> lines = new List<KeyValuePair<string, string>>();
            foreach (Text text in Object.FindObjectsOfType<Text>().OrderBy(t => Order(t.transform)))
            {
                if (text.gameObject.activeInHierarchy && text.text.Length > 0)
                {
                    lines.Add(new KeyValuePair<string, string>(PathOf(text.transform), text.text));
                }
            }
            return lines;
        }

        public static List<string> Buttons()
        {
            return Object.FindObjectsOfType<Button>().Where(b => b.gameObject.activeInHierarchy && b.interactable)
                .OrderBy(b => Order(b.transform)).Select(b => PathOf(b.transform)).ToList();
        }

        /// <summary>
        /// Clicks the first visible button whose path ends with name; false if none does.
        /// </summary>
        public static bool Click(string name)
        {
            Button button = Shown<Button>(name);
            return button != null && button.Click();
        }

        /// <summary>
        /// Picks option of the first visible dropdown whose path ends with name, as a player's
        /// pick (a new value is reported to its listeners); false if none does.
        /// </summary>
        public static bool Pick(string name, int option)
        {
            Dropdown dropdown = Shown<Dropdown>(name);
            if (dropdown != null)
            {
                dropdown.value = option;
            }
            return dropdown != null;
        }

        /// <summary>
        /// Drags the front visible list until its content is y down from its top (0 is the
        /// top); false if no list is shown.
        /// </summary>
        public static bool Scroll(float y)
        {
            ScrollRect scroll = Shown<ScrollRect>(string.Empty, true);
            if (scroll != null)
            {
                scroll.content.anchoredPosition = new Vector2(scroll.content.anchoredPosition.x, y);
            }
            return scroll != null;
        }

        // The first (or last, the front one) visible T whose path ends with name.
        static T Shown<T>(string name, bool front = false) where T : Component
        {
            var shown = Object.FindObjectsOfType<T>().OrderBy(c => Order(c.transform)).Where(c => c.gameObject.activeInHierarchy && PathOf(c.transform).EndsWith(name));
            return front ? shown.LastOrDefault() : shown.FirstOrDefault();
        }

        /// <summary>
        /// Prints the scene when it changes, then the texts that are new or changed since the
        /// last print.
        /// </summary>
        public static void PrintChanges(TextWriter output)
        {
            string now = SceneManager.GetActiveScene().name;
            if (now != scene)
            {
                scene = now;
                shown.Clear();
                output.WriteLine("== scene " + scene);
            }
            Dictionary<string, string> current = new Dictionary<string, string>();
            foreach (var line in Texts())
            {
                string key = line.Key;
                for (int i = 2; current.ContainsKey(key); i++)
                {
                    key = line.Key + "#" + i;
                }
                current[key] = line.Value;
                string old;
                if (!shown.TryGetValue(key, out old) || old != line.Value)
                {
                    output.WriteLine(key + ": " + line.Value.Replace("\n", " | "));
                }
            }
            shown = current;
        }

        public static string PathOf(Transform t)
        {
            string path = Name(t);
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                path = Name(p) + "/" + path;
            }
            return path;
        }

        static string Name(Transform t)
        {
            SongItem song = t.GetComponent<SongItem>();
            FileSelectorItem file = t.GetComponent<FileSelectorItem>();
            string name = t.gameObject.name.Replace("(Clone)", string.Empty);
            string title = song != null ? song.songID : file != null ? file.title.text
                : t.GetComponent<UTNotifications.ButtonHelper>() != null ? t.GetComponentInChildren<Text>().text : string.Empty;
            return title.Length > 0 ? name + "[" + title + "]" : name;
        }

        // Rows lower on the screen come later; otherwise the hierarchy order holds.
        static string Order(Transform t)
        {
            string key = string.Empty;
            for (; t != null; t = t.parent)
            {
                RectTransform rect = t as RectTransform;
                float y = rect != null ? rect.anchoredPosition.y : 0;
                key = (100000 - (int)y).ToString("D7") + "." + t.GetSiblingIndex().ToString("D4") + "/" + key;
            }
            return key;
        }
    }
}

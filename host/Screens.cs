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
    /// by their song, in the order the list lays them out.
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
            foreach (Button button in Object.FindObjectsOfType<Button>().OrderBy(b => Order(b.transform)))
            {
                if (button.gameObject.activeInHierarchy && PathOf(button.transform).EndsWith(name))
                {
                    return button.Click();
                }
            }
            return false;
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
            string name = t.gameObject.name.Replace("(Clone)", string.Empty);
            return song != null && song.songID.Length > 0 ? name + "[" + song.songID + "]" : name;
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

// Stand-in for the Unity engine (UnityEngine core): Application, PlayerPrefs (a JSON file) and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian,
        Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai,
        Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }

    // Paths and settings are host-settable.
    public static class Application
    {
        static string persistent = MakeDir(Path.Combine(Path.GetTempPath(), "unity-standin", "persistent"));
        static string Trim(string p) => p.TrimEnd('/', '\\');
        static string MakeDir(string p) { Directory.CreateDirectory(p); return p; }

        /// <summary>
        /// These paths, like platform, language and the product details below, can be set here, and
        /// setting persistentDataPath also creates the folder; in Unity they are all read-only.
        /// </summary>
        public static string persistentDataPath { get => persistent; set => persistent = MakeDir(value); }
        public static string dataPath { get; set; } = Trim(AppContext.BaseDirectory);
        public static string streamingAssetsPath { get; set; } = Path.Combine(Trim(AppContext.BaseDirectory), "StreamingAssets");
        public static string temporaryCachePath { get; set; } = MakeDir(Path.Combine(Path.GetTempPath(), "unity-standin", "cache"));
        public static RuntimePlatform platform { get; set; } =
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string identifier { get; set; } = "com.DefaultCompany.Game";
        public static string productName { get; set; } = "Game";
        public static string version { get; set; } = "1.0";

        public static string lastOpenedURL;
        public static bool isQuitRequested;

        /// <summary>
        /// The URL is only stored for inspection; Unity would hand it to the browser or system.
        /// </summary>
        public static void OpenURL(string url) => lastOpenedURL = url;
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManager.IsRegistered(levelName);

        public static void Quit()
        {
            // The process keeps running after Quit here, unlike Unity's player, which closes; the
            // prefs are written to disk as part of the call.
            isQuitRequested = true;
            PlayerLoop.SendApplicationQuit();
            PlayerPrefs.Save();
        }
    }

    // Kept in memory and written to playerprefs.json under persistentDataPath on Save and at quit.
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }
        static Store store;
        static string loadedFrom;
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Store S
        {
            get
            {
                PlayerLoop.MainThreadOnly("PlayerPrefs");
                if (store == null || loadedFrom != Application.persistentDataPath) Reload();
                return store;
            }
        }

        internal static void Reload()
        {
            lock (gate)
            {
                loadedFrom = Application.persistentDataPath;
                store = null;
                try { if (File.Exists(FilePath)) store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)); }
                catch (Exception ex) { Debug.LogWarning("PlayerPrefs: " + ex.Message); }
                store ??= new Store();
            }
        }

        static void Set<T>(Dictionary<string, T> into, string key, T value)
        {
            lock (gate)
            {
                var s = S;
                s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key);
                into[key] = value;
            }
        }
        static T Get<T>(Func<Store, Dictionary<string, T>> from, string key, T def)
        {
            lock (gate) return from(S).TryGetValue(key, out var v) ? v : def;
        }

        public static bool HasKey(string key) { lock (gate) return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key); }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(s => s.ints, key, defaultValue);
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(s => s.floats, key, defaultValue);
        public static string GetString(string key) => GetString(key, "");
        // The native store hands back an empty string where the default is null.
        public static string GetString(string key, string defaultValue) => Get(s => s.strings, key, defaultValue) ?? "";
        public static void SetInt(string key, int value) { lock (gate) Set(S.ints, key, value); }
        public static void SetFloat(string key, float value) { lock (gate) Set(S.floats, key, value); }
        public static void SetString(string key, string value) { lock (gate) Set(S.strings, key, value ?? ""); }
        public static void DeleteKey(string key) { lock (gate) { var s = S; s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); } }
        public static void DeleteAll() { lock (gate) { var s = S; s.ints.Clear(); s.floats.Clear(); s.strings.Clear(); } }

        public static void Save()
        {
            lock (gate)
            {
                var json = JsonSerializer.Serialize(S, new JsonSerializerOptions { WriteIndented = true });
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(FilePath, json);
            }
        }
    }

    // Public fields (and [SerializeField] ones) of [Serializable] types, nested lists and arrays.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } },
        };

        static void UnityFields(JsonTypeInfo info)
        {
            // The type's [Serializable] attribute is never checked, so fields whose custom class
            // lacks it are still written here, and dictionary fields are written too, whereas
            // Unity's serializer skips both.
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (!(info.Properties[i].AttributeProvider is FieldInfo f) || f.IsDefined(typeof(NonSerializedAttribute))) info.Properties.RemoveAt(i);
            // Only private fields declared on this exact type are found, so a [SerializeField]
            // private field of a base class is left out here, while Unity serializes inherited
            // ones.
            foreach (var f in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (!f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                p.Get = f.GetValue;
                p.Set = f.SetValue;
                info.Properties.Add(p);
            }
        }

        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}

// Stand-in for the Unity engine (UnityEngine core): Resources (host-registered assets and the shipped Resources folder), TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; isAsset = true; }
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public string text => WWW.Decode(m_Bytes);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        // Folder of the shipped resources, read by path without extension.
        public static string root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        // Host-facing: everything created inside build is an asset (prefab, material...): never
        // messaged, in no scene, not found by Find, only cloned by Instantiate.
        public static T CreateAsset<T>(Func<T> build) where T : Object
        {
            PlayerLoop.assetDepth++;
            try { return build(); }
            finally { PlayerLoop.assetDepth--; }
        }

        // Host-facing: makes an asset loadable by Resources.Load(path).
        public static void Register(string path, Object asset) { lock (registered) registered[path] = asset; }

        public static Object Load(string path) => Load<Object>(path);

        public static T Load<T>(string path) where T : Object
        {
            lock (registered) if (registered.TryGetValue(path, out var o) && o is T t && o != null) return t;
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            var full = Path.Combine(root, path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            foreach (var f in Directory.GetFiles(dir, name + ".*"))
                if (Path.GetFileNameWithoutExtension(f) == name) return (T)(Object)new TextAsset(File.ReadAllBytes(f)) { name = name };
            return null;
        }
    }
}

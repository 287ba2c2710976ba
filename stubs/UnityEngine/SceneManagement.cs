// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are host-registered builders; AsyncOperation.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string m_Name;
        public string name => m_Name;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        static string active = "";

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Host-facing: the builder creates the scene's objects when it loads.
        public static void Register(string name, Action build) { lock (builders) builders[name] = build; }
        internal static bool IsRegistered(string name) { lock (builders) return name != null && builders.ContainsKey(name); }

        public static Scene GetActiveScene() => new Scene { m_Name = active };

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        // Activates at an end of frame once allowSceneActivation is true; loads run in request order.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!IsRegistered(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            // Progress is 0.9 from the start here; in Unity it climbs while the scene loads and
            // holds at 0.9 only while allowSceneActivation is false.
            var op = new AsyncOperation { sceneName = sceneName, progress = 0.9f };
            lock (pending) pending.Add(op);
            return op;
        }

        // Loads requested while this runs (from a new scene's Awake) wait for the next end of frame.
        internal static void ActivatePending()
        {
            int count;
            lock (pending) count = pending.Count;
            while (count-- > 0)
            {
                AsyncOperation op;
                lock (pending)
                {
                    if (pending.Count == 0 || !pending[0].allowSceneActivation) return;
                    op = pending[0];
                    pending.RemoveAt(0);
                }
                Action build;
                lock (builders) build = builders[op.sceneName];
                foreach (var go in PlayerLoop.LiveObjects())
                    if (!go.destroyed && !go.dontDestroy && go.transform.parent == null) GameObject.DestroyNow(go);
                active = op.sceneName;
                PlayerLoop.Build(build);
                op.progress = 1f;
                op.isDone = true;
                try { sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        internal static void ResetState() { lock (pending) pending.Clear(); active = ""; sceneLoaded = null; }
    }
}

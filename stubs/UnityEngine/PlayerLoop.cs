// Stand-in for the Unity engine (UnityEngine core): the frame loop the host drives and its main thread, object registries, Time, Input, Screen, Debug, Random.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Host-facing: Unity's player loop, run one frame at a time.
    public static class PlayerLoop
    {
        internal static readonly object sync = new object();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Component> deferred = new List<Component>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        internal static int buildDepth, assetDepth;
        // The thread that resets the loop and runs its frames: Unity's main thread.
        static System.Threading.Thread mainThread;

        public static int frameCount { get; private set; }

        // Destroyed objects all equal null (and each other), so internal lists go by reference.
        internal static int IndexOfRef<T>(List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++) if (ReferenceEquals(list[i], item)) return i;
            return -1;
        }
        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = IndexOfRef(list, item);
            if (i >= 0) list.RemoveAt(i);
        }

        internal static GameObject[] LiveObjects() { lock (sync) return objects.ToArray(); }
        internal static MonoBehaviour[] LiveBehaviours() { lock (sync) return behaviours.ToArray(); }

        internal static void Defer(Component c)
        {
            if (c is MonoBehaviour mb) { mb.pendingAwake = true; lock (sync) deferred.Add(c); }
        }

        // Unity refuses these engine calls from any other thread.
        internal static void MainThreadOnly(string api)
        {
            if (mainThread != null && System.Threading.Thread.CurrentThread != mainThread)
                throw new InvalidOperationException(api + " can only be called from the main thread.");
        }

        // Runs an action on the main loop at the start of the next frame (safe from any thread).
        public static void Post(Action a) { if (a != null) posted.Enqueue(a); }

        // Runs a builder as Unity loads a scene: every object exists with its fields set before any
        // Awake/OnEnable; then, in creation order, Awake and OnEnable for the active ones.
        public static void Build(Action a)
        {
            buildDepth++;
            try { a(); }
            finally { buildDepth--; }
            if (buildDepth > 0) return;
            Component[] list;
            lock (sync) { list = deferred.ToArray(); deferred.Clear(); }
            foreach (var c in list) ((MonoBehaviour)c).pendingAwake = false;
            foreach (var c in list)
                if (c is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.AwakeAndEnable();
        }

        public static void Step(float dt)
        {
            frameCount++;
            // Actions posted while these run wait for the next frame.
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--)
            {
                try { a(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            Time.Advance(dt);
            Input.Latch();

            foreach (var mb in LiveBehaviours())
                if (!mb.started && mb.Live) { mb.started = true; mb.Send(mb.M.start); }
            foreach (var mb in LiveBehaviours())
                if (mb.started && mb.Live) mb.Send(mb.M.update);

            Physics.Step(Time.deltaTime);
            Coroutines.Tick(false);
            Coroutines.Tick(true);
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            while (true)
            {
                Object[] list;
                lock (sync) { list = pendingDestroy.ToArray(); pendingDestroy.Clear(); }
                if (list.Length == 0) break;
                foreach (var o in list) GameObject.DestroyNow(o);
            }
            SceneManager.ActivatePending();
        }

        // Sends OnApplicationPause(paused) to every live behaviour, as when the app leaves or regains focus.
        public static void SendApplicationPause(bool paused)
        {
            foreach (var mb in LiveBehaviours()) if (mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.Send(mb.M.onPause, paused);
        }

        internal static void SendApplicationQuit()
        {
            // Quit comes from the thread that runs the app; a host may start its next run on another.
            mainThread = System.Threading.Thread.CurrentThread;
            foreach (var mb in LiveBehaviours()) if (mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.Send(mb.M.onQuit);
        }

        // Destroys every live object (DontDestroyOnLoad ones too) and resets engine state; registered
        // scenes and assets stay.
        public static void Reset()
        {
            mainThread = System.Threading.Thread.CurrentThread;
            foreach (var go in LiveObjects())
                if (!go.destroyed && go.transform.parent == null)
                {
                    try { GameObject.DestroyNow(go); } catch (Exception) { }
                }
            lock (sync) { objects.Clear(); behaviours.Clear(); pendingDestroy.Clear(); deferred.Clear(); }
            Coroutines.Clear();
            while (posted.TryDequeue(out _)) { }
            buildDepth = assetDepth = 0;
            frameCount = 0;
            SceneManager.ResetState();
            Time.ResetState();
            Input.ResetState();
            Physics.ResetState();
            Application.isQuitRequested = false;
            Application.lastOpenedURL = null;
            lock (AndroidJavaObject.calls) AndroidJavaObject.calls.Clear();
            PlayerPrefs.Reload();
        }
    }

    public static class Time
    {
        internal static float unscaledDeltaTime, unscaledTime;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
        internal static void ResetState() { deltaTime = time = unscaledDeltaTime = unscaledTime = 0; timeScale = 1f; }
    }

    // Mouse button 0 and the pointer position, fed by the host.
    public static class Input
    {
        static bool held, pressedSince, releasedSince, down, up;
        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;

        // Host-facing: press or release the button; edges show in the next frame.
        public static void SetMouseButton(bool pressed)
        {
            if (pressed == held) return;
            held = pressed;
            if (pressed) pressedSince = true; else releasedSince = true;
        }

        public static bool GetMouseButton(int button) => button == 0 && (held || down);
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        internal static void Latch()
        {
            down = pressedSince; up = releasedSince;
            pressedSince = releasedSince = false;
        }
        internal static void ResetState() { held = pressedSince = releasedSince = down = up = false; mousePosition = Vector3.zero; multiTouchEnabled = true; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    // Silent unless the UNITY_LOG environment variable is set; then one line each on stderr.
    public static class Debug
    {
        static void Write(string kind, object message)
        {
            if (Environment.GetEnvironmentVariable("UNITY_LOG") == null) return;
            Console.Error.WriteLine(kind + (message ?? "Null").ToString().Replace('\n', ' '));
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        public static void InitState(int seed) { rng = new System.Random(seed); }
        public static float value => Range(0f, 1f);
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            return minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive) : rng.Next(maxExclusive + 1, minInclusive + 1);
        }
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * (float)(rng.Next(0, 16777217) / 16777216.0);
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.x * v.x + v.y * v.y + v.z * v.z <= 1f) return v;
                }
            }
        }
    }
}

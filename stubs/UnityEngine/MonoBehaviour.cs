// Stand-in for the Unity engine (UnityEngine core): MonoBehaviour, its message methods and coroutine calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, enableCalled, started, pendingAwake;

        internal sealed class Messages
        {
            /// <summary>
            /// Unity also sends LateUpdate, FixedUpdate, OnTriggerExit, OnCollisionEnter and more,
            /// but this table looks up none of them.
            /// </summary>
            public MethodInfo awake, start, update, onEnable, onDisable, onDestroy, onTrigger, onPause, onQuit;
        }
        static readonly Dictionary<Type, Messages> table = new Dictionary<Type, Messages>();

        internal Messages M
        {
            get
            {
                var t = GetType();
                lock (table)
                {
                    if (table.TryGetValue(t, out var m)) return m;
                    return table[t] = new Messages
                    {
                        awake = Find(t, "Awake", null), start = Find(t, "Start", null), update = Find(t, "Update", null),
                        onEnable = Find(t, "OnEnable", null), onDisable = Find(t, "OnDisable", null), onDestroy = Find(t, "OnDestroy", null),
                        onTrigger = Find(t, "OnTriggerEnter", typeof(Collider)), onPause = Find(t, "OnApplicationPause", typeof(bool)),
                        onQuit = Find(t, "OnApplicationQuit", null),
                    };
                }
            }
        }

        // Message methods may be private and declared on a base class; the most derived one wins.
        static MethodInfo Find(Type type, string name, Type param)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract) continue;
                    var ps = m.GetParameters();
                    if (param == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(param)) return m;
                }
            return null;
        }

        // Exceptions from game code are logged and swallowed, as Unity does.
        internal void Send(MethodInfo m, params object[] args)
        {
            if (m == null) return;
            try
            {
                if (m.Invoke(this, args.Length == 0 ? null : args) is IEnumerator e && !destroyed && gameObject.activeInHierarchy) StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        internal void AwakeAndEnable()
        {
            if (destroyed || pendingAwake || isAsset) return;
            if (!awoken) { awoken = true; Send(M.awake); }
            if (!destroyed && enabled && !enableCalled && gameObject.activeInHierarchy) { enableCalled = true; Send(M.onEnable); }
        }

        internal void Disable()
        {
            if (!enableCalled) return;
            enableCalled = false;
            Send(M.onDisable);
        }

        internal override void EnabledChanged()
        {
            if (isAsset || destroyed || !awoken || pendingAwake || !gameObject.activeInHierarchy) return;
            if (enabled) AwakeAndEnable(); else Disable();
        }

        // Started, enabled and in an active hierarchy.
        internal bool Live => !destroyed && awoken && enableCalled && gameObject.activeInHierarchy;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            PlayerLoop.MainThreadOnly("StartCoroutine");
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }
}

// Stand-in for the Unity engine (UnityEngine core): GameObject, Component, Behaviour, activation and destruction.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_IsActive = true;
        [NonSerialized] internal string m_Tag = "Untagged";
        [NonSerialized] internal bool dontDestroy;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform), true) { }
        // A RectTransform in the list makes it the object's transform, as for Unity's UI objects.
        public GameObject(string name, params Type[] components)
            : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform), true)
        {
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, Type transformType, bool active)
        {
            this.name = name;
            m_IsActive = active;
            Attach((Transform)Activator.CreateInstance(transformType, true));
            if (!isAsset) lock (PlayerLoop.sync) PlayerLoop.objects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public bool activeSelf => m_IsActive;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_IsActive) return false;
                return true;
            }
        }
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public string tag { get => m_Tag; set => m_Tag = value; }
        /// <summary>
        /// Any string is accepted and compared as a tag here; Unity knows only the tags defined in
        /// the project and reports an error when an unknown one is set or compared.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        internal Component[] ComponentsSnapshot() { lock (PlayerLoop.sync) return components.ToArray(); }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            c.isAsset = isAsset;
            lock (PlayerLoop.sync)
            {
                components.Add(c);
                if (c is Transform t) m_Transform = t;
                if (c is MonoBehaviour mb && !isAsset) PlayerLoop.behaviours.Add(mb);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) ToRectTransform();
                return m_Transform;
            }
            // Only the first type of each RequireComponent is added here; Unity's attribute can
            // name up to three.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (!isAsset)
            {
                if (PlayerLoop.buildDepth > 0) PlayerLoop.Defer(c);
                else if (c is MonoBehaviour mb && activeInHierarchy) mb.AwakeAndEnable();
            }
            return c;
        }

        // Unity swaps the Transform for a RectTransform when one is added.
        void ToRectTransform()
        {
            var old = m_Transform;
            var r = new RectTransform { m_LocalPosition = old.m_LocalPosition, m_LocalRotation = old.m_LocalRotation, m_LocalScale = old.m_LocalScale };
            lock (PlayerLoop.sync)
            {
                r.m_GameObject = this; r.isAsset = isAsset;
                r.m_Parent = old.m_Parent;
                if (old.m_Parent != null) old.m_Parent.children[PlayerLoop.IndexOfRef(old.m_Parent.children, old)] = r;
                r.children = old.children;
                foreach (var ch in r.children) ch.m_Parent = r;
                components[PlayerLoop.IndexOfRef(components, old)] = r;
                m_Transform = r;
                old.destroyed = true;
            }
        }

        internal Component GetComponent(Type type)
        {
            lock (PlayerLoop.sync) foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>()
        {
            lock (PlayerLoop.sync) foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            // The object's own component is returned even when the object is inactive, whereas
            // Unity's GetComponentInChildren without includeInactive returns components of active
            // objects only; inactive children are skipped, as in Unity.
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var ch in m_Transform.children.ToArray())
                if (ch.m_GameObject.m_IsActive && !ch.destroyed)
                {
                    var r = ch.m_GameObject.GetComponentInChildren<T>();
                    if (r != null) return r;
                }
            return default;
        }

        public T GetComponentInParent<T>()
        {
            // Parents are searched whether or not they are active, while Unity's
            // GetComponentInParent without includeInactive only returns components found on active
            // objects.
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                var r = t.m_GameObject.GetComponent<T>();
                if (r != null) return r;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (m_IsActive == value) return;
            bool was = activeInHierarchy;
            m_IsActive = value;
            if (isAsset || destroyed) return;
            bool now = activeInHierarchy;
            if (!was && now) Activate(this);
            else if (was && !now) Deactivate(this);
        }

        // Active objects only; a plain name or a path from a root ("a/b").
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            var path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (var go in PlayerLoop.LiveObjects())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (slash < 0) { if (go.name == path) return go; continue; }
                if (go.m_Transform.m_Parent != null || go.name != path.Substring(0, slash)) continue;
                var t = go.m_Transform.Find(path.Substring(slash + 1));
                if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
            }
            return null;
        }

        // The subtree became active in the hierarchy: Awake (once) and OnEnable.
        internal static void Activate(GameObject g)
        {
            foreach (var c in g.ComponentsSnapshot())
                if (c is MonoBehaviour mb && g.activeInHierarchy) mb.AwakeAndEnable();
            foreach (var ch in g.m_Transform.children.ToArray())
                if (ch.m_GameObject.m_IsActive && g.activeInHierarchy && !ch.destroyed) Activate(ch.m_GameObject);
        }

        // The subtree became inactive: OnDisable for enabled behaviours; coroutines stop.
        internal static void Deactivate(GameObject g)
        {
            foreach (var c in g.ComponentsSnapshot())
                if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.Disable(); }
            foreach (var ch in g.m_Transform.children.ToArray())
                if (ch.m_GameObject.m_IsActive && !ch.destroyed) Deactivate(ch.m_GameObject);
        }

        static void Collect(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (var ch in g.m_Transform.children.ToArray()) Collect(ch.m_GameObject, all);
        }

        // Immediate destruction: OnDisable, then OnDestroy, then the objects read as null.
        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject g)
            {
                if (!g.isAsset && g.activeInHierarchy) Deactivate(g);
                var all = new List<GameObject>();
                Collect(g, all);
                foreach (var go in all)
                    foreach (var c in go.ComponentsSnapshot())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) { mb.StopAllCoroutines(); mb.Send(mb.M.onDestroy); }
                lock (PlayerLoop.sync)
                {
                    foreach (var go in all)
                    {
                        foreach (var c in go.components)
                        {
                            c.destroyed = true;
                            if (c is MonoBehaviour mb) PlayerLoop.RemoveRef(PlayerLoop.behaviours, mb);
                        }
                        go.destroyed = true;
                        PlayerLoop.RemoveRef(PlayerLoop.objects, go);
                    }
                    if (g.m_Transform.m_Parent != null) PlayerLoop.RemoveRef(g.m_Transform.m_Parent.children, g.m_Transform);
                }
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    mb.Disable();
                    if (mb.awoken) mb.Send(mb.M.onDestroy);
                }
                lock (PlayerLoop.sync)
                {
                    c.destroyed = true;
                    if (c.m_GameObject != null) PlayerLoop.RemoveRef(c.m_GameObject.components, c);
                    if (c is MonoBehaviour m) PlayerLoop.RemoveRef(PlayerLoop.behaviours, m);
                }
            }
            else o.destroyed = true;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled != value) { m_Enabled = value; EnabledChanged(); } }
        }
        internal virtual void EnabledChanged() { }
    }
}

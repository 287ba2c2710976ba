// Stand-in for the Unity engine (UnityEngine core): Object (fake null, Destroy, Instantiate, Find), cloning, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        internal static int lastId;
        [NonSerialized] internal int id = Interlocked.Increment(ref lastId);
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal bool isAsset = PlayerLoop.assetDepth > 0;
        [NonSerialized] string m_Name = "";

        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.name : m_Name;
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.name = value; else m_Name = value ?? ""; }
        }

        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            lock (PlayerLoop.sync) if (PlayerLoop.IndexOfRef(PlayerLoop.pendingDestroy, obj) < 0) PlayerLoop.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            go.transform.root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in PlayerLoop.LiveObjects())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T t) return t;
                foreach (var c in go.ComponentsSnapshot()) if (c is T tc && !c.destroyed) return tc;
            }
            return null;
        }

        // Host-facing: every live component of type T on an active object, in creation order.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in PlayerLoop.LiveObjects())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                // Only components are checked here, so FindObjectsOfType<GameObject>() returns an
                // empty array in this stub. Unity returns the active GameObjects themselves.
                foreach (var c in go.ComponentsSnapshot()) if (c is T tc && !c.destroyed) found.Add(tc);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Cloner.Instantiate(original, parent, worldPositionStays);

        internal virtual Object CloneObject() { var o = (Object)MemberwiseClone(); Cloner.NewIdentity(o); return o; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    // Copies objects the way Unity's Instantiate does: serialized fields only, references into the
    // cloned hierarchy remapped to their clones.
    static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        internal static void NewIdentity(Object o)
        {
            o.id = Interlocked.Increment(ref Object.lastId);
            o.destroyed = false;
            o.isAsset = PlayerLoop.assetDepth > 0;
        }

        internal static T Instantiate<T>(T original, Transform parent, bool stays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            PlayerLoop.MainThreadOnly("Instantiate");
            if (original is Material m) return (T)(Object)new Material(m);
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return (T)original.CloneObject();

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var clone = CloneTree(srcGo, map, pairs);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map, 0);
            clone.name = srcGo.name + "(Clone)";

            var st = srcGo.transform; var ct = clone.transform;
            if (parent != null && !stays)
            {
                ct.m_LocalPosition = st.m_LocalPosition; ct.m_LocalRotation = st.m_LocalRotation;
                ct.SetParentQuiet(parent, false);
            }
            else
            {
                ct.m_LocalPosition = st.position; ct.m_LocalRotation = st.rotation;
                if (parent != null) ct.SetParentQuiet(parent, true);
            }

            if (!clone.isAsset)
            {
                if (PlayerLoop.buildDepth > 0)
                {
                    foreach (var (_, dst) in pairs) PlayerLoop.Defer(dst);
                }
                else if (clone.activeInHierarchy) GameObject.Activate(clone);
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, src.transform.GetType(), src.m_IsActive);
            g.m_Tag = src.m_Tag;
            map[src] = g;
            map[src.transform] = g.transform;
            pairs.Add((src.transform, g.transform));
            foreach (var c in src.ComponentsSnapshot())
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in src.transform.children.ToArray())
            {
                if (child.destroyed) continue;
                var cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.m_Parent = g.transform;
                g.transform.children.Add(cc.transform);
            }
            return g;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Serialized fields of a type and its bases: every field of engine types (but [NonSerialized]),
        // Unity's rules for the game's types.
        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    bool eng = t.Assembly == engine;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                        if (!eng && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType))) continue;
                        list.Add(f);
                    }
                }
                return fieldCache[type] = list.ToArray();
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(YieldInstruction).IsAssignableFrom(t) || typeof(CustomYieldInstruction).IsAssignableFrom(t)) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
            // Jagged arrays and nested lists such as int[][] or List<List<int>> pass this check
            // and are copied by Instantiate. Unity's serializer does not serialize such nested
            // collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static readonly Dictionary<Type, bool> plain = new Dictionary<Type, bool>();
        // A struct made only of numbers needs no field-by-field copy.
        static bool Plain(Type t)
        {
            lock (plain)
            {
                if (plain.TryGetValue(t, out var p)) return p;
                p = true;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!(f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType.IsValueType && f.FieldType != t && Plain(f.FieldType))) p = false;
                return plain[t] = p;
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || v is Delegate) return v;
            if (depth > 10) return null;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) l.Add(CopyValue(e, map, depth + 1));
                return l;
            }
            if (t.IsValueType) { if (!Plain(t)) CopyFields(v, v, map, depth + 1); return v; }
            if (t.IsDefined(typeof(SerializableAttribute), false) || v is Events.UnityEventBase)
            {
                var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }
    }
}

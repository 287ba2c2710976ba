// Stand-in for the Unity engine (UnityEngine core): Transform and RectTransform hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    // World position is the parent's world position plus the local position (parent rotation and
    // scale do not move children); rotations and scales compose.
    public class Transform : Component
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        protected Transform() { }

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition;
            set => m_LocalPosition = m_Parent == null ? value : value - m_Parent.position;
        }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var go = m_GameObject;
            bool was = go.activeInHierarchy;
            SetParentQuiet(parent, worldPositionStays);
            if (go.isAsset || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (!was && now) GameObject.Activate(go);
            else if (was && !now) GameObject.Deactivate(go);
        }

        internal void SetParentQuiet(Transform parent, bool stays)
        {
            for (var p = parent; p != null; p = p.m_Parent) if (p == this) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            lock (PlayerLoop.sync)
            {
                if (m_Parent != null) PlayerLoop.RemoveRef(m_Parent.children, this);
                m_Parent = parent;
                parent?.children.Add(this);
            }
            if (!stays) return;
            position = wp;
            rotation = wr;
            if (parent != null)
            {
                var ps = parent.lossyScale;
                m_LocalScale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
            }
            else m_LocalScale = ws;
        }

        public void SetAsFirstSibling() => Move(0);
        public void SetAsLastSibling() => Move(int.MaxValue);
        /// <summary>
        /// A root object always gives 0 here, while Unity gives its place among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => m_Parent == null ? 0 : PlayerLoop.IndexOfRef(m_Parent.children, this);
        void Move(int index)
        {
            // For a root object this does nothing, unlike Unity, where SetAsFirstSibling and
            // SetAsLastSibling also reorder the scene's root objects.
            if (m_Parent == null) return;
            lock (PlayerLoop.sync)
            {
                var list = m_Parent.children;
                PlayerLoop.RemoveRef(list, this);
                list.Insert(Math.Min(index, list.Count), this);
            }
        }

        // Finds a direct child by name, or a descendant by an "a/b" path; inactive ones too.
        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var ch in t.children.ToArray()) if (!ch.destroyed && ch.name == part) { next = ch; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_OffsetMin;

        // Anchors are taken at the parent's pivot, so the anchored position is the local x, y.
        public Vector2 anchoredPosition
        {
            get => new Vector2(m_LocalPosition.x, m_LocalPosition.y);
            set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
        }
        /// <summary>
        /// offsetMin is only stored and leaves the anchored position as it is, whereas in Unity
        /// setting it moves the lower-left corner and so changes anchoredPosition and sizeDelta.
        /// </summary>
        public Vector2 offsetMin { get => m_OffsetMin; set => m_OffsetMin = value; }
        // Sizes are set for layout, which nothing here reads.
        public Vector2 sizeDelta { set { } }
        public void SetSizeWithCurrentAnchors(Axis axis, float size) { }
    }
}

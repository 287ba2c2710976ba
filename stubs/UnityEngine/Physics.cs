// Stand-in for the Unity engine (UnityEngine core): gravity, rigidbodies and trigger-enter between axis-aligned boxes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void ResetState() { gravity = new Vector3(0, -9.81f, 0); touching.Clear(); }

        internal static void Step(float dt)
        {
            var colliders = new List<Collider>();
            var bodies = new List<Rigidbody>();
            lock (PlayerLoop.sync)
                foreach (var go in PlayerLoop.objects)
                {
                    if (go.destroyed || !go.activeInHierarchy) continue;
                    foreach (var c in go.components)
                    {
                        if (c is Collider col && col.enabled && !c.destroyed) colliders.Add(col);
                        else if (c is Rigidbody rb && !c.destroyed) bodies.Add(rb);
                    }
                }
            foreach (var rb in bodies)
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                // Positions only integrate velocity; unlike Unity, bodies get no collision
                // response, drag or mass, so overlapping boxes pass through each other.
                rb.transform.position += rb.velocity * dt;
            }

            // A collider belongs to the nearest rigidbody at or above it.
            var now = new HashSet<(Collider, Collider)>();
            var enters = new List<(Collider, Collider)>();
            foreach (var a in colliders)
            {
                var body = a.attachedRigidbody;
                if (body == null) continue;
                var ba = a.Bounds();
                foreach (var b in colliders)
                {
                    if (b == a || b.attachedRigidbody == body) continue;
                    if (b.attachedRigidbody != null && b.GetInstanceID() < a.GetInstanceID()) continue;   // counted from the other side
                    if (!Overlap(ba, b.Bounds())) continue;
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    // Unlike Unity, no collider needs isTrigger set: any newly overlapping pair
                    // with a rigidbody on one side gets OnTriggerEnter, and no stay or exit
                    // messages are sent.
                    if (now.Add(pair) && !touching.Contains(pair)) enters.Add(pair);
                }
            }
            touching = now;
            foreach (var (a, b) in enters)
            {
                Send(a, b);
                Send(b, a);
            }
        }

        static void Send(Collider to, Collider other)
        {
            if (to.destroyed || other.destroyed || !to.gameObject.activeInHierarchy) return;
            foreach (var c in to.gameObject.ComponentsSnapshot())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) mb.Send(mb.M.onTrigger, other);   // disabled ones too, as in Unity
        }

        static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) =>
            a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal virtual (Vector3, Vector3) Bounds() => Box(Vector3.zero, Vector3.one);

        // World box from the position and lossy scale (rotation ignored).
        internal (Vector3, Vector3) Box(Vector3 center, Vector3 size)
        {
            var s = transform.lossyScale;
            var c = transform.position + Vector3.Scale(center, s);
            var h = Vector3.Scale(size, s) * 0.5f;
            h = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
            return (c - h, c + h);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override (Vector3, Vector3) Bounds() => Box(center, size);
    }
}

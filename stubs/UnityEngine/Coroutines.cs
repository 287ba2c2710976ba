// Stand-in for the Unity engine (UnityEngine core): coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, atEndOfFrame;
        internal int minFrame;
        internal float until = float.NegativeInfinity;
        internal object waitOn;
    }

    static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static bool inEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            // The owner's active state is not checked: the first step runs even on an inactive
            // object and the next Tick ends the routine, whereas Unity refuses to start a
            // coroutine there and logs an error.
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            lock (PlayerLoop.sync) running.Add(c);
            Advance(c);   // the first step runs at once, as in Unity
            return c;
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            lock (PlayerLoop.sync) running.Remove(c);
        }

        internal static void Stop(Coroutine c) { if (c != null) Finish(c); }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in Snapshot()) if (c.owner == (object)owner && c.root == routine) Finish(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in Snapshot()) if (c.owner == (object)owner) Finish(c);
        }

        internal static void Clear() { lock (PlayerLoop.sync) { foreach (var c in running) c.done = true; running.Clear(); } }

        static Coroutine[] Snapshot() { lock (PlayerLoop.sync) return running.ToArray(); }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(c); return; }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                // A yielded enumerator runs inline as a sub-coroutine (custom instructions wait instead).
                if (y is IEnumerator sub && !(y is CustomYieldInstruction)) { c.stack.Push(sub); continue; }
                c.waitOn = y;
                c.atEndOfFrame = y is WaitForEndOfFrame;
                c.minFrame = PlayerLoop.frameCount + (c.atEndOfFrame && !inEndOfFrame ? 0 : 1);
                c.until = y is WaitForSeconds w ? Time.time + w.m_Seconds : float.NegativeInfinity;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            if (PlayerLoop.frameCount < c.minFrame || c.atEndOfFrame != inEndOfFrame) return false;
            switch (c.waitOn)
            {
                case WaitForSeconds _: return Time.time >= c.until;
                case Coroutine other: return other.done;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal static void Tick(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            try
            {
                foreach (var c in Snapshot())
                {
                    if (c.done) continue;
                    if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                    bool ready;
                    try { ready = Ready(c); } catch (Exception ex) { Debug.LogException(ex); Finish(c); continue; }
                    if (ready) Advance(c);
                }
            }
            finally { inEndOfFrame = false; }
        }
    }
}

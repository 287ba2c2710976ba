// Stand-in for the iTween animation library (global namespace): MoveTo moves the target to its end value
// over the given time after the delay, ShakePosition shakes it and puts it back; both run as a component
// on the target, driven by the engine's frame loop and Time.deltaTime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class iTween : MonoBehaviour
{
    sealed class Move
    {
        public bool isLocal, started;
        public float time, delay, elapsed;
        public string ease;
        public float? x, y, z;
        public Vector3? position;
        public Vector3 from, to;
    }

    sealed class Shake
    {
        public Vector3 amount, origin;
        public float time, elapsed;
        public bool started;
    }

    static readonly System.Random shakeRandom = new System.Random(1);
    Move move;
    Shake shake;

    public static Hashtable Hash(params object[] args)
    {
        // An odd count throws here, whereas iTween's Hash logs an error and returns null.
        if (args == null || args.Length % 2 != 0) throw new ArgumentException("iTween.Hash needs an even number of arguments");
        var table = new Hashtable();
        for (int i = 0; i < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    static iTween On(GameObject target)
    {
        if (target == null) throw new ArgumentNullException(nameof(target));
        var tween = target.GetComponent<iTween>();
        return tween != null ? tween : target.AddComponent<iTween>();
    }

    // Keys: x, y, z, position (Vector3), time (default 1), delay, islocal, easetype (linear, easeInExpo, easeOutExpo = default).
    // A new MoveTo on a target replaces the one running there.
    public static void MoveTo(GameObject target, Hashtable args)
    {
        // Only the keys listed above are read here; other keys iTween accepts, such as speed,
        // looptype or the oncomplete callbacks, are ignored.
        var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry e in args ?? new Hashtable()) d[e.Key.ToString()] = e.Value;
        Func<string, float?> num = k => d.TryGetValue(k, out object v) && v != null ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : (float?)null;
        On(target).move = new Move
        {
            time = Math.Max(0f, num("time") ?? 1f),
            delay = Math.Max(0f, num("delay") ?? 0f),
            isLocal = d.TryGetValue("islocal", out object local) && Convert.ToBoolean(local, CultureInfo.InvariantCulture),
            ease = d.TryGetValue("easetype", out object ease) && ease != null ? ease.ToString() : "easeOutExpo",
            x = num("x"), y = num("y"), z = num("z"),
            position = d.TryGetValue("position", out object p) && p is Vector3 v3 ? v3 : (Vector3?)null,
        };
    }

    public static void ShakePosition(GameObject target, Vector3 amount, float time)
    {
        var tween = On(target);
        tween.StopShake();
        tween.shake = new Shake { amount = amount, time = Math.Max(0f, time) };
    }

    void StopShake()
    {
        if (shake != null && shake.started) transform.position = shake.origin;
        shake = null;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (move != null) StepMove(move, dt);
        if (shake != null) StepShake(shake, dt);
    }

    void StepMove(Move m, float dt)
    {
        if (!m.started)
        {
            m.delay -= dt;
            if (m.delay > 0f) return;
            m.started = true;
            m.from = m.isLocal ? transform.localPosition : transform.position;
            Vector3 to = m.position ?? m.from;
            m.to = new Vector3(m.x ?? to.x, m.y ?? to.y, m.z ?? to.z);
            dt = -m.delay; // the part of this frame left after the delay
        }
        m.elapsed += dt;
        float t = m.time <= 0f ? 1f : Math.Min(1f, m.elapsed / m.time);
        // Only easeInExpo and linear are told apart; every other easetype name falls back to
        // easeOutExpo here, while iTween has many more curves.
        float k = m.ease == "easeInExpo" ? (t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1)))
            : m.ease == "linear" ? t : (t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t));
        var pos = new Vector3(m.from.x + (m.to.x - m.from.x) * k, m.from.y + (m.to.y - m.from.y) * k, m.from.z + (m.to.z - m.from.z) * k);
        if (m.isLocal) transform.localPosition = pos;
        else transform.position = pos;
        if (t >= 1f && move == m) move = null;
    }

    void StepShake(Shake s, float dt)
    {
        if (!s.started) { s.started = true; s.origin = transform.position; }
        s.elapsed += dt;
        if (s.elapsed >= s.time) { StopShake(); return; }
        float fade = 1f - s.elapsed / s.time;
        transform.position = new Vector3(s.origin.x + Jitter(s.amount.x) * fade, s.origin.y + Jitter(s.amount.y) * fade, s.origin.z + Jitter(s.amount.z) * fade);
    }

    static float Jitter(float amount)
    {
        // The offsets come from a generator with a fixed seed, so shakes repeat the same jitter
        // from run to run, unlike iTween, which draws from Unity's Random.
        lock (shakeRandom) return (float)(shakeRandom.NextDouble() * 2.0 - 1.0) * amount;
    }
}

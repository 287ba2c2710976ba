// Stand-in for the Unity engine (UnityEngine core): ParticleSystem state with module handles (no particles are simulated).
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool m_Playing;
        int m_MaxParticles = 1000;
        MinMaxCurve m_StartLifetime = 5f, m_RateOverTime = 10f, m_RateOverDistance = 0f, m_Size = 1f;
        float m_Radius = 1f;
        MinMaxGradient m_Color = new MinMaxGradient(new Gradient());

        public bool isPlaying => m_Playing;
        public void Play() => m_Playing = true;
        public void Stop() => m_Playing = false;
        /// <summary>
        /// Does nothing in this stub, which holds no particles; Unity's Clear removes all live
        /// particles from the system.
        /// </summary>
        public void Clear() { }

        // Modules are handles: writes through a copy reach this system.
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem p) { ps = p; }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public int maxParticles { get => ps.m_MaxParticles; set => ps.m_MaxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem p) { ps = p; }
            public MinMaxCurve rateOverTime { get => ps.m_RateOverTime; set => ps.m_RateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => ps.m_RateOverDistance; set => ps.m_RateOverDistance = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem p) { ps = p; }
            public float radius { get => ps.m_Radius; set => ps.m_Radius = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem p) { ps = p; }
            public MinMaxGradient color { get => ps.m_Color; set => ps.m_Color = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal SizeOverLifetimeModule(ParticleSystem p) { ps = p; }
            public MinMaxCurve size { get => ps.m_Size; set => ps.m_Size = value; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            /// <summary>
            /// Unlike Unity's MinMaxCurve, this stub has no mode property, so only a null or
            /// non-null curve tells a constant value from a curve value.
            /// </summary>
            float m_Constant, m_CurveMultiplier;
            AnimationCurve m_Curve;
            public MinMaxCurve(float constant) { m_Constant = constant; m_CurveMultiplier = 1f; m_Curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { m_Constant = 0; m_CurveMultiplier = multiplier; m_Curve = curve; }
            public float constant { get => m_Constant; set => m_Constant = value; }
            public float curveMultiplier { get => m_CurveMultiplier; set => m_CurveMultiplier = value; }
            public AnimationCurve curve { get => m_Curve; set => m_Curve = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            /// <summary>
            /// This stub keeps no mode here either, unlike Unity; the gradient constructor also
            /// sets color to white.
            /// </summary>
            Gradient m_Gradient;
            Color m_Color;
            public MinMaxGradient(Gradient gradient) { m_Gradient = gradient; m_Color = Color.white; }
            public MinMaxGradient(Color color) { m_Gradient = null; m_Color = color; }
            public Gradient gradient { get => m_Gradient; set => m_Gradient = value; }
            public Color color { get => m_Color; set => m_Color = value; }
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}

// Stand-in for the Unity engine's particles (UnityEngine.ParticleSystem with its main module,
// ParticleSystemRenderer): nothing is drawn and no single particle is tracked, but a system keeps the
// engine's timing. It plays along game time, a run that does not loop stops emitting after its duration,
// what was emitted lives on for the start lifetime, and IsAlive, isPlaying, isStopped and time follow.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        /// <summary>Colours a new particle starts with.</summary>
        [Serializable]
        public struct MinMaxGradient
        {
            Color m_Color;
            public MinMaxGradient(Color color) { m_Color = color; }
            public Color color { get { return m_Color; } }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        /// <summary>The main settings; a copy still reads and writes the system it came from.</summary>
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public ParticleSystemScalingMode scalingMode { get { return m_System.m_ScalingMode; } set { m_System.m_ScalingMode = value; } }
        }

        float m_Duration = 5f;
        bool m_Loop = true;
        bool m_PlayOnAwake = true;
        float m_StartLifetime = 5f;
        MinMaxGradient m_StartColor = Color.white;
        ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;

        // A run began at game time m_RunStart; it emits while it lasts (a run that does not loop lasts its
        // duration) and what it emitted lives until m_AliveUntil.
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_RunStart;
        [NonSerialized] float m_AliveUntil = float.NegativeInfinity;

        public MainModule main { get { return new MainModule(this); } }
        public Color startColor { get { return m_StartColor.color; } set { m_StartColor = value; } }

        bool Emitting { get { Settle(); return m_Playing && (m_Loop || Time.time < m_RunStart + m_Duration); } }

        /// <summary>A run that does not loop goes on past its duration until its last particles die.</summary>
        void Settle()
        {
            if (!m_Playing || m_Loop || Time.time < m_RunStart + m_Duration) return;
            m_AliveUntil = m_RunStart + m_Duration + m_StartLifetime;
            if (Time.time >= m_AliveUntil) m_Playing = false;
        }

        public bool isPlaying { get { Settle(); return m_Playing; } }
        public bool isStopped { get { return !isPlaying; } }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.Emitting || Time.time < ps.m_AliveUntil) return true;
            return false;
        }

        /// <summary>Seconds into the current run (into the current cycle for a looping one); 0 when stopped.</summary>
        public float time
        {
            get
            {
                if (!isPlaying) return 0f;
                float t = Time.time - m_RunStart;
                return m_Loop && m_Duration > 0f ? t % m_Duration : Mathf.Min(t, m_Duration);
            }
            set { if (isPlaying) m_RunStart = Time.time - value; }
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.isPlaying) continue;
                ps.m_Playing = true;
                ps.m_RunStart = Time.time;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.Emitting) ps.m_AliveUntil = Time.time + ps.m_StartLifetime;
                ps.m_Playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_AliveUntil = float.NegativeInfinity;
            }
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.m_Playing && !ps.Emitting) ps.m_Playing = false;
                ps.m_AliveUntil = float.NegativeInfinity;
            }
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        internal override void OnBecameActive()
        {
            if (m_PlayOnAwake) Play(false);
        }

        internal override void OnBecameInactive()
        {
            Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }
}

// Stand-in for the Unity engine's animation clips and legacy Animation component (UnityEngine.AnimationClip,
// AnimationEvent, Animation, AnimationState): nothing is sampled or drawn. A clip's length comes from its
// curves; an Animation's states play along game time and stop once their clip has run out (unless wrapped).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only these four fields are kept. Unity's AnimationEvent also carries floatParameter,
    /// intParameter and messageOptions.
    /// </summary>
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public Object objectReferenceParameter;
    }

    public partial class AnimationClip
    {
        [SerializeField] List<AnimationCurve> m_curves = new List<AnimationCurve>();
        [SerializeField] List<AnimationEvent> m_events = new List<AnimationEvent>();

        /// <summary>Seconds to the last key of the clip's curves.</summary>
        public float length { get { return m_curves.Where(c => c.keys.Length > 0).Select(c => c.keys[c.keys.Length - 1].time).DefaultIfEmpty(0f).Max(); } }

        public AnimationEvent[] events
        {
            get { return m_events.ToArray(); }
            set { m_events = new List<AnimationEvent>(value ?? new AnimationEvent[0]); }
        }
    }

    public sealed class AnimationState
    {
        internal readonly AnimationClip m_clip;
        readonly string m_name;
        float m_speed = 1f;
        float m_startTime;
        float m_heldTime;
        internal bool m_playing;
        internal WrapMode m_wrapMode;

        internal AnimationState(AnimationClip clip, string name, WrapMode wrapMode)
        {
            m_clip = clip;
            m_name = name;
            m_wrapMode = wrapMode;
        }

        public string name { get { return m_name; } }
        public float length { get { return m_clip == null ? 0f : m_clip.length; } }

        public float speed
        {
            get { return m_speed; }
            set { float t = time; m_speed = value; time = t; }
        }

        /// <summary>Seconds played, growing with game time while the state plays.</summary>
        public float time
        {
            get { return m_playing ? (Time.time - m_startTime) * m_speed : m_heldTime; }
            set { m_heldTime = value; m_startTime = m_speed == 0f ? Time.time : Time.time - value / m_speed; }
        }

        internal bool Running
        {
            get
            {
                if (!m_playing) return false;
                bool wraps = m_wrapMode == WrapMode.Loop || m_wrapMode == WrapMode.PingPong || m_wrapMode == WrapMode.ClampForever;
                if (!wraps && (m_speed >= 0f ? time >= length : time <= 0f)) Stop();
                return m_playing;
            }
        }

        internal void Start() { float t = m_heldTime; m_playing = true; time = t; }
        internal void Stop() { m_playing = false; m_heldTime = 0f; }
    }

    public sealed class Animation : Behaviour
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] List<AnimationClip> m_Animations = new List<AnimationClip>();
        [SerializeField] List<string> m_Names = new List<string>();
        [SerializeField] WrapMode m_WrapMode;
        [NonSerialized] List<AnimationState> m_states;

        public bool playAutomatically = true;

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; foreach (AnimationState s in States) s.m_wrapMode = value; }
        }

        List<AnimationState> States
        {
            get
            {
                if (m_states == null)
                {
                    m_states = new List<AnimationState>();
                    for (int i = 0; i < m_Animations.Count; ++i)
                        m_states.Add(new AnimationState(m_Animations[i], m_Names[i], m_WrapMode));
                }
                return m_states;
            }
        }

        public AnimationState this[string name] { get { return States.FirstOrDefault(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_Animations.Add(clip);
            m_Names.Add(newName);
            States.RemoveAll(s => s.name == newName);
            States.Add(new AnimationState(clip, newName, m_WrapMode));
        }

        public bool isPlaying { get { return States.Any(s => s.Running); } }

        public bool Play()
        {
            if (m_Animation == null) return false;
            AnimationState state = States.FirstOrDefault(s => s.m_clip == m_Animation);
            if (state == null) { AddClip(m_Animation, m_Animation.name); state = States[States.Count - 1]; }
            return Play(state.name);
        }

        /// <summary>Plays the named state from its current time, stopping the others.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState s in States) if (s != state) s.Stop();
            if (!state.Running) state.Start();
            return true;
        }

        public void Stop() { foreach (AnimationState s in States) s.Stop(); }

        internal override void OnBecameActive()
        {
            bool first = !m_awoken;
            base.OnBecameActive();
            if (first && playAutomatically && enabled) Play();
        }
    }
}

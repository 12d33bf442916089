// Stand-in for the Unity engine's Animator (UnityEngine.Animator, RuntimeAnimatorController, AnimatorStateInfo,
// AnimatorClipInfo, StateMachineBehaviour): nothing is sampled or drawn, but the state machine runs. A controller
// holds states (each with a clip and behaviours, maybe inside a sub-state machine with behaviours of its own)
// and transitions taken on a trigger, a bool or an exit time;
// the animator keeps its parameters, advances its states each frame (or on Update(dt)) and tells each state's
// own copies of the behaviours when it enters, updates and leaves the state, and fires the events its clips pass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public partial class RuntimeAnimatorController
    {
        /// <summary>A state of the controller asset, in a sub-state machine when machine names one. The first state
        /// of a layer is its default state.</summary>
        [Serializable]
        public sealed class State
        {
            public string name;
            public int layer;
            public string machine;
            public AnimationClip motion;
            public float speed = 1f;
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        }

        /// <summary>A transition from a state (any state of the layer when from is null) to another, taken when
        /// its trigger is set (and then consumed), its bool parameter has the given value, or the normalized
        /// time of the state has reached exitTime (when not negative); every condition given must hold.</summary>
        [Serializable]
        public sealed class Transition
        {
            public string from;
            public string to;
            public string trigger;
            public string parameter;
            public bool value = true;
            public float exitTime = -1f;
        }

        /// <summary>A sub-state machine: its behaviours hear about every state in it, before the state's own.</summary>
        [Serializable]
        public sealed class StateMachine
        {
            public string name;
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        }

        // The content of the controller asset, which the engine's editor makes; here a test or the start builds it.
        public List<State> states = new List<State>();
        public List<StateMachine> stateMachines = new List<StateMachine>();
        public List<Transition> transitions = new List<Transition>();

        public AnimationClip[] animationClips { get { return states.Where(s => s.motion != null).Select(s => s.motion).Distinct().ToArray(); } }
    }

    public struct AnimatorStateInfo
    {
        internal int m_fullPath;
        internal int m_shortName;
        internal float m_normalizedTime;
        internal float m_length;

        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_fullPath || h == m_shortName; }
        public float normalizedTime { get { return m_normalizedTime; } }
        public float length { get { return m_length; } }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_clip;
        public AnimationClip clip { get { return m_clip; } }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    public sealed class Animator : Behaviour
    {
        sealed class Layer
        {
            public int index;
            public RuntimeAnimatorController.State state;
            public float time;
            public bool entered;
        }

        static Animator()
        {
            // Animators advance once a frame, by the step the coming frame lasts.
            PlayerLoop.BeforeFrame += () =>
            {
                float dt = PlayerLoop.FrameStep * Time.timeScale;
                foreach (Animator a in FindObjectsOfType<Animator>()) a.Update(dt);
            };
        }

        [SerializeField] RuntimeAnimatorController m_Controller;
        [NonSerialized] List<Layer> m_layers;
        [NonSerialized] Dictionary<object, StateMachineBehaviour[]> m_behaviours;
        [NonSerialized] readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();

        public float speed = 1f;
        public AnimatorCullingMode cullingMode;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { Forget(); m_Controller = value; }
        }

        /// <summary>The engine's hash of a name: its CRC-32.</summary>
        public static int StringToHash(string name) { return unchecked((int)Crc32.Of(Encoding.UTF8.GetBytes(name ?? ""))); }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { m_floats.TryGetValue(id, out float v); return v; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { m_bools.TryGetValue(id, out bool v); return v; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_bools[id] = true; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_bools[id] = false; }

        List<Layer> Layers
        {
            get
            {
                if (m_layers != null) return m_layers;
                m_layers = new List<Layer>();
                m_behaviours = new Dictionary<object, StateMachineBehaviour[]>();
                if (m_Controller == null) return m_layers;
                // Each animator works with its own copies of the controller's behaviours.
                foreach (RuntimeAnimatorController.StateMachine m in m_Controller.stateMachines)
                    m_behaviours[m] = m.behaviours.Where(b => b != null).Select(b => Instantiate(b)).ToArray();
                foreach (RuntimeAnimatorController.State s in m_Controller.states)
                {
                    m_behaviours[s] = s.behaviours.Where(b => b != null).Select(b => Instantiate(b)).ToArray();
                    if (m_layers.All(l => l.index != s.layer)) m_layers.Add(new Layer { index = s.layer, state = s });
                }
                m_layers.Sort((a, b) => a.index.CompareTo(b.index));
                return m_layers;
            }
        }

        Layer GetLayer(int index) { return Layers.FirstOrDefault(l => l.index == index); }

        static string LayerName(int index) { return index == 0 ? "Base Layer" : "Layer " + index; }
        static float Length(RuntimeAnimatorController.State s) { return s.motion != null && s.motion.length > 0f ? s.motion.length : 1f; }

        AnimatorStateInfo Info(Layer layer)
        {
            if (layer == null) return default(AnimatorStateInfo);
            RuntimeAnimatorController.State s = layer.state;
            return new AnimatorStateInfo
            {
                m_fullPath = StringToHash(LayerName(layer.index) + "." + s.name),
                m_shortName = StringToHash(s.name),
                m_normalizedTime = layer.time / Length(s),
                m_length = Length(s),
            };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return Info(GetLayer(layerIndex)); }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            Layer layer = GetLayer(layerIndex);
            if (layer == null || layer.state.motion == null) return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { m_clip = layer.state.motion } };
        }

        /// <summary>Transitions here are immediate.</summary>
        public bool IsInTransition(int layerIndex) { return false; }

        public T GetBehaviour<T>() where T : StateMachineBehaviour { return GetBehaviours<T>().FirstOrDefault(); }
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            _ = Layers;
            return m_behaviours.Values.SelectMany(bs => bs).OfType<T>().ToArray();
        }

        StateMachineBehaviour[] MachineBehaviours(string machine)
        {
            RuntimeAnimatorController.StateMachine m = machine == null ? null : m_Controller.stateMachines.FirstOrDefault(sm => sm.name == machine);
            return m == null ? new StateMachineBehaviour[0] : m_behaviours[m];
        }

        /// <summary>The behaviours that hear about a state: its sub-state machine's, then its own.</summary>
        IEnumerable<StateMachineBehaviour> Behaviours(RuntimeAnimatorController.State s) { return MachineBehaviours(s.machine).Concat(m_behaviours[s]); }

        void Enter(Layer layer, RuntimeAnimatorController.State next, float time)
        {
            RuntimeAnimatorController.State previous = layer.state;
            if (layer.entered)
            {
                foreach (StateMachineBehaviour b in Behaviours(previous).ToArray()) b.OnStateExit(this, Info(layer), layer.index);
                if (previous.machine != null && previous.machine != next.machine)
                    foreach (StateMachineBehaviour b in MachineBehaviours(previous.machine)) b.OnStateMachineExit(this, StringToHash(LayerName(layer.index) + "." + previous.machine));
            }
            layer.state = next;
            layer.time = time;
            layer.entered = true;
            foreach (StateMachineBehaviour b in Behaviours(next).ToArray()) b.OnStateEnter(this, Info(layer), layer.index);
        }

        /// <summary>Goes to the state (searched in every layer when layer is -1), at normalizedTime, or from the
        /// start when it is not given and the layer was elsewhere.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (m_Controller == null) return;
            int stateNameHash = StringToHash(stateName);
            foreach (Layer l in Layers)
            {
                if (layer != -1 && l.index != layer) continue;
                RuntimeAnimatorController.State next = m_Controller.states.FirstOrDefault(s => s.layer == l.index &&
                    (StringToHash(s.name) == stateNameHash || StringToHash(LayerName(l.index) + "." + s.name) == stateNameHash));
                if (next == null) continue;
                bool restart = !float.IsNegativeInfinity(normalizedTime);
                if (next == l.state && l.entered && !restart) return;
                Enter(l, next, restart ? normalizedTime * Length(next) : 0f);
                return;
            }
        }

        /// <summary>Advances the states by deltaTime times speed: takes the transitions whose conditions hold, then
        /// tells the behaviours of the current states.</summary>
        public void Update(float deltaTime)
        {
            if (m_Controller == null) return;
            foreach (Layer layer in Layers)
            {
                if (!layer.entered) Enter(layer, layer.state, 0f);
                float before = layer.time;
                layer.time += deltaTime * speed * layer.state.speed;
                // The events of the state's clip that this step passes call their function on the animator's object.
                if (layer.state.motion != null)
                    foreach (AnimationEvent e in layer.state.motion.events.Where(e => e.time >= before && e.time < layer.time))
                        gameObject.SendMessage(e.functionName, (object)e.objectReferenceParameter ?? e.stringParameter, SendMessageOptions.RequireReceiver);
                RuntimeAnimatorController.Transition t = m_Controller.transitions.FirstOrDefault(tr => Holds(layer, tr));
                if (t != null)
                {
                    if (t.trigger != null) ResetTrigger(t.trigger);
                    Enter(layer, m_Controller.states.First(s => s.layer == layer.index && s.name == t.to), 0f);
                }
                foreach (StateMachineBehaviour b in Behaviours(layer.state).ToArray()) b.OnStateUpdate(this, Info(layer), layer.index);
            }
        }

        bool Holds(Layer layer, RuntimeAnimatorController.Transition t)
        {
            if (t.from == null ? t.to == layer.state.name : t.from != layer.state.name) return false;
            if (!m_Controller.states.Any(s => s.layer == layer.index && s.name == t.to)) return false;
            if (t.trigger == null && t.parameter == null && t.exitTime < 0f) return false;
            if (t.trigger != null && !GetBool(t.trigger)) return false;
            if (t.parameter != null && GetBool(t.parameter) != t.value) return false;
            return t.exitTime < 0f || layer.time / Length(layer.state) >= t.exitTime;
        }

        /// <summary>Sends every layer back to its default state and the parameters back to their defaults.</summary>
        public void Rebind()
        {
            if (m_layers != null)
                foreach (Layer layer in m_layers)
                {
                    layer.state = m_Controller.states.First(s => s.layer == layer.index);
                    layer.time = 0f;
                    layer.entered = false;
                }
            m_floats.Clear();
            m_bools.Clear();
        }

        void Forget()
        {
            if (m_behaviours != null)
                foreach (StateMachineBehaviour b in m_behaviours.Values.SelectMany(bs => bs)) Destroy(b);
            m_layers = null;
            m_behaviours = null;
        }

        /// <summary>As the engine does by default, an animator whose object is deactivated starts again from its
        /// default states and parameters.</summary>
        internal override void OnBecameInactive() { base.OnBecameInactive(); Rebind(); }

        internal override void OnDestroyed() { base.OnDestroyed(); Forget(); }
    }
}

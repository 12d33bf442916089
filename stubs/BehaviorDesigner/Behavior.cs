// Stand-in for the Behavior Designer plug-in's trees (BehaviorDesigner.Runtime): the tree asset
// (ExternalBehavior / ExternalBehaviorTree: the root task and variables an asset holds, read from Resources
// as its fields: "RootTask" and "m_variables" inline objects naming their class as "$class"; see
// Serialization.cs), the BehaviorTree component that runs its own copy of the asset's tasks on
// its object, and the BehaviorManager that ticks the enabled trees each frame or when told to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    /// <summary>A tree asset: the root task and the variables each tree made from it starts with.</summary>
    public abstract class ExternalBehavior : ScriptableObject
    {
        public Task RootTask;
        [SerializeField] internal List<SharedVariable> m_variables = new List<SharedVariable>();

        public SharedVariable GetVariable(string name) { return m_variables.FirstOrDefault(v => v.Name == name); }

        public void SetVariable(string name, SharedVariable item)
        {
            item.Name = name;
            m_variables.RemoveAll(v => v.Name == name);
            m_variables.Add(item);
        }
    }

    public class ExternalBehaviorTree : ExternalBehavior { }

    public enum UpdateIntervalType { EveryFrame, Manual }

    /// <summary>Runs an ExternalBehavior's tasks on this object: its own copy of the tasks and of the
    /// variables, awakened once, then the root run on each tick of the BehaviorManager.</summary>
    public class BehaviorTree : MonoBehaviour
    {
        public bool StartWhenEnabled = true;
        public bool RestartWhenComplete;

        /// <summary>Raised when a run of the tree ends: the root finished (and does not restart) or
        /// the tree was disabled while running.</summary>
        public event System.Action OnBehaviorEnd;

        ExternalBehavior m_external;
        [NonSerialized] Dictionary<string, SharedVariable> m_variables;
        [NonSerialized] Task m_root;
        [NonSerialized] bool m_awoken;
        [NonSerialized] bool m_executing;
        [NonSerialized] bool m_unityStarted;

        public ExternalBehavior ExternalBehavior
        {
            get { return m_external; }
            set
            {
                if (m_executing && m_root != null) m_root.Stop();
                m_external = value;
                m_variables = null;
                m_root = null;
                m_awoken = false;
            }
        }

        /// <summary>This tree's own copies of the asset's variables, made on first use (a copied
        /// object's tree makes its own too).</summary>
        Dictionary<string, SharedVariable> Variables
        {
            get
            {
                if (m_variables != null) return m_variables;
                m_variables = new Dictionary<string, SharedVariable>();
                if (m_external != null)
                    foreach (SharedVariable v in m_external.m_variables) m_variables[v.Name] = v.Copy();
                return m_variables;
            }
        }

        public SharedVariable GetVariable(string name)
        {
            SharedVariable v;
            return name != null && Variables.TryGetValue(name, out v) ? v : null;
        }

        public void SetVariableValue(string name, object value)
        {
            SharedVariable v = GetVariable(name);
            if (v != null) v.SetValue(value);
        }

        /// <summary>Makes this tree's own copy of the asset's tasks if it has none yet.</summary>
        public void CheckForSerialization()
        {
            if (m_root != null || m_external == null || m_external.RootTask == null) return;
            m_root = m_external.RootTask.CopyFor(this);
            m_awoken = false;
        }

        /// <summary>Points the task's shared-variable fields at this tree's variable of the same name,
        /// or at a copy of their own when they name none, and binds the task to this object.</summary>
        internal void LinkVariables(Task task)
        {
            task.Bind(this);
            for (Type t = task.GetType(); t != null && t != typeof(Task); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(SharedVariable).IsAssignableFrom(f.FieldType)) continue;
                    var own = (SharedVariable)f.GetValue(task);
                    if (own == null) continue;
                    SharedVariable tree = GetVariable(own.Name);
                    f.SetValue(task, tree != null && f.FieldType.IsInstanceOfType(tree) ? tree : own.Copy());
                }
            }
        }

        public void EnableBehavior()
        {
            CheckForSerialization();
            if (m_root == null) return;
            if (!m_awoken)
            {
                m_awoken = true;
                foreach (Task t in m_root.SelfAndDescendants().ToList()) t.OnAwake();
            }
            if (m_executing) return;
            m_executing = true;
            BehaviorManager.Register(this);
        }

        public void DisableBehavior()
        {
            if (!m_executing) return;
            m_executing = false;
            BehaviorManager.Unregister(this);
            if (m_root != null) m_root.Stop();
            OnBehaviorEnd?.Invoke();
        }

        /// <summary>Runs the root once; when it finishes it starts again next tick if the tree
        /// restarts, else the run ends.</summary>
        internal void Tick()
        {
            if (!m_executing || m_root == null || !isActiveAndEnabled) return;
            TaskStatus status = m_root.Execute();
            if (status == TaskStatus.Running || RestartWhenComplete) return;
            m_executing = false;
            BehaviorManager.Unregister(this);
            OnBehaviorEnd?.Invoke();
        }

        public void Start()
        {
            m_unityStarted = true;
            if (StartWhenEnabled) EnableBehavior();
        }

        void OnEnable()
        {
            if (m_unityStarted && StartWhenEnabled) EnableBehavior();
        }

        void OnDisable() { DisableBehavior(); }
    }

    /// <summary>Ticks the enabled trees: every frame from the player loop, or only when Tick is
    /// called if UpdateInterval is Manual. The last one awoken takes over the trees of the one before; one
    /// is made when a tree is enabled and none exists.</summary>
    public class BehaviorManager : MonoBehaviour
    {
        public static BehaviorManager instance;

        public UpdateIntervalType UpdateInterval = UpdateIntervalType.EveryFrame;
        readonly List<BehaviorTree> m_trees = new List<BehaviorTree>();

        void Awake()
        {
            if (instance != null && instance != this)
            {
                m_trees.AddRange(instance.m_trees);
                instance.m_trees.Clear();
            }
            instance = this;
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        internal static void Register(BehaviorTree tree)
        {
            if (instance == null) new GameObject("Behavior Manager").AddComponent<BehaviorManager>();
            if (!instance.m_trees.Contains(tree)) instance.m_trees.Add(tree);
        }

        internal static void Unregister(BehaviorTree tree)
        {
            if (instance != null) instance.m_trees.Remove(tree);
        }

        public void Tick()
        {
            foreach (BehaviorTree tree in m_trees.ToArray())
                if (tree != null) tree.Tick();
        }

        void Update()
        {
            if (UpdateInterval != UpdateIntervalType.Manual) Tick();
        }
    }
}

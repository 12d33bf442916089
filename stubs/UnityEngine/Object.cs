// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject): creation, components, the lifecycle messages found by name,
// activation, copies, destruction at the end of the frame, and the rule that a destroyed object equals null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] private string m_name;
        /// <summary>
        /// The flags are only stored and nothing in this stub reads them, whereas Unity uses them
        /// to hide objects and to keep them from being saved.
        /// </summary>
        [NonSerialized] public HideFlags hideFlags;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj);
        }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) obj.DestroyNow();
        }

        internal virtual void DestroyNow() { m_destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_scene = SceneManagement.Scene.DontDestroyOnLoadIndex;
        }

        public static Object Instantiate(Object original) { return Clone(original, null, false, null); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, true, Tuple.Create(position, rotation)); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

        static Object Clone(Object original, Transform parent, bool worldSpace, Tuple<Vector3, Quaternion> pose)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                GameObject source = original as GameObject ?? ((Component)original).gameObject;
                GameObject copy = ObjectCopier.CopyHierarchy(source, parent, worldSpace, pose);
                if (original is GameObject) return copy;
                int index = source.m_components.IndexOf((Component)original);
                return copy.m_components[index];
            }
            Object clone = (Object)ObjectCopier.CopySerializable(original, null);
            clone.name = original.name + "(Clone)";
            (clone as ScriptableObject)?.Created();
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_components)
                    if (type.IsInstanceOfType(c) && !c.m_destroyed && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            foreach (ScriptableObject so in ScriptableObject.s_live)
                if (type.IsInstanceOfType(so) && !so.m_destroyed) found.Add(so);
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();

        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal Transform m_transform;
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] internal int m_scene;

        /// <summary>
        /// Any string can be stored as the tag here; Unity throws when a tag that is not defined in
        /// the project is assigned.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is kept as the layer in this stub, whereas Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_scene = SceneManagement.SceneManager.s_activeIndex;
            s_all.Add(this);
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            m_transform = (Transform)Component.Create(transformType, this);
            m_components.Add(m_transform);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_transform; } }
        public SceneManagement.Scene scene { get { return new SceneManagement.Scene(transform.root.gameObject.m_scene); } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy { get { return m_activeSelf && !m_destroyed && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>Active as a component search sees it: a prefab asset counts from its own root, not the holder that keeps it asleep.</summary>
        bool ActiveAsFound { get { return m_activeSelf && !m_destroyed && (m_transform.parent == null || m_transform.parent.gameObject == PrefabConverter.Holder || m_transform.parent.gameObject.ActiveAsFound); } }
        /// <summary>
        /// A tag that is not defined just compares unequal here, whereas Unity also logs an error
        /// for it.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            if (!value && wasActive) PropagateHierarchyChange(false);
            m_activeSelf = value;
            if (value && activeInHierarchy) PropagateHierarchyChange(true);
        }

        /// <summary>Tells the components of this object and of its descendants that are active
        /// beneath it that the hierarchy became active or inactive; an object a woken component
        /// took out from under this one during the walk is not told.</summary>
        internal void PropagateHierarchyChange(bool activating)
        {
            foreach (Transform t in transform.SelfAndDescendants().ToArray())
            {
                bool reached = true;
                for (Transform a = t; a != transform; a = a.parent)
                    if (a == null || !a.gameObject.m_activeSelf) { reached = false; break; }
                if (!reached || t.gameObject.m_destroyed) continue;
                foreach (Component c in t.gameObject.m_components.ToArray())
                {
                    if (activating) c.OnBecameActive();
                    else c.OnBecameInactive();
                }
            }
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_transform)) return m_transform;
                Transform replacement = (Transform)Component.Create(componentType, this);
                replacement.TakeOver(m_transform);
                m_components[m_components.IndexOf(m_transform)] = replacement;
                m_transform = replacement;
                return replacement;
            }
            // No DisallowMultipleComponent check is made here, so a second copy is always added;
            // Unity refuses such a duplicate and returns null.
            Component component = Component.Create(componentType, this);
            m_components.Add(component);
            if (activeInHierarchy) component.OnBecameActive();
            return component;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type) { return m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_destroyed); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component[] GetComponents(Type type) { return m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed).ToArray(); }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return transform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.ActiveAsFound)
                .SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.ActiveAsFound) found.AddRange(t.gameObject.GetComponents(type));
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour mb in m_components.OfType<MonoBehaviour>().ToArray())
                received |= mb.CallMessage(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // A name, or a path: "/Root/Child" from a root, "A/B" from an object named A anywhere; active objects only.
        public static GameObject Find(string name)
        {
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject g in s_all)
            {
                if (g.m_destroyed || g.name != parts[0] || (fromRoot && g.transform.parent != null)) continue;
                Transform t = parts.Length == 1 ? g.transform : g.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (activeInHierarchy) PropagateHierarchyChange(false);
            foreach (Transform child in transform.Children().ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in m_components.ToArray()) if (c != m_transform) c.DestroyNow();
            transform.DetachFromParent();
            m_transform.m_destroyed = true;
            base.DestroyNow();
            s_all.Remove(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;

        internal static Component Create(Type type, GameObject owner)
        {
            if (type.IsAbstract) throw new ArgumentException("Cannot add an abstract component: " + type);
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = owner;
            return component;
        }

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public bool CompareTag(string t) { return m_gameObject.CompareTag(t); }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

        internal virtual void OnBecameActive() { }
        internal virtual void OnBecameInactive() { }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (this is Transform && !m_gameObject.m_destroyed) { m_gameObject.DestroyNow(); return; }
            if (m_gameObject.activeInHierarchy && !m_gameObject.m_destroyed) OnBecameInactive();
            OnDestroyed();
            base.DestroyNow();
            if (!m_gameObject.m_destroyed) m_gameObject.m_components.Remove(this);
        }
        internal virtual void OnDestroyed() { }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool m_enabled = true;
        [NonSerialized] internal bool m_awoken;
        [NonSerialized] internal bool m_onEnableCalled;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (!m_gameObject.activeInHierarchy || !m_awoken) return;
                if (value) Enable(); else Disable();
            }
        }
        /// <summary>As the engine's: true once OnEnable has been called, until OnDisable.</summary>
        public bool isActiveAndEnabled { get { return m_enabled && m_gameObject.activeInHierarchy && m_onEnableCalled; } }

        internal override void OnBecameActive()
        {
            if (!m_awoken) { m_awoken = true; Message("Awake"); }
            if (m_enabled && !m_destroyed) Enable();
        }
        internal override void OnBecameInactive() { if (m_enabled) Disable(); }

        void Enable() { if (m_onEnableCalled) return; m_onEnableCalled = true; Message("OnEnable"); }
        void Disable() { if (!m_onEnableCalled) return; m_onEnableCalled = false; Message("OnDisable"); }
        internal override void OnDestroyed() { if (m_awoken) Message("OnDestroy"); }

        internal virtual void Message(string name) { }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_started;
        [NonSerialized] internal int m_enabledFrame = -1;

        internal override void Message(string name)
        {
            if (name == "OnEnable") m_enabledFrame = Time.frameCount;
            CallMessage(name, null);
        }

        internal bool CallMessage(string name, object arg)
        {
            MethodInfo m = MessageCache.Find(GetType(), name);
            if (m == null) return false;
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
                object result = m.Invoke(this, args);
                if (result is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.Start(new Coroutine(this, routine));
        }

        public static void print(object message) { Debug.Log(message); }

        internal override void OnBecameInactive()
        {
            base.OnBecameInactive();
            PlayerLoop.StopAll(this);
        }
        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            PlayerLoop.StopAll(this);
        }
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_live = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.Created();
            return so;
        }

        internal void Created()
        {
            s_live.Add(this);
            MessageCache.Call(this, "Awake");
            MessageCache.Call(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            MessageCache.Call(this, "OnDisable");
            MessageCache.Call(this, "OnDestroy");
            s_live.Remove(this);
            base.DestroyNow();
        }
    }

    /// <summary>The engine's messages (Awake, Start, Update, …), found by name on a script, private ones too.</summary>
    static class MessageCache
    {
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static MethodInfo Find(Type type, string name)
        {
            if (!s_cache.TryGetValue(type, out var methods)) s_cache[type] = methods = new Dictionary<string, MethodInfo>();
            if (methods.TryGetValue(name, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(Flags).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            return methods[name] = found;
        }

        public static void Call(Object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return;
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}

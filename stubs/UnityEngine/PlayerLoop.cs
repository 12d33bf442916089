// Stand-in for the Unity engine's player loop, Time, coroutines and yield instructions: the start
// (or a test) runs frames with PlayerLoop.RunFrame(); each frame advances Time by a fixed step and
// sends FixedUpdate, Start, Update, coroutines, LateUpdate, the cameras' render calls and end-of-frame
// work, then destroys what was destroyed during the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get { return time - PlayerLoop.s_levelLoadTime; } }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>
        /// A handler added after Complete() is never called in this stub, while Unity calls a
        /// handler registered after completion at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        object m_wait;
        float m_waitUntil;
        int m_frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal bool WaitsForEndOfFrame { get { return m_wait is WaitForEndOfFrame; } }

        internal bool Ready
        {
            get
            {
                if (m_done || m_frame == Time.frameCount && !(m_wait is WaitForEndOfFrame)) return false;
                switch (m_wait)
                {
                    case WaitForSeconds _: return Time.time >= m_waitUntil;
                    case Coroutine c: return c.m_done;
                    case AsyncOperation op: return op.isDone;
                    default: return true;
                }
            }
        }

        /// <summary>Runs the routine to its next yield; nested routines run in place.</summary>
        internal void Step()
        {
            m_frame = Time.frameCount;
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); break; }
                if (!moved) { m_stack.Pop(); continue; }
                m_wait = top.Current;
                if (m_wait is IEnumerator nested) { m_stack.Push(nested); continue; }
                if (m_wait is WaitForSeconds ws) m_waitUntil = Time.time + ws.m_Seconds;
                return;
            }
            m_done = true;
        }
    }

    public static class PlayerLoop
    {
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Object> s_toDestroy = new List<Object>();
        internal static float s_levelLoadTime;

        /// <summary>Seconds of game time that one frame lasts.</summary>
        public static float FrameStep { get; set; } = 1f / 30f;
        public static bool QuitRequested { get; internal set; }
        internal static event Action BeforeFrame;

        internal static Coroutine Start(Coroutine c)
        {
            s_coroutines.Add(c);
            c.Step();
            if (c.m_done) s_coroutines.Remove(c);
            return c;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_coroutines.Where(c => c.m_owner == owner).ToArray()) { c.m_done = true; s_coroutines.Remove(c); }
        }

        internal static void ScheduleDestroy(Object obj) { s_toDestroy.Add(obj); }
        internal static void LevelLoaded() { s_levelLoadTime = Time.time; }

        static bool s_initialised;

        /// <summary>Calls the static methods marked [RuntimeInitializeOnLoadMethod], as the player does once the first scene is loaded.</summary>
        static void RunInitializers()
        {
            s_initialised = true;
            const System.Reflection.BindingFlags all = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(PlayerLoop).Assembly.GetName().Name)))
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                // Every marked method runs here in one pass, whatever RuntimeInitializeLoadType it
                // names, while Unity runs them at different points of startup by that type.
                foreach (var method in types.SelectMany(t => t.GetMethods(all)).Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false)))
                    method.Invoke(null, null);
            }
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return GameObject.s_all.ToArray().Where(g => !g.m_destroyed && g.activeInHierarchy)
                .SelectMany(g => g.m_components.OfType<MonoBehaviour>().ToArray()).ToArray()
                .Where(b => !b.m_destroyed && b.m_enabled && b.gameObject.activeInHierarchy);
        }

        static void Send(string message, bool needsStarted)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (!needsStarted || b.m_started) b.CallMessage(message, null);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.WaitsForEndOfFrame != endOfFrame || !c.Ready) continue;
                c.Step();
                if (c.m_done) s_coroutines.Remove(c);
            }
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void RunFrame()
        {
            if (!s_initialised) RunInitializers();
            BeforeFrame?.Invoke();
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameStep;
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.unscaledTime += FrameStep;
            // realtimeSinceStartup advances by the fixed FrameStep in this stub, not with the wall
            // clock as in Unity.
            Time.realtimeSinceStartup += FrameStep;
            Time.time += Time.deltaTime;

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Send("FixedUpdate", true);
            }

            // Start runs after this frame's FixedUpdate steps here, whereas Unity calls Start
            // before a behaviour's first FixedUpdate.
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.m_started && b.m_enabledFrame < Time.frameCount))
            {
                b.m_started = true;
                b.CallMessage("Start", null);
            }
            Send("Update", true);

            RunCoroutines(false);
            Send("LateUpdate", true);
            Camera.RenderAll();
            RunCoroutines(true);

            // Objects destroyed during the frame go only after rendering and end-of-frame
            // coroutines here, while Unity destroys them after the Update loop and before
            // rendering.
            foreach (Object pending in s_toDestroy.ToArray())
            {
                s_toDestroy.Remove(pending);
                if (pending) pending.DestroyNow();
            }
        }

        /// <summary>Runs frames until the game quits or maxFrames have run; returns the frames run.</summary>
        public static int Run(int maxFrames)
        {
            int frames = 0;
            while (!QuitRequested && frames < maxFrames) { RunFrame(); frames++; }
            return frames;
        }

        /// <summary>Destroys every object and sets the clocks back, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_all.ToArray().Reverse()) if (go.transform.parent == null && !go.m_destroyed) go.DestroyNow();
            foreach (ScriptableObject so in ScriptableObject.s_live.ToArray()) so.DestroyNow();
            s_coroutines.Clear();
            s_toDestroy.Clear();
            QuitRequested = false;
            s_initialised = false;
            Time.frameCount = 0;
            Time.time = Time.unscaledTime = Time.fixedTime = Time.realtimeSinceStartup = s_levelLoadTime = 0f;
            Time.timeScale = 1f;
            Input.Reset();
            SceneManagement.SceneManager.Reset();
        }
    }
}

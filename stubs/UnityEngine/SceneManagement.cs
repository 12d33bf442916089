// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): there are no scene
// files; loading a scene switches the active scene index, destroys the objects that are not kept
// (DontDestroyOnLoad) in a single load, and raises sceneLoaded.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes are bare indices: s_loaded and s_activeIndex hold what is loaded and active, objects
    /// carry their scene in m_scene, and Load and Unload finish at once, returning operations that
    /// are already complete.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal const int DontDestroyOnLoadIndex = -1;
        readonly int m_index;
        internal Scene(int index) { m_index = index; }

        public int buildIndex { get { return m_index; } }
        public string name { get { return SceneManager.NameOf(m_index); } }
        public bool isLoaded { get { return m_index == DontDestroyOnLoadIndex || SceneManager.s_loaded.Contains(m_index); } }
        public GameObject[] GetRootGameObjects()
        {
            int index = m_index;
            return GameObject.s_all.Where(g => !g.m_destroyed && g.transform.parent == null && g.m_scene == index).ToArray();
        }
        public override bool Equals(object other) { return other is Scene s && s.m_index == m_index; }
        public override int GetHashCode() { return m_index; }
        public static bool operator ==(Scene a, Scene b) { return a.m_index == b.m_index; }
        public static bool operator !=(Scene a, Scene b) { return a.m_index != b.m_index; }
    }

    public static class SceneManager
    {
        internal static int s_activeIndex;
        internal static readonly List<int> s_loaded = new List<int> { 0 };
        static readonly List<string> s_names = new List<string>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>The scenes of the build, by index.</summary>
        public static IList<string> BuildScenes { get { return s_names; } }

        internal static string NameOf(int index) { return index >= 0 && index < s_names.Count ? s_names[index] : index == Scene.DontDestroyOnLoadIndex ? "DontDestroyOnLoad" : "Scene" + index; }

        public static Scene GetActiveScene() { return new Scene(s_activeIndex); }
        public static Scene GetSceneByBuildIndex(int index) { return new Scene(index); }
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; s_activeIndex = scene.buildIndex; return true; }
        /// <summary>
        /// Unity accepts only root objects here, while this stub moves the root of whatever object
        /// it is given.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { go.transform.root.gameObject.m_scene = scene.buildIndex; }

        /// <summary>
        /// Unity loads the scene in the next frame, but here the switch, including the Single
        /// unloading, is over before LoadScene returns.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Load(sceneBuildIndex, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Load(sceneBuildIndex, mode); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            Unload(sceneBuildIndex);
            op.Complete();
            return op;
        }

        static void Unload(int index)
        {
            foreach (GameObject root in new Scene(index).GetRootGameObjects()) root.DestroyNow();
            s_loaded.Remove(index);
            sceneUnloaded?.Invoke(new Scene(index));
        }

        static AsyncOperation Load(int index, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            if (mode == LoadSceneMode.Single)
            {
                foreach (int loaded in s_loaded.ToArray()) Unload(loaded);
                s_activeIndex = index;
                PlayerLoop.LevelLoaded();
            }
            if (!s_loaded.Contains(index)) s_loaded.Add(index);
            sceneLoaded?.Invoke(new Scene(index), mode);
            op.Complete();
            return op;
        }

        internal static void Reset()
        {
            s_activeIndex = 0;
            s_loaded.Clear();
            s_loaded.Add(0);
        }
    }
}

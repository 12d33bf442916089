using Rendavio;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace WelroLor
{
    /// <summary>
    /// Run this if your scene doesn't spawn with the MightyGlobalData, because the global data needs to be there before other behaviours start.
    /// </summary>
    public sealed class MightySceneProcess : MonoBehaviourExtended
    {
        /// <summary>
        /// True only when this object's scene is the active one.
        /// </summary>
        bool m_isStartingScene;

        private void Awake()
        {
            m_isStartingScene = SceneManager.GetActiveScene() == gameObject.scene;
            if (m_isStartingScene)
            {
                // Adds build scene 0 additively so the global data exists when this scene is
                // opened directly.
                SceneManager.LoadScene(0, LoadSceneMode.Additive);
            }
        }
    }
}

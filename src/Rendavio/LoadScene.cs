using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Rendavio
{
    public delegate void OnSceneLoaded();

    /// <summary>
    /// Loads a scene in the background beside the loader's own scene, showing the progress (in
    /// percent) in a text while it loads, makes it the active scene in place of the current one,
    /// then tells the watcher.
    /// </summary>
    public class LoadScene : MonoBehaviour
    {
        public void StartLoadScene(int sceneToLoad, int currentScene, Text progressionText, Text progressionLabel, OnSceneLoaded onSceneLoaded)
        {
            StartCoroutine(LoadSceneCoroutine(sceneToLoad, currentScene, progressionText, progressionLabel, onSceneLoaded));
        }

        private IEnumerator LoadSceneCoroutine(int sceneToLoad, int currentScene, Text progressionText, Text progressionLabel, OnSceneLoaded onSceneLoaded)
        {
            if (progressionLabel != null)
            {
                progressionLabel.gameObject.SetActive(true);
            }

            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Additive);

            while (!operation.isDone)
            {
                SetProgression(progressionText, operation.progress);
                yield return null;
            }

            SetProgression(progressionText, 1.0f);

            // The loaded scene becomes the active one and the scene it replaces is unloaded, but
            // this loader's own scene stays loaded under every other.
            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(sceneToLoad));
            if (currentScene != gameObject.scene.buildIndex)
            {
                yield return SceneManager.UnloadSceneAsync(currentScene);
            }

            if (progressionLabel != null)
            {
                progressionLabel.gameObject.SetActive(false);
            }

            if (onSceneLoaded != null)
            {
                onSceneLoaded();
            }
        }

        private static void SetProgression(Text progressionText, float progress)
        {
            if (progressionText != null)
            {
                progressionText.text = Mathf.RoundToInt(progress * 100.0f) + "%";
            }
        }
    }
}

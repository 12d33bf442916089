/*
 * Holds an environment's info and, each time it is enabled, keeps the object out of saving and
 * editing.
 */
using UnityEngine;

namespace WelroLor
{
    public class EnvironmentElement : MonoBehaviour
    {
        new public EnvironmentInfo Info;

        private void OnEnable()
        {
            hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
        }

        private void Update()
        {

        }
    }
}

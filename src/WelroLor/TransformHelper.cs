/*
 * Transform extensions that copy a transform's children into a list and destroy all of them, in
 * play mode or in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    internal static class TransformHelper
    {
        public static List<Transform> ToList(this Transform list)
        {
            var result = new List<Transform>();

            // Copying to a list lets callers destroy or move children while walking it, without
            // changing the collection being iterated.
            foreach (Transform item in list)
                result.Add(item);

            return result;
        }

        public static void DestroyChildren(this Transform transform)
        {
            foreach (var item in transform.ToList())
            {
                // Play mode uses deferred destruction, done at the end of the frame. Edit mode
                // needs DestroyImmediate because deferred destruction is not allowed there.
                if (Application.isPlaying)
                    UnityEngine.Object.DestroyObject(item.gameObject);
                else
                    UnityEngine.Object.DestroyImmediate(item.gameObject);
            }
        }
    }
}

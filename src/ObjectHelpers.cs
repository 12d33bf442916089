/*
 * Wraps Unity object creation and destruction so that a null prefab, object, list or parent is
 * simply ignored; a null prefab yields null instead of an error.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creating and destroying scene objects, null-safe.
/// </summary>
public static class ObjectHelpers
{
    public static GameObject InstanciatePrefab(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (prefab == null)
        {
            return null;
        }

        return Object.Instantiate(prefab, position, rotation);
    }

    public static void DestroyObject(GameObject gameObject)
    {
        // Unity's overloaded comparison also treats an already destroyed object as null, so a
        // double destroy is skipped.
        if (gameObject != null)
        {
            Object.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Destroys every object of the list.
    /// </summary>
    public static void DestroyObjects(List<GameObject> gameObjects)
    {
        if (gameObjects == null)
        {
            return;
        }

        foreach (GameObject gameObject in gameObjects)
        {
            DestroyObject(gameObject);
        }
    }

    public static void DestroyChildren(GameObject parent)
    {
        if (parent == null)
        {
            return;
        }

        Transform parentTransform = parent.transform;
        // Walks the children from the last index down. Object.Destroy takes effect at the end of
        // the frame, so every child stays at its index while the loop runs.
        for (int i = parentTransform.childCount - 1; i >= 0; --i)
        {
            Object.Destroy(parentTransform.GetChild(i).gameObject);
        }
    }
}

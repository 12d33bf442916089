using System.Collections.Generic;
using Rendavio;
using UnityEngine;

/// <summary>
/// Sits on a camera and, each frame, turns on the objects registered with it that are in view
/// (with a margin) and turns off the others.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CustomCullingGroup : MonoBehaviour
{
    [SerializeField]
    private float m_screenMargin = 0.1f;

    private readonly List<CustomCulledObject> m_culledObjects = new List<CustomCulledObject>();

    private Camera m_camera;

    public void Add(CustomCulledObject culledObject)
    {
        if (!m_culledObjects.Contains(culledObject))
        {
            m_culledObjects.Add(culledObject);
        }
    }

    public void Remove(CustomCulledObject culledObject)
    {
        m_culledObjects.Remove(culledObject);
    }

    void LateUpdate()
    {
        if (m_camera == null)
        {
            m_camera = GetComponent<Camera>();
        }

        for (int i = m_culledObjects.Count - 1; i >= 0; --i)
        {
            CustomCulledObject culledObject = m_culledObjects[i];

            if (culledObject == null)
            {
                m_culledObjects.RemoveAt(i);
                continue;
            }

            culledObject.SetVisible(!ExtendedMath.IsOffScreen(m_camera, culledObject.transform.position, m_screenMargin));
        }
    }
}

/// <summary>
/// An object whose children are turned off while its culling group sees it out of view.
/// </summary>
public class CustomCulledObject : MonoBehaviour
{
    private bool m_visible = true;

    public CustomCullingGroup CullingGroup { get; set; }

    public void Register()
    {
        if (CullingGroup != null)
        {
            CullingGroup.Add(this);
        }
    }

    /// <summary>
    /// Leaves the group and turns the children back on.
    /// </summary>
    public void Unregister()
    {
        if (CullingGroup != null)
        {
            CullingGroup.Remove(this);
        }

        SetVisible(true);
    }

    public void SetVisible(bool visible)
    {
        if (m_visible == visible)
        {
            return;
        }

        m_visible = visible;

        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(visible);
        }
    }

    void OnDestroy()
    {
        if (CullingGroup != null)
        {
            CullingGroup.Remove(this);
        }
    }
}

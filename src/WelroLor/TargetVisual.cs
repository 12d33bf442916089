/*
 * Shows a marker under the current target. A single enemy marker and a single destructible marker
 * are created under the game object and hidden. On each target change, both are hidden, and the
 * one matching the target's side is reparented to the target, scaled by its radius and shown. A
 * null target leaves both hidden.
 */
using UnityEngine;

namespace WelroLor
{
    public class TargetVisual
    {
        GameObject m_targetVisualEnemy;
        GameObject m_targetVisualDestructible;
        Targetable m_currentTarget;
        float m_textureWidth = -1;
        float m_referenceWidth = 256;
        float m_scaleFactor = -1;

        public TargetVisual()
        {
            m_targetVisualEnemy = GameObject.Instantiate(MightyDataManager.Instance.CurrentTargetPrefab, MightyBaseGame.Instance.gameObject.transform) as GameObject;
            m_targetVisualDestructible = GameObject.Instantiate(MightyDataManager.Instance.CurrentDestructibleTargetPrefab, MightyBaseGame.Instance.gameObject.transform) as GameObject;

            var spriteRenderer = m_targetVisualEnemy.GetComponent<SpriteRenderer>();
            m_textureWidth = spriteRenderer.sprite.texture.width;
            // Normalises the sprite to a 256-pixel reference: a 128-pixel texture gives a factor
            // of 2.
            m_scaleFactor = m_referenceWidth / m_textureWidth;

            m_targetVisualEnemy.SetActive(false);
            m_targetVisualDestructible.SetActive(false);
        }

        public void UpdateCurrentTarget(Targetable target)
        {
            // The same target, null included, changes nothing, so this can be called every frame.
            if (target == m_currentTarget)
            {
                return;
            }
            SetCurrentTarget(target);
            m_currentTarget = target;
        }

        void SetCurrentTarget(Targetable t)
        {
            // A marker destroyed along with a target it was parented to compares equal to null and
            // is instantiated again here.
            if (m_targetVisualEnemy == null)
            {
                m_targetVisualEnemy = GameObject.Instantiate(MightyDataManager.Instance.CurrentTargetPrefab, MightyBaseGame.Instance.gameObject.transform) as GameObject;
            }
            if (m_targetVisualDestructible == null)
            {
                m_targetVisualDestructible = GameObject.Instantiate(MightyDataManager.Instance.CurrentDestructibleTargetPrefab, MightyBaseGame.Instance.gameObject.transform) as GameObject;
            }
            m_targetVisualEnemy.SetActive(false);
            m_targetVisualDestructible.SetActive(false);

            // Both markers stay hidden, still parented to the previous target.
            if (t == null)
            {
                return;
            }

            bool isDestructible = t.Side == TargetableSide.Destructible;

            GameObject go = isDestructible ? m_targetVisualDestructible : m_targetVisualEnemy;
            Transform trans = go.transform;

            // Parenting makes the marker follow the target without per-frame updates.
            trans.SetParent(t.transform);
            var radius = t.Radius;
            // Example: radius 1.5 and factor 2 give a local scale of 3.
            trans.localScale = Vector3.one * radius * m_scaleFactor;
            // The marker sits 0.15 up, and for enemies it is pushed forward by half the radius.
            trans.localPosition = new Vector3(0f, 0.15f, isDestructible ? 0f : 0.5f * radius);
            // A 90-degree turn about x lays the sprite flat on the ground.
            trans.localEulerAngles = new Vector3(90f, 0f, 0f);
            go.SetActive(true);
        }
    }
}

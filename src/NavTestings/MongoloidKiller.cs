/*
 * Destroys any object carrying a NavMeshAgent 0.8 seconds after it enters this trigger. Pending
 * objects are kept in a dictionary of remaining seconds. Update counts each entry down; an expired
 * entry is removed from the dictionary, unregistered from m_WallActivator and destroyed.
 */
using UnityEngine;

using System.Linq;
using System.Collections.Generic;

namespace NavTestings
{
    /////////////////////////////////////////////////////////
    /// Simple world triggers
    public class MongoloidKiller : MonoBehaviour
    {
        public WallActivator m_WallActivator;
        private Dictionary<GameObject, float> m_GameObjectsToKill = new Dictionary<GameObject, float>();

        /////////////////////////////////////////////////////////
        void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<UnityEngine.AI.NavMeshAgent>())
            {
                GameObject agentGameObject = other.gameObject;
                // An agent that enters again keeps its existing countdown instead of restarting
                // it.
                if (!m_GameObjectsToKill.ContainsKey(agentGameObject))
                {
                    m_GameObjectsToKill.Add(agentGameObject, 0.8f);
                }
            }
        }

        /////////////////////////////////////////////////////////
        void Update()
        {
            // Uses indices with ElementAt rather than foreach, because the loop both removes and
            // rewrites entries, which a foreach over the dictionary does not allow.
            for (int i = m_GameObjectsToKill.Count; i > 0; i--)
            {
                GameObject key = m_GameObjectsToKill.ElementAt(i - 1).Key;
                float pendingTime = m_GameObjectsToKill[key];
                pendingTime -= Time.deltaTime;

                if (pendingTime > 0.0f)
                {
                    m_GameObjectsToKill[key] = pendingTime;
                }
                else
                {
                    m_GameObjectsToKill.Remove(key);
                    m_WallActivator.RemoveAgent(key);
                    Destroy(key);
                }
            }
        }
    }
}

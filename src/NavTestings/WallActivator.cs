/*
 * Keeps a wall up while any NavMeshAgent object is inside this trigger. Entries are recorded in a
 * list and raise the wall through its Animator's ShouldShow and ShouldHide flags. Exits and calls
 * to RemoveAgent drop entries, and once the list is empty they request hiding. NavBigWallFSM
 * deactivates the wall after its animator reaches Hidden.
 */
using UnityEngine;

using System.Collections.Generic;

namespace NavTestings
{
    /////////////////////////////////////////////////////////
    /// When an agent is entering the trigger, activate a wall; hide it once all agents are gone
    public class WallActivator : MonoBehaviour
    {
        public GameObject m_Wall;
        /// <summary>
        /// Distinct agent objects currently inside; a repeat entry is not added twice.
        /// </summary>
        private List<GameObject> m_GameObjectsInside = new List<GameObject>();

        /////////////////////////////////////////////////////////
        void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<UnityEngine.AI.NavMeshAgent>())
            {
                GameObject agentGameObject = other.gameObject;
                if (!m_GameObjectsInside.Contains(agentGameObject))
                {
                    m_GameObjectsInside.Add(agentGameObject);
                }
                // Entering always shows the wall and cancels any pending hide.
                m_Wall.SetActive(true);
                m_Wall.GetComponent<Animator>().SetBool("ShouldHide", false);
                m_Wall.GetComponent<Animator>().SetBool("ShouldShow", true);
            }
        }

        /////////////////////////////////////////////////////////
        void OnTriggerExit(Collider other)
        {
            if (other.GetComponent<UnityEngine.AI.NavMeshAgent>())
            {
                RemoveAgent(other.gameObject);
            }
        }

        /////////////////////////////////////////////////////////
        public void RemoveAgent(GameObject agent)
        {
            // Public so MongoloidKiller can unregister agents before destroying them. Removing an
            // agent that is not listed changes nothing, except that the hide flags are sent again
            // if the list is empty.
            m_GameObjectsInside.Remove(agent);
            if (m_GameObjectsInside.Count == 0)
            {
                m_Wall.GetComponent<Animator>().SetBool("ShouldHide", true);
                m_Wall.GetComponent<Animator>().SetBool("ShouldShow", false);
            }
        }
    }
}

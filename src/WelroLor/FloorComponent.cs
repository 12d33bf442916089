/*
 * Toggles a floor marker between its active and inactive visuals; exactly one of the two objects
 * is shown.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class FloorComponent : MonoBehaviourExtended
    {
        [SerializeField]
        private GameObject m_active;
        [SerializeField]
        private GameObject m_inactive;

        public void SetDungeonInfo(bool isCurrentFloor)
        {
            m_active.SetActive(isCurrentFloor);
            m_inactive.SetActive(!isCurrentFloor);
        }
    }
}

/*
 * When a collider carrying a Targetable enters this trigger and its Side shares at least one flag
 * with m_sideFilter, the assigned object is switched on; other colliders are ignored.
 */
using UnityEngine;

using WelroLor;

namespace NavTestings
{
    /////////////////////////////////////////////////////////
    public class ActivateGoOnTrigger : MonoBehaviour
    {
        public GameObject m_gameObjectToActivate;
        public TargetableSide m_sideFilter;

        /////////////////////////////////////////////////////////
        void OnTriggerEnter(Collider other)
        {
            Targetable otherTargetable = other.GetComponent<Targetable>();
            if (null == otherTargetable)
                return;

            if ((otherTargetable.Side & m_sideFilter) == 0)
                return;

            m_gameObjectToActivate.SetActive(true);
        }
    }
}

// Stand-in for the SRF library's component base (SRF.SRMonoBehaviour) that the debug panel's UI
// pieces in src/SRF derive from: a MonoBehaviour that keeps its own GameObject at hand.
using UnityEngine;

namespace SRF
{
    public abstract class SRMonoBehaviour : MonoBehaviour
    {
        GameObject m_cachedGameObject;

        public GameObject CachedGameObject
        {
            get
            {
                if (m_cachedGameObject == null) m_cachedGameObject = gameObject;
                return m_cachedGameObject;
            }
        }
    }
}

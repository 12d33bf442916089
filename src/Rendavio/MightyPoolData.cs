/*
 * Serialized per-pool settings: the private fields are filled in the inspector and read through
 * read-only properties, with GetPrefab left virtual so a subclass can choose the prefab another
 * way.
 */
using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// A pool set up in the inspector: the PoolManager creates it in Initialize.
    /// </summary>
    [System.Serializable]
    public class MightyPoolData
    {
        [SerializeField]
        protected GameObject m_prefab;

        [SerializeField]
        protected string m_poolName;

        /// <summary>
        /// These defaults apply to new entries only; values saved in the inspector replace them.
        /// </summary>
        [SerializeField]
        protected PoolEmptyStrategy m_poolEmptyStrategy = PoolEmptyStrategy.Extend_Double;

        [SerializeField]
        protected int m_poolSize = 5;

        public string PoolName { get { return m_poolName; } }

        public PoolEmptyStrategy PoolEmptyStrategy { get { return m_poolEmptyStrategy; } }

        public int PoolSize { get { return m_poolSize; } }

        public virtual GameObject GetPrefab()
        {
            return m_prefab;
        }
    }
}

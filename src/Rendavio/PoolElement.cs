using System.Collections.Generic;
using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// An object handed out by a PoolManager pool. The pool adds this component to elements whose
    /// prefab has none. Subclasses reset themselves in OnBackFromPool / OnReturnToPool.
    /// </summary>
    public class PoolElement : MonoBehaviour
    {
        public delegate void PoolElementCallback(PoolElement poolElement);

        private readonly List<PoolElementCallback> m_returnToPoolWatcher = new List<PoolElementCallback>();

        private PoolManager.Pool m_pool;

        private bool m_inPool;

        /// <summary>
        /// Callbacks told once when the element next goes back to its pool; the list is emptied
        /// afterwards, so a user registers again each time it takes the element.
        /// </summary>
        public List<PoolElementCallback> ReturnToPoolWatcher { get { return m_returnToPoolWatcher; } }

        internal PoolManager.Pool Pool
        {
            get { return m_pool; }
            set { m_pool = value; }
        }

        internal bool InPool
        {
            get { return m_inPool; }
            set { m_inPool = value; }
        }

        /// <summary>
        /// Called after the element is taken from its pool and activated.
        /// </summary>
        public virtual void OnBackFromPool()
        {
        }

        /// <summary>
        /// Called when the element goes into its pool; populating is true while the pool is being
        /// filled with new elements that were never used.
        /// </summary>
        public virtual void OnReturnToPool(bool populating)
        {
            if (populating)
            {
                return;
            }

            PoolElementCallback[] watchers = m_returnToPoolWatcher.ToArray();
            m_returnToPoolWatcher.Clear();

            foreach (PoolElementCallback watcher in watchers)
            {
                watcher(this);
            }
        }

        public void ReturnToPool()
        {
            if (m_pool == null)
            {
                Debug.LogWarning(name + " is not from a pool: deactivated instead.");
                gameObject.SetActive(false);
                return;
            }

            m_pool.Return(this);
        }
    }
}

/*
 * Pools are registered twice: by name, which is unique, and by prefab, which keeps the first pool
 * made for that prefab. Initialize must run first, because each pool copies the root at creation
 * and parents all its elements to it. A pool from the inspector data is created only by
 * Initialize, and the name overload of GetElement only finds existing pools. The prefab overload
 * makes a default pool when it needs one. HandOut takes an element, lets the caller's delegate see
 * it while it is still inactive, then activates it. Return and ReturnUsedElements deactivate
 * elements and put them back under the root.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Pools of copies of prefabs, kept inactive under a root transform. A pool is known by its name
    /// (the prefab's name when none is given) and by its prefab. GetElement hands out a free element,
    /// or follows the pool's PoolEmptyStrategy when none is free.
    /// </summary>
    [System.Serializable]
    public class PoolManager
    {
        /// <summary>
        /// Size of the pools that the prefab overload of GetElement creates on demand.
        /// </summary>
        private const int c_defaultPoolSize = 5;

        /// <summary>
        /// Each element is in either Free or Used, and InPool is true exactly while it is in Free.
        /// </summary>
        internal sealed class Pool
        {
            public string Name;
            public GameObject Prefab;
            public PoolEmptyStrategy EmptyStrategy;
            public Transform Root;
            public readonly List<PoolElement> Free = new List<PoolElement>();
            /// <summary>Handed-out elements, oldest first.</summary>
            public readonly List<PoolElement> Used = new List<PoolElement>();

            /// <summary>
            /// Null entries are counted until Take purges them, so this can run high after a scene
            /// unload.
            /// </summary>
            public int Count { get { return Free.Count + Used.Count; } }

            /// <summary>
            /// Each copy is renamed after the pool and gets a PoolElement if the prefab has none.
            /// It is linked back to this pool and deactivated before it is stored.
            /// </summary>
            public void Populate(int count)
            {
                for (int i = 0; i < count; ++i)
                {
                    GameObject instance = Object.Instantiate(Prefab, Root);
                    instance.name = Name;

                    PoolElement element = instance.GetComponent<PoolElement>();
                    if (element == null)
                    {
                        element = instance.AddComponent<PoolElement>();
                    }

                    element.Pool = this;
                    element.InPool = true;
                    instance.SetActive(false);
                    // True marks the call made when an element is created; Return passes false.
                    element.OnReturnToPool(true);
                    Free.Add(element);
                }
            }

            public PoolElement Take()
            {
                // Elements destroyed with their scene are forgotten.
                Free.RemoveAll(e => e == null);
                Used.RemoveAll(e => e == null);

                // When nothing is free, the strategy either refills Free, gives up, or frees an
                // element in use.
                if (Free.Count == 0)
                {
                    switch (EmptyStrategy)
                    {
                        case PoolEmptyStrategy.Extend_Double:
                            // Grows the pool by its own size, so 5 elements become 10. Max(1, …)
                            // makes a pool with no elements grow by one instead of zero.
                            Populate(Mathf.Max(1, Count));
                            break;
                        case PoolEmptyStrategy.Crash:
                            throw new PoolEmptyException("Pool " + Name + " is empty.");
                        case PoolEmptyStrategy.ReturnNull:
                            return null;
                        // Takes back the oldest handed-out element from whoever holds it. When
                        // nothing is handed out either, there is nothing to reuse.
                        case PoolEmptyStrategy.ReturnOldest:
                            if (Used.Count == 0)
                            {
                                return null;
                            }
                            Return(Used[0]);
                            break;
                    }
                }

                // Taking from the end avoids shifting the list. After ReturnOldest, the element
                // just returned is the one handed out again.
                PoolElement element = Free[Free.Count - 1];
                Free.RemoveAt(Free.Count - 1);
                Used.Add(element);
                element.InPool = false;
                return element;
            }

            public void Return(PoolElement element)
            {
                // A second return of the same element does nothing, so Free never holds an element
                // twice.
                if (element.InPool)
                {
                    return;
                }

                element.InPool = true;
                Used.Remove(element);

                // The callback runs while the element is still active. The null check after it
                // skips an element the callback left null, as Unity's == reports for a destroyed
                // object.
                element.OnReturnToPool(false);

                if (element != null)
                {
                    element.gameObject.SetActive(false);
                    // With false, the element keeps its local position, rotation and scale under
                    // the root.
                    element.transform.SetParent(Root, false);
                    Free.Add(element);
                }
            }
        }

        /// <summary>
        /// Pools set up in the inspector, created by Initialize.
        /// </summary>
        [SerializeField]
        private List<MightyPoolData> m_poolsData = new List<MightyPoolData>();

        /// <summary>
        /// Set by Initialize and copied into each pool when the pool is created.
        /// </summary>
        private Transform m_root;

        private readonly Dictionary<string, Pool> m_poolsByName = new Dictionary<string, Pool>();

        /// <summary>
        /// Only the first pool made for a prefab is stored here, so several names can share a
        /// prefab while prefab lookups find only that first pool.
        /// </summary>
        private readonly Dictionary<GameObject, Pool> m_poolsByPrefab = new Dictionary<GameObject, Pool>();

        public void Initialize(Transform root)
        {
            m_root = root;

            // With no inspector data the root is still set, so pools made later on demand use it.
            if (m_poolsData == null)
            {
                return;
            }

            foreach (MightyPoolData poolData in m_poolsData)
            {
                GameObject prefab = poolData.GetPrefab();
                // Entries without a prefab are skipped with no message.
                if (prefab != null)
                {
                    CreatePoolIfNeeded(prefab, poolData.PoolName, poolData.PoolEmptyStrategy, poolData.PoolSize);
                }
            }
        }

        public bool IsValidPool(string poolName)
        {
            return poolName != null && m_poolsByName.ContainsKey(poolName);
        }

        public void CreatePoolIfNeeded(GameObject prefab, string poolName, PoolEmptyStrategy poolEmptyStrategy, int poolSize)
        {
            if (string.IsNullOrEmpty(poolName))
            {
                // A null or empty name falls back to the prefab's name.
                poolName = prefab.name;
            }

            if (m_poolsByName.ContainsKey(poolName))
            {
                // The existing pool wins even if it was made from another prefab; no copies are
                // added and the new strategy and size are ignored.
                return;
            }

            Pool pool = new Pool();
            pool.Name = poolName;
            pool.Prefab = prefab;
            pool.EmptyStrategy = poolEmptyStrategy;
            pool.Root = m_root;

            m_poolsByName.Add(poolName, pool);
            if (!m_poolsByPrefab.ContainsKey(prefab))
            {
                m_poolsByPrefab.Add(prefab, pool);
            }

            // Population comes after registration, so the pool is already findable while it fills.
            pool.Populate(poolSize);
        }

        public GameObject GetElement(string poolName, BeforeBackFromPoolDelegate beforeBackFromPool)
        {
            Pool pool;
            // A null name and an unknown name are treated alike: an error is logged and the caller
            // gets null.
            if (poolName == null || !m_poolsByName.TryGetValue(poolName, out pool))
            {
                Debug.LogError("No pool named " + poolName);
                return null;
            }

            return HandOut(pool, beforeBackFromPool);
        }

        /// <summary>
        /// A prefab with no pool yet gets one of the default size.
        /// </summary>
        public GameObject GetElement(GameObject prefab, BeforeBackFromPoolDelegate beforeBackFromPool)
        {
            Pool pool;
            if (!m_poolsByPrefab.TryGetValue(prefab, out pool))
            {
                // Another prefab may already have a pool under this prefab's name.
                string poolName = m_poolsByName.ContainsKey(prefab.name) ? prefab.name + "#" + prefab.GetHashCode() : prefab.name;
                // Pools made this way grow on demand, starting at c_defaultPoolSize elements.
                CreatePoolIfNeeded(prefab, poolName, PoolEmptyStrategy.Extend_Double, c_defaultPoolSize);
                pool = m_poolsByPrefab[prefab];
            }

            return HandOut(pool, beforeBackFromPool);
        }

        public T GetElement<T>(string poolName, BeforeBackFromPoolDelegate beforeBackFromPool)
        {
            GameObject element = GetElement(poolName, beforeBackFromPool);
            // Null stands for nothing handed out; otherwise the result is whatever GetComponent<T>
            // finds on the element.
            return element == null ? default(T) : element.GetComponent<T>();
        }

        public T GetElement<T>(GameObject prefab, BeforeBackFromPoolDelegate beforeBackFromPool)
        {
            GameObject element = GetElement(prefab, beforeBackFromPool);
            return element == null ? default(T) : element.GetComponent<T>();
        }

        /// <summary>
        /// Takes back every element handed out by every pool.
        /// </summary>
        public void ReturnUsedElements()
        {
            foreach (Pool pool in m_poolsByName.Values)
            {
                // The snapshot is needed because Return removes entries from Used during the loop.
                foreach (PoolElement element in pool.Used.ToArray())
                {
                    pool.Return(element);
                }
            }
        }

        private static GameObject HandOut(Pool pool, BeforeBackFromPoolDelegate beforeBackFromPool)
        {
            PoolElement element = pool.Take();
            // Null comes from a ReturnNull pool, or a ReturnOldest pool with nothing handed out;
            // nothing is activated then.
            if (element == null)
            {
                return null;
            }

            // The delegate runs before SetActive(true) and OnBackFromPool, so it can place or set
            // up the element before it turns on.
            if (beforeBackFromPool != null)
            {
                beforeBackFromPool(element);
            }

            element.gameObject.SetActive(true);
            element.OnBackFromPool();
            return element.gameObject;
        }
    }
}

namespace WelroLor
{
    using Rendavio;
    using UnityEngine;

    /// <summary>
    /// Static front for the pool owned by WelroLorEntitiesManager; every call needs that
    /// singleton to exist.
    /// </summary>
    [System.Serializable]
    public class WelroLorPoolManager : PoolManager
    {
        /// <summary>
        /// Takes a free element from the named pool. beforeBackFromPool is passed on unchanged to
        /// the pool.
        /// </summary>
        public static GameObject GetFreeElement(string poolname, BeforeBackFromPoolDelegate beforeBackFromPool = null)
        {
            return SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PoolManager.GetElement(poolname, beforeBackFromPool);
        }

        /// <summary>
        /// Gets the free element.
        /// </summary>
        public static GameObject GetFreeElement(GameObject prefab, BeforeBackFromPoolDelegate beforeBackFromPool = null)
        {
            return SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PoolManager.GetElement(prefab, beforeBackFromPool);
        }

        /// <summary>
        /// Gets the free element.
        /// </summary>
        public static ComponentType GetFreeElement<ComponentType>(string poolname, BeforeBackFromPoolDelegate beforeBackFromPool = null)
        {
            return SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PoolManager.GetElement<ComponentType>(poolname, beforeBackFromPool);
        }

        /// <summary>
        /// Gets the free element.
        /// </summary>
        public static ComponentType GetFreeElement<ComponentType>(GameObject prefab, BeforeBackFromPoolDelegate beforeBackFromPool = null)
        {
            return SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PoolManager.GetElement<ComponentType>(prefab, beforeBackFromPool);
        }

        /// <summary>
        /// Reduces the usage of all element from this pool.
        /// </summary>
        public static void ReturnUsedPoolElements()
        {
            // Called when a floor is about to load, so pooled objects from the old floor are
            // handed back before the new floor uses the pools.
            SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PoolManager.ReturnUsedElements();
        }

        /// <summary>
        /// Creates the pool if needed.
        /// </summary>
        /// <param name="prefab">Prefab.</param>
        public static void _CreatePoolIfNeeded(GameObject prefab, string poolName = null, PoolEmptyStrategy poolEmptyStrategy = PoolEmptyStrategy.Extend_Double, int poolSize = 5)
        {
            // Defaults create 5 elements and use Extend_Double when the pool runs out.
            SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PoolManager.CreatePoolIfNeeded(prefab, poolName, poolEmptyStrategy, poolSize);
        }
    }
}

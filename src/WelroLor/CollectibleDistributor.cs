/*
 * Base asset for drop rules. EvaluateDropCount computes a count for a source type and caches it.
 * The public DropCollectibles then reports that cached count, and reports the pool prefab only
 * when the count is above zero. The base evaluation yields zero. CollectibleDistributorData holds
 * one distributor inside a data asset.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    [System.Serializable]
    public abstract class CollectibleDistributor : ScriptableObject
    {
        [SerializeField]
        public GameObject m_CollectiblePoolPrefab;
        // A volatile member, filled by EvaluateDropCount, and reused by next DropCollectible call.
        protected int m_cachedDropCount = 0;

        public abstract CollectibleDistributor Clone();

        public virtual void Initialize() {}

        public void DropCollectibles(GameplayElementType sourceType, out int collectibleCount, out GameObject collectiblePrefab)
        {
            collectibleCount = DropCollectibles(sourceType);
            collectiblePrefab = null;
            if (collectibleCount > 0)
            {
                collectiblePrefab = m_CollectiblePoolPrefab;
            }
        }

        /// <summary>
        /// Ignores its argument and returns whatever the last EvaluateDropCount stored, so
        /// EvaluateDropCount must run first.
        /// </summary>
        protected int DropCollectibles(GameplayElementType sourceType)
        {
            return m_cachedDropCount;
        }

        public virtual int EvaluateDropCount(GameplayElementType sourceType)
        {
            // The base rule drops nothing; overrides are expected to set the cache themselves.
            m_cachedDropCount = 0;
            return m_cachedDropCount;
        }

        public virtual void OnRetry()
        {}
    }

    [System.Serializable]
    public class CollectibleDistributorData : MightyScriptableObject
    {
        [SerializeField]
        public CollectibleDistributor m_CollectibleDistributor;
    }
}

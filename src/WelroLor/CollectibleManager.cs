/*
 * Builds the run's collectible distributors from level data, shares one random generator, and
 * updates every live collectible each frame. Initialize clones each distributor's data and
 * initializes the clone. Drop asks each distributor how many pickups to make and which prefab to
 * use. It then takes that many destinations at random, without reuse, from the caller's list and
 * spawns pooled collectibles that fly from the source position to them. Collectibles join and
 * leave the updated list through Register and Unregister from their pool callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor
{
    [Serializable]
    public class CollectibleManager
    {

        private List<CollectibleDistributor> m_CollectibleDistributors = new List<CollectibleDistributor>();
        private System.Random m_RNG = new System.Random();

        /// <summary>
        /// The list only exists at runtime and is refilled as collectibles leave their pool.
        /// </summary>
        [NonSerialized]
        private List<Collectible> m_Collectibles = new List<Collectible>();

        public void Initialize(List<CollectibleDistributorData> collectibleDistributorsData)
        {
            // With null data no distributors exist, so EvaluateDropCount returns 0 and Drop spawns
            // nothing.
            if (collectibleDistributorsData == null) return;
            for (int i = 0; i < collectibleDistributorsData.Count; i++)
            {
                CollectibleDistributor clone = collectibleDistributorsData[i].m_CollectibleDistributor.Clone();
                clone.Initialize();
                m_CollectibleDistributors.Add(clone);
            }
        }

        public System.Random RNG
        {
            get { return m_RNG; }
        }

        public void RegisterCollectible(Collectible collectible)
        {
            m_Collectibles.Add(collectible);
        }

        public void UnregisterCollectible(Collectible collectible)
        {
            m_Collectibles.Remove(collectible);
        }

        public void ManualUpdate()
        {
            // The loop runs backwards so that a collectible that unregisters during its update
            // does not make the loop skip the next one.
            for (int i = m_Collectibles.Count - 1; i >= 0; i--)
            {
                m_Collectibles[i].ManualUpdate();
            }
        }

        /// <summary>
        /// This sums the counts of all distributors. A distributor can change its state here:
        /// HealPotionDistributor counts the kill on each call.
        /// </summary>
        public int EvaluateDropCount(GameplayElementType sourceType)
        {
            int dropCount = 0;
            for (int i = 0; i < m_CollectibleDistributors.Count; i++)
            {
                dropCount += m_CollectibleDistributors[i].EvaluateDropCount(sourceType);
            }

            return dropCount;
        }

        /// <summary>
        /// The destination list is consumed. It must hold at least as many entries as the total
        /// drop count, or indexing into the emptied list throws.
        /// </summary>
        public void Drop(GameplayElementType sourceType, Vector3 position, ref List<Vector3> dropDestinations)
        {
            for (int i = 0; i < m_CollectibleDistributors.Count; i++)
            {
                Drop(m_CollectibleDistributors[i], sourceType, position, ref dropDestinations);
            }
        }

        public void Drop(CollectibleDistributor collectibleDistributor, GameplayElementType sourceType, Vector3 position, ref List<Vector3> dropDestinations)
        {
            int dropCount = 0;
            GameObject collectibleToSpawn = null;
            collectibleDistributor.DropCollectibles(sourceType, out dropCount, out collectibleToSpawn);

            for (int i = 0; i < dropCount; i++)
            {
                // The upper bound of Next is exclusive; with 3 destinations left the index is 0, 1
                // or 2, and that entry is removed so no two pickups share a spot.
                int destinationIndex = m_RNG.Next(0, dropDestinations.Count);

                Vector3 destination = dropDestinations[destinationIndex];
                dropDestinations.RemoveAt(destinationIndex);

                Collectible collectible = WelroLorPoolManager.GetFreeElement<Collectible>(collectibleToSpawn);
                collectible.Reset(position, destination);
            }
        }

        /// <summary>
        /// Each distributor's per-attempt state is reset, for example the potion and kill counters.
        /// </summary>
        public void OnRetry()
        {
            for (int i = 0; i < m_CollectibleDistributors.Count; i++)
            {
                m_CollectibleDistributors[i].OnRetry();
            }
        }
    }
}

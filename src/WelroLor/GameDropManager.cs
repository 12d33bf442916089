/*
 * Extends the base drop manager for play: it records gear and material counts after generation and
 * turns each Drop into a pooled CollectibleDrop. Each spawned drop gets a random destination and
 * an auto-collect duration from its distance to the player. Spawned drops register themselves
 * through pool callbacks, and this manager updates them, can start collecting all of them or can
 * force-collect them. ResetDrops copies the undistributed drop groups into a per-session
 * dictionary, and the distribution hooks are empty here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class GameDropManager : DropManager
    {
        [Header("Basic drop prefabs")]
        [SerializeField]
        protected GameObject m_CollectiblePoolPrefab_Currency = null;
        /// <summary>
        /// This is a per-session copy of the undistributed drops, keyed by group index and filled
        /// by ResetSessionUndistributedDrops.
        /// </summary>
        protected Dictionary<int, List<Drop>> m_undistributedDropsSession;

        [SerializeField] protected MightyCurrencyType m_currencyType;

        [SerializeField]
        private AnimationCurve m_autoCollectDurationPerDistance;

        /// <summary>
        /// These counts are bytes (0 to 255) and are set from the list counts after generation or
        /// regrouping.
        /// </summary>
        private byte m_gearDropCount;
        private byte m_materialDropCount;

        private List<CollectibleDrop> m_collectibleDrops = new List<CollectibleDrop>();

        #region Properties
        public MightyCurrencyType CurrencyType
        {
            get { return m_currencyType; }
        }

        public byte GearDropCount
        {
            get { return m_gearDropCount; }
            set { m_gearDropCount = value; }
        }
        
        public byte MaterialDropCount
        {
            get { return m_materialDropCount; }
            set { m_materialDropCount = value; }
        }

        /// <summary>
        /// The two byte counts are added as ints, so the total can go above 255.
        /// </summary>
        public int DropCounts { get { return GearDropCount + MaterialDropCount; } }


        #endregion Properties

        public virtual void OnLevelComplete(ITrackedObject lastTrackedObject)
        {
            SaveDropTables();
        }

        public virtual void ResetDrops()
        {
            ResetSessionUndistributedDrops();
        }

        public override void GenerateDrops(
            Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            base.GenerateDrops(dropResults);

            // The counts are read from the groups that the base generation filled.
            GearDropCount = (byte) m_undistributedDrops[(int) DropCategory.ItemsGroupIndex].Count;
            MaterialDropCount = (byte) m_undistributedDrops[(int) DropCategory.MaterialsGroupIndex].Count;
        }

        protected override void RegroupMaterialDrops()
        {
            // With no material drops the base regrouping is skipped entirely.
            if (MaterialDropCount == 0) return;

            base.RegroupMaterialDrops();
            // The count is read again after regrouping because the base step can change the
            // materials list.
            MaterialDropCount = (byte) UndistributedDrops[(int) DropCategory.MaterialsGroupIndex].Count;
        }
        
        public void ForceCollectDrops()
        {
            // The loop only moves on because the list shrinks. Returning a drop to the pool calls
            // CollectibleDrop.OnReturnToPool, which removes it through UnregisterCollectibleDrop.
            while (m_collectibleDrops.Count > 0)
            {
                CollectibleDrop collectibleDrop = m_collectibleDrops[0];
                // A drop that was already collected has a null m_drop, so it is only sent back to
                // the pool and is not rewarded twice.
                if (collectibleDrop.m_drop != null)
                {
                    collectibleDrop.Collect();
                }
                collectibleDrop.ReturnToPool();
            }
        }

        public void StartCollectingWithTransform(Transform transform)
        {
            foreach (CollectibleDrop c in m_collectibleDrops)
            {
                // Drops that were already collected are skipped; only those still holding a drop
                // start flying to the transform.
                if (c.m_drop != null)
                {
                    c.StartCollectingWithTransform(transform);
                }
            }
        }

        /// <summary>
        /// This spawns only the first drop of the pack and removes it, so repeated calls empty the
        /// pack one drop at a time. A null or empty pack does nothing.
        /// </summary>
        public void Drop(DropsPack dropsPack, Vector3 position, ref List<Vector3> dropDestinations)
        {
            if (dropsPack == null || dropsPack.Drops == null || dropsPack.Drops.Count == 0) return;

            Drop drop = dropsPack.Drops[0];
            SpawnDropPrefab(drop, position, ref dropDestinations);

            dropsPack.Drops.RemoveAt(0);
        }

        /// <summary>
        /// This empties the whole pack. Each spawn uses one destination, so the list needs at least
        /// as many entries as the pack holds drops.
        /// </summary>
        public void DropAll(DropsPack dropsPack, Vector3 position, ref List<Vector3> dropDestinations)
        {
            if (dropsPack == null || dropsPack.Drops == null) return;

            while (0 < dropsPack.Drops.Count)
            {
                Drop drop = dropsPack.Drops[0];
                SpawnDropPrefab(drop, position, ref dropDestinations);

                dropsPack.Drops.RemoveAt(0);
            }
        }

        private void SpawnDropPrefab(Drop drop, Vector3 position, ref List<Vector3> dropDestinations)
        {
            string key = drop.GetCollectibleDropKey();
            
            // A random index is taken and that destination is removed, so drops from one source
            // never share a spot.
            int destinationIndex = m_RNG.Next(0, dropDestinations.Count);
            Vector3 destination = dropDestinations[destinationIndex];
            dropDestinations.RemoveAt(destinationIndex);

            // The distance is measured from the destination to the player, not from the drop's
            // source position.
            Vector3 playerPos = WelroLorEntitiesManager.Instance.HumanPlayer.transform.position;

            CollectibleDrop collectibleDrop = WelroLorPoolManager.GetFreeElement<CollectibleDrop>(key);

            float distance = (destination - playerPos).magnitude;
            float duration = m_autoCollectDurationPerDistance.Evaluate(distance);
            // The curve result is kept between 0.1 and 10 seconds. A curve value of 15 becomes 10,
            // and 0.02 becomes 0.1.
            duration = Mathf.Clamp(duration, 0.1f, 10f);

            collectibleDrop.Reset(drop, position, destination, duration);
        }

        protected void ResetSessionUndistributedDrops()
        {
            if (m_undistributedDropsSession == null)
            {
                // Capacity is set to the number of groups the first time only; later calls reuse
                // the dictionary.
                m_undistributedDropsSession = new Dictionary<int, List<Drop>>(UndistributedDrops.Count);
            }

            m_undistributedDropsSession.Clear();
            for (int i = 0; i < UndistributedDrops.Count; ++i)
            {
                List<Drop> drops = UndistributedDrops[i];
                if (!m_undistributedDropsSession.ContainsKey(i))
                    m_undistributedDropsSession[i] = new List<Drop>(drops.Count);
                // Each group gets its own list holding the same Drop objects. Later changes to a
                // session list leave UndistributedDrops untouched.
                List<Drop> sessionDrops = m_undistributedDropsSession[i];
                sessionDrops.Clear();
                for (int j = 0; j < drops.Count; ++j)
                {
                    sessionDrops.Add(drops[j]);
                }
            }
        }

        public virtual void InitializeDistribute()
        {
        }

        public virtual void DistributeDrops(int floorIndex)
        {
        }

        /// <summary>
        /// The base returns null; Drop and DropAll treat a null pack as nothing to spawn.
        /// </summary>
        public virtual DropsPack RetrieveDropsPack(GameplayElementType sourceType)
        {
            return null;
        }

        public void RegisterCollectibleDrop(CollectibleDrop collectibleDrop)
        {
            m_collectibleDrops.Add(collectibleDrop);
        }

        public void UnregisterCollectibleDrop(CollectibleDrop collectibleDrop)
        {
            m_collectibleDrops.Remove(collectibleDrop);
        }

        public void ManualUpdate()
        {
            // The loop runs backwards so that a drop that leaves the list during its update does
            // not make the loop skip the next one.
            for (int i = m_collectibleDrops.Count - 1; i >= 0; i--)
            {
                m_collectibleDrops[i].ManualUpdate();
            }
        }
    }
}

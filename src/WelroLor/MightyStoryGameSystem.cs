/*
 * Builds one pooled prefab for each drop type and rarity in story mode, sized from the drops the
 * drop manager has not yet handed out. InitializeCollectibleDropsPools counts gear and material
 * drops into a map keyed by type and rarity. It then calls CreateCollectibleDropPrefab once per
 * key, and coins always get three fixed pools that grow instead of crashing. Each prefab is a copy
 * of one base prefab, dressed by the serialized representation settings with a mesh, VFX and SFX
 * for its type and rarity. The nested serializable classes hold that per-rarity inspector data and
 * the overrides for single type-and-rarity combinations.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public partial class MightyStoryGameSystem : WelroLorSystem
    {
        [SerializeField] private StoryObjectiveManager m_objectivesManager;

        public override StoryObjectiveManager ObjectiveManager { get { return m_objectivesManager; } }
        [SerializeField] private StoryDropManager m_dropManager;
        /// <summary>
        /// Exposed through the base GameDropManager type; CountDrops reads UndistributedDrops
        /// through this property rather than the field.
        /// </summary>
        public override GameDropManager DropManager { get { return m_dropManager; } }

        // Drops material and gear representations
        [SerializeField] private GameObject m_collectibleDropBasePrefab;

        /// <summary>
        /// Inspector data that CreateCollectibleDropPrefab asks for the mesh, VFX and SFX of each
        /// pooled prefab.
        /// </summary>
        [SerializeField] private DropRepresentationSettings m_dropRepresentationSettings;



        #region Generic drop representation

        [System.Serializable]
        private class DropVFXList
        {
            public GameObject m_idleVFX;
            public GameObject m_collectVFX;
        }

        [System.Serializable]
        private class DropSFXList
        {
            public SoundData m_idleSFX;
            public SoundData m_collectSFX;
        }

        #endregion


        #region DropRarity-focused representation

        [System.Serializable]
        private class DropRarityMeshBundle
        {
            public Mesh Common;
            public Mesh Uncommon;
            public Mesh Rare;

            /// <summary>
            /// Maps each of the three handled rarities to its field. Any other DropRarity value
            /// throws ArgumentOutOfRangeException with the value in the message, so a new rarity
            /// needs a field and a case here and in both bundles below.
            /// </summary>
            public Mesh GetRarityObject(DropRarity rarity)
            {
                switch (rarity)
                {
                    case DropRarity.Common:
                        return Common;
                    case DropRarity.Uncommon:
                        return Uncommon;
                    case DropRarity.Rare:
                        return Rare;
                    default:
                        throw new System.ArgumentOutOfRangeException("Unknown rarity \"" + rarity + "\" !");
                }
            }
        }

        [System.Serializable]
        private class DropRarityVFXListBundle
        {
            public DropVFXList Common;
            public DropVFXList Uncommon;
            public DropVFXList Rare;

            /// <summary>
            /// Same per-rarity lookup as DropRarityMeshBundle, returning a VFX pair; unhandled
            /// rarities throw the same way.
            /// </summary>
            public DropVFXList GetRarityObject(DropRarity rarity)
            {
                switch (rarity)
                {
                    case DropRarity.Common:
                        return Common;
                    case DropRarity.Uncommon:
                        return Uncommon;
                    case DropRarity.Rare:
                        return Rare;
                    default:
                        throw new System.ArgumentOutOfRangeException("Unknown rarity \"" + rarity + "\" !");
                }
            }
        }

        [System.Serializable]
        private class DropRaritySFXListBundle
        {
            public DropSFXList Common;
            public DropSFXList Uncommon;
            public DropSFXList Rare;

            /// <summary>
            /// Same per-rarity lookup for sound pairs; unhandled rarities throw the same way.
            /// </summary>
            public DropSFXList GetRarityObject(DropRarity rarity)
            {
                switch (rarity)
                {
                    case DropRarity.Common:
                        return Common;
                    case DropRarity.Uncommon:
                        return Uncommon;
                    case DropRarity.Rare:
                        return Rare;
                    default:
                        throw new System.ArgumentOutOfRangeException("Unknown rarity \"" + rarity + "\" !");
                }
            }
        }

        #endregion


        #region Drop representation with override possibility

        [System.Serializable]
        private class DropRepresentationOverload
        {
            [System.Serializable]
            public struct OverloadKey
            {
                public DropType DropType;
                public DropRarity DropRarity;

                /// <summary>
                /// An overload taking the two values, not an override of object.Equals. It is true
                /// only when both type and rarity match, so (Gear, Rare) does not match (Gear,
                /// Common).
                /// </summary>
                public bool Equals(DropType dropType, DropRarity dropRarity)
                {
                    return (dropType == DropType && dropRarity == DropRarity);
                }
            }

            [System.Serializable]
            public struct OverloadValue
            {
                public Mesh Mesh;
                public DropVFXList VFX;
                public DropSFXList SFX;
            }


            public OverloadKey m_overloadTarget;
            public OverloadValue m_overloadValue;
        }

        [System.Serializable]
        private partial class DropRepresentationSettings
        {
            public DropRarityMeshBundle GearMeshList;
            public DropRarityMeshBundle MaterialMeshList;
            public DropRarityMeshBundle CoinsMeshList;

            public DropRarityVFXListBundle VFX;
            public DropRaritySFXListBundle SFX;

            /// <summary>
            /// Searched in array order, and the first entry whose key matches wins, so a later
            /// duplicate for the same type and rarity is never returned.
            /// </summary>
            public DropRepresentationOverload[] m_overloads;


            /// <summary>
            /// A linear search that returns the first overload matching both type and rarity, or
            /// null when none does.
            /// </summary>
            private DropRepresentationOverload GetDropRepresentationOverload(DropType dropType, DropRarity dropRarity)
            {
                foreach (var overload in m_overloads)
                {
                    if (overload.m_overloadTarget.Equals(dropType, dropRarity))
                    {
                        return overload;
                    }
                }
                return null;
            }
        }

        #endregion


        /// <summary>
        /// Gear and material pools are sized to the exact number of matching undistributed drops,
        /// using the default Crash strategy. For example, three Common gear drops and one Rare
        /// material drop give the map {(Gear, Common): 3, (Material, Rare): 1}, so two pools of
        /// sizes 3 and 1 are created.
        /// </summary>
        protected override void InitializeCollectibleDropsPools()
        {
            // Count the prefabs
            var mapPrefabCount = new Dictionary<KeyValuePair<DropType, DropRarity>, int>();

            CountDrops(mapPrefabCount, DropType.Gear);
            CountDrops(mapPrefabCount, DropType.Material);

            // Create the prefabs
            foreach (var it in mapPrefabCount)
            {
                var dropType = it.Key.Key;
                var dropRarity = it.Key.Value;
                var count = it.Value;

                CreateCollectibleDropPrefab(dropType, dropRarity, count);
            }


            // Coins are not counted: every coin rarity gets a starting size of 3 with
            // Extend_Double instead of the Crash default used for gear and material.
            CreateCollectibleDropPrefab(DropType.Coins, DropRarity.Common, 3, PoolEmptyStrategy.Extend_Double);
            CreateCollectibleDropPrefab(DropType.Coins, DropRarity.Uncommon, 3, PoolEmptyStrategy.Extend_Double);
            CreateCollectibleDropPrefab(DropType.Coins, DropRarity.Rare, 3, PoolEmptyStrategy.Extend_Double);
        }

        /// <summary>
        /// Adds one to the map entry for each drop in the manager's list at index (int)dropType,
        /// creating the entry at zero the first time. The key's type comes from the drop's own
        /// GetDropType, not from the dropType argument that picks the list.
        /// </summary>
        void CountDrops(Dictionary<KeyValuePair<DropType, DropRarity>, int> mapPrefabCount, DropType dropType)
        {
            var drops = DropManager.UndistributedDrops[(int)dropType];
            foreach (var drop in drops)
            {
                var dropTypeRarityPair = new KeyValuePair<DropType, DropRarity>(drop.GetDropType(), drop.DropRarity);
                if (!mapPrefabCount.ContainsKey(dropTypeRarityPair))
                {
                    mapPrefabCount.Add(dropTypeRarityPair, 0);
                }
                mapPrefabCount[dropTypeRarityPair]++;
            }
        }

        /// <summary>
        /// Builds the template for one type and rarity and registers a pool of count copies under
        /// the key from Drop.CreateCollectibleDropKey.
        /// </summary>
        void CreateCollectibleDropPrefab(DropType dropType, DropRarity dropRarity, int count, PoolEmptyStrategy poolEmptyStrategy = PoolEmptyStrategy.Crash)
        {
            var key = Drop.CreateCollectibleDropKey(dropType, dropRarity);

            // Returns early when a pool for this key already exists, so a repeated call for the
            // same type and rarity creates nothing and the first pool's size and strategy stay.
            if (WelroLorEntitiesManager.Instance.PoolManager.IsValidPool(key))
            {
                return;
            }

            // Generate the prefab
            var dropGameObject = Instantiate(m_collectibleDropBasePrefab, transform, false) as GameObject;
            // The copy is parented under this system with local values kept and deactivated at
            // once, so the template stays inactive when handed to the pool.
            dropGameObject.SetActive(false);

            var drop = dropGameObject.GetComponent<CollectibleDrop>();
            Mesh mesh = null;
            GameObject idleVFX = null; GameObject collectVFX = null;
            SoundData idleSFX = null; SoundData collectSFX = null;
            // The settings fill all five out values for this type and rarity, and they are passed
            // to SetupFromPrefabs as returned.
            m_dropRepresentationSettings.GetCollectiblePrefabs(dropType, dropRarity, out mesh, out idleVFX, out collectVFX, out idleSFX, out collectSFX);
            drop.SetupFromPrefabs(mesh, idleVFX, collectVFX, idleSFX, collectSFX);

            // Registers the configured, inactive object as the template of a pool of count
            // instances with the given empty-pool strategy.
            WelroLorPoolManager._CreatePoolIfNeeded(dropGameObject, key, poolEmptyStrategy, count);
        }


        #region Revive

        [SerializeField]
        private List<EmptyShopPack> m_revivesAvailable = new List<EmptyShopPack>();
        /// <summary>
        /// Returns the serialized list itself, so callers that change it change the revives held by
        /// this system.
        /// </summary>
        public List<EmptyShopPack> Revives { get { return m_revivesAvailable; } }

        #endregion
    }
}

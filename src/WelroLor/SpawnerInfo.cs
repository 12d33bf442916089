/*
 * Describes a spawner as a Unity asset. It holds a tile transform, a start condition, a random
 * chance, a power level and an ordered list of waves. Each SpawnerWaveInfo holds ordered
 * ElementFactory entries, and each entry names either a direct prefab or a preset alias and index,
 * together with how many instances to spawn. Index-based methods on SpawnerInfo forward to the
 * addressed wave and factory. Runtime methods build one MightySpawnerWave per wave, resolve
 * prefabs through a PresetInfo, prepare pools, spawn from them and tally element counts.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public sealed class SpawnerInfo : ScriptableObject
    {
        /// <summary>
        /// Sets no fields. Unity serialization and OnEnable fill them in.
        /// </summary>
        public SpawnerInfo()
        {

        }

        /// <summary>
        /// Guarantees that m_transform and m_waves are non-null after creation or load. The
        /// transform properties, CopyFrom and every wave method dereference them without checks.
        /// </summary>
        private void OnEnable()
        {
            if (m_transform == null)
            {
                m_transform = new MightyTileTransform();
            }

            if (m_waves == null)
            {
                m_waves = new MightySpawnerWaveList();
            }
        }

        /// <summary>
        /// Makes this asset a copy of other. It builds a new MightyTileTransform from other's
        /// transform instead of sharing the reference, copies the scalar settings and rebuilds the
        /// wave list with copied waves. Because the wave copy constructor does not set Open or
        /// Shown, the copied waves start with both false.
        /// </summary>
        public void CopyFrom(SpawnerInfo other)
        {
            m_transform = new MightyTileTransform(other.m_transform);
            m_powerLevel = other.m_powerLevel;
            m_randomChanceConditionValue = other.m_randomChanceConditionValue;
            m_startCondition = other.m_startCondition;

            // Clears the list first so this asset's old waves do not remain ahead of the copied
            // ones.
            m_waves.Clear();

            for (int i = 0; i < other.m_waves.Count; ++i)
            {
                m_waves.Add(new SpawnerWaveInfo(other.m_waves[i]));
            }
        }

        #region State / Operations
        public MightyTileTransform Transform
        {
            get { return m_transform; }
            set { m_transform = value; }
        }

        /// <summary>
        /// Position, Rotation and TileIndex read and write through m_transform, so they share one
        /// transform object with the Transform property.
        /// </summary>
        public Vector3 Position
        {
            get { return m_transform.LocalPosition; }
            set { m_transform.LocalPosition = value; }
        }

        public Quaternion Rotation
        {
            get { return m_transform.LocalOrientation; }
            set { m_transform.LocalOrientation = value; }
        }

        public IntVector2 TileIndex
        {
            get { return m_transform.TileIndex; }
            set { m_transform.TileIndex = value; }
        }

        public SpawnerStartCondition StartCondition
        {
            get { return m_startCondition; }
            set { m_startCondition = value; }
        }

        /// <summary>
        /// The setter does not clamp; the 0 to 1 Range on the backing field applies only in the
        /// inspector.
        /// </summary>
        public float RandomChance {
            get { return m_randomChanceConditionValue; }
            set { m_randomChanceConditionValue = value; }
        }

        public float PowerLevel
        {
            get { return m_powerLevel; }
            set { m_powerLevel = value; }
        }

        /// <summary>
        /// Builds a wave holding one factory, then appends it through AddWave(SpawnerWaveInfo) and
        /// returns the new wave's index.
        /// </summary>
        public int AddWave(GameObject prefab, UInt32 count = 1)
        {
            SpawnerWaveInfo waveInfo = new SpawnerWaveInfo();
            waveInfo.AddFactory(prefab, count);
            return AddWave(waveInfo);
        }
        
        public int AddWave(EnvironmentAliases alias, int index, UInt32 count = 1)
        {
            SpawnerWaveInfo waveInfo = new SpawnerWaveInfo();
            waveInfo.AddFactory(alias, index, count);
            return AddWave(waveInfo);
        }
        
        /// <summary>
        /// Returns the count before the add, which is the index the wave now occupies: with 2
        /// waves, the new one gets index 2. It also marks the wave Open.
        /// </summary>
        public int AddWave(SpawnerWaveInfo waveInfo)
        {
            int index = m_waves.Count;
            waveInfo.Open = true;

            m_waves.Add(waveInfo);

            return index;
        }
        
        /// <summary>
        /// Inserts the copy before the original, so the returned index points at the original,
        /// which has moved up one place. With waves [A,B], DuplicateWave(0) gives [A',A,B] and
        /// returns 1. The copy starts with Open and Shown false.
        /// </summary>
        public int DuplicateWave(int waveIndex)
        {
            SpawnerWaveInfo newWave = new SpawnerWaveInfo(m_waves[waveIndex]);
            m_waves.Insert(waveIndex, newWave);
            return waveIndex+1;
        }
        
        public void RemoveWave(int waveIndex)
        {
            m_waves.RemoveAt(waveIndex);
        }

        public SpawnerWaveInfo GetWave(int waveIndex)
        {
            return m_waves[waveIndex];
        }
        
        public int GetWaveCount()
        {
            return m_waves.Count;
        }
        
        /// <summary>
        /// A factoryIndex of -1 appends an empty factory; any other value inserts one at that
        /// position. The index of the new factory is returned.
        /// </summary>
        public int AddWaveFactory(int waveIndex, int factoryIndex)
        {
            return m_waves[waveIndex].AddFactory(factoryIndex);
        }
        
        public int DuplicateWaveFactory(int waveIndex, int factoryIndex)
        {
            return m_waves[waveIndex].DuplicateFactory(factoryIndex);
        }
        
        public void RemoveWaveFactory(int waveIndex, int factoryIndex)
        {
            m_waves[waveIndex].RemoveFactory(factoryIndex);
        }
        
        /// <summary>
        /// None of these forwarding methods check waveIndex or factoryIndex, so callers must pass
        /// indexes that exist.
        /// </summary>
        public void SetWaveFactoryElement(int waveIndex, int factoryIndex, GameObject prefab)
        {
            m_waves[waveIndex].SetElement(factoryIndex, prefab);
        }
        
        public void SetWaveFactoryElement(int waveIndex, int factoryIndex, EnvironmentAliases alias, int elementIndex)
        {
            m_waves[waveIndex].SetElement(factoryIndex, alias, elementIndex);
        }
        
        public SpawnerWaveInfo.ElementFactory GetWaveFactoryElement(int waveIndex, int factoryIndex)
        {
            return m_waves[waveIndex].GetFactory(factoryIndex);
        }

        public int GetWaveFactoryCount(int waveIndex) {
            return m_waves[waveIndex].GetFactoryCount();
        }
        
        /// <summary>
        /// Shown and Open are auto-properties with no SerializeField backing, so Unity does not
        /// save them with the asset.
        /// </summary>
        public void SetWaveShown(int waveIndex, bool show)
        {
            m_waves[waveIndex].Shown = show;
        }
        
        public bool GetWaveShown(int waveIndex)
        {
            return m_waves[waveIndex].Shown;
        }
        
        public void SetWaveOpen(int waveIndex, bool open)
        {
            m_waves[waveIndex].Open = open;
        }
        
        public bool GetWaveOpen(int waveIndex)
        {
            return m_waves[waveIndex].Open;
        }
        
        /// <summary>
        /// Produces one runtime wave per stored wave, in the same order. Every wave receives the
        /// same spawner and preset.
        /// </summary>
        public MightySpawnerWave[] CreateSpawnerWaves(MightySpawner spawner, PresetInfo presetInfo)
        {
            MightySpawnerWave[] results = new MightySpawnerWave[m_waves.Count];

            for(int i = 0; i < results.Length; ++i)
            {
                results[i] = new MightySpawnerWave(m_waves[i], spawner, presetInfo);
            }

            return results;
        }
        
        /// <summary>
        /// Looks only at the first factory of the first wave. A direct prefab gives its name. A
        /// Destructible alias with index 0, 1 or 2 gives a size label, and any other index gives
        /// "Destructible". Anything else gives "Spawner". This fallback differs from
        /// ElementFactory.Label, which formats the alias and index instead.
        /// </summary>
        public String FindSpawnerLabel()
        {
            if(m_waves.Count == 0 || m_waves[0].Count == 0)
            {
                return "Empty spawner";
            }

            SpawnerWaveInfo.ElementFactory firstWaveElementFactory = m_waves[0].GetFactory(0);
            if(firstWaveElementFactory.SimplePrefab != null)
            {
                return firstWaveElementFactory.SimplePrefab.name;
            }

            if(firstWaveElementFactory.EnvironmentAlias == EnvironmentAliases.Destructible)
            {
                switch(firstWaveElementFactory.PresetElementIndex)
                {
                    case 0: return "Small destructible";
                    case 1: return "Medium destructible";
                    case 2: return "Large destructible";
                    default: return "Destructible";
                }
            }

            return "Spawner";
        }

        /// <summary>
        /// Returns GameplayElementType.Count when there is no wave or factory, or when the first
        /// factory yields no type.
        /// </summary>
        public GameplayElementType FindSpawnerType()
        {
            GameplayElementType spawnedType = GameplayElementType.Count;
            if(m_waves.Count > 0 && m_waves[0].Count > 0)
            {
                SpawnerWaveInfo.ElementFactory firstFactory = m_waves[0].GetFactory(0);
                spawnedType = firstFactory.GetGameplayElementType;
            }

            return spawnedType;
        }

        /// <summary>
        /// Forwards to every wave in order. dropSourceCount is passed by ref so each wave's
        /// additions reach the caller's value.
        /// </summary>
        public void IncreaseDropSourceCount(ref DropSourceCount dropSourceCount, int floorIndex, PresetInfo preset)
        {
            for(int waveIdx = 0; waveIdx < m_waves.Count; ++waveIdx)
            {
                m_waves[waveIdx].IncreaseDropSourceCount(ref dropSourceCount, floorIndex, preset);
            }
        }

        /// <summary>
        /// Adds every factory's spawn count to counts through each wave. Keys that are hit must
        /// already exist in the dictionary.
        /// </summary>
        public void ComputeGameElementCount(IDictionary<GameplayElementType, UInt32> counts)
        {
            for(int waveIdx = 0; waveIdx < m_waves.Count; ++waveIdx)
            {
                m_waves[waveIdx].ComputeElementCounts(counts);
            }
        }
        #endregion

        #region Serialized Data
            [SerializeField]
            private MightyTileTransform         m_transform;
            [SerializeField]
            private SpawnerStartCondition       m_startCondition;
            [SerializeField]
            private MightySpawnerWaveList       m_waves;
            /// <summary>
            /// Both floats default to 1.0. Their Range limits, 0 to 1 and 1 to 2, apply only in the
            /// inspector.
            /// </summary>
            [SerializeField]
            [Range(0f,1f)]
            private float                       m_randomChanceConditionValue    = 1.0f;
            [SerializeField]
            [Range(1f,2)]
            private float                       m_powerLevel                    = 1.0f;
        #endregion
    }

    [Serializable]
    public sealed class SpawnerWaveInfo
    {
        /// <summary>
        /// Wraps the factory list in a serializable class. Count reports 0 when the inner list is
        /// null; the other members use the list directly.
        /// </summary>
        [Serializable]
        private class ElementFactoryList
        {
            public ElementFactory this[int index]
            {
                get
                {
                    return m_factories[index];
                }
                set { m_factories[index] = value; }
            }

            public int Count
            {
                get { return m_factories == null ? 0 : m_factories.Count; }
            }

            public void Add(ElementFactory factory)
            {
                m_factories.Add(factory);
            }

            public void Insert(int index, ElementFactory factory)
            {
                m_factories.Insert(index, factory);
            }

            public void RemoveAt(int index)
            {
                m_factories.RemoveAt(index);
            }

            [SerializeField]
            private List<ElementFactory> m_factories = new List<ElementFactory>();
        }

        /// <summary>
        /// A factory spawns either m_simplePrefab directly or the element that a preset maps to
        /// from m_presetElementAlias and m_presetElementIndex. Index -1 means no preset element is
        /// chosen.
        /// </summary>
        [Serializable]
        public sealed class ElementFactory
        {
            public ElementFactory() { }

            /// <summary>
            /// Copies all fields and builds a new transform from other's, so the two factories do
            /// not share a transform object.
            /// </summary>
            public ElementFactory(ElementFactory other)
            {
                m_simplePrefab = other.m_simplePrefab;
                m_presetElementAlias = other.m_presetElementAlias;
                m_presetElementIndex = other.m_presetElementIndex;
                m_transform = new MightyTileTransform(other.m_transform);
                m_useNewTransform = other.m_useNewTransform;
                m_count = other.m_count;
            }

            /// <summary>
            /// Sets the alias to Null and the index to -1 so that only the prefab identifies the
            /// element.
            /// </summary>
            public ElementFactory(GameObject prefab, UInt32 count = 1)
            {
                m_presetElementAlias = EnvironmentAliases.Null;
                m_presetElementIndex = -1;
                m_simplePrefab = prefab;
                m_count = count;
            }

            /// <summary>
            /// Clears the prefab so that GetPrefab goes through the preset lookup.
            /// </summary>
            public ElementFactory(EnvironmentAliases alias, int index, UInt32 count = 1)
            {
                m_simplePrefab = null;
                m_presetElementAlias = alias;
                m_presetElementIndex = index;
                m_count = count;
            }

            public UInt32 Count
            {
                get { return m_count; }
                set { m_count = value; }
            }

            public GameObject SimplePrefab
            {
                get { return m_simplePrefab; }
            }

            public EnvironmentAliases EnvironmentAlias
            {
                get { return m_presetElementAlias; }
            }

            public int PresetElementIndex
            {
                get { return m_presetElementIndex; }
            }

            /// <summary>
            /// A prefab gives its name. A Destructible alias with index 0, 1 or 2 gives a size
            /// label. Any other case is formatted from the alias and index, for example
            /// "[Destructible] (5)".
            /// </summary>
            public String Label
            {
                get {
                    if (m_simplePrefab != null)
                    {
                        return m_simplePrefab.name;
                    }

                    if (m_presetElementAlias == EnvironmentAliases.Destructible)
                    {
                        switch (m_presetElementIndex)
                        {
                            case 0: return "Small destructible";
                            case 1: return "Medium destructible";
                            case 2: return "Large destructible";
                            default: return String.Format("[{0}] ({1})", m_presetElementAlias, m_presetElementIndex);
                        }
                    }

                    return String.Format("[{0}] ({1})", m_presetElementAlias, m_presetElementIndex);
                }
            }

            /// <summary>
            /// Assigning through the setter also sets m_useNewTransform. Both value constructors
            /// leave the default transform and the flag false.
            /// </summary>
            public MightyTileTransform TileTransform
            {
                get { return m_transform; }
                set {
                    m_transform = value;
                    m_useNewTransform = true;
                }
            }

            /// <summary>
            /// Returns the prefab's GameplayElement type when it has one. Without a prefab, a
            /// Destructible alias maps to Destructible. Otherwise the result is
            /// GameplayElementType.Count, and the preset is never consulted.
            /// </summary>
            public GameplayElementType GetGameplayElementType
            {
                get
                {
                    GameplayElementType type = GameplayElementType.Count;
                    if(SimplePrefab != null)
                    {
                        GameplayElement element = SimplePrefab.GetComponent<GameplayElement>();
                        if(element != null)
                        {
                            type = element.ElementType;
                        }
                    }
                    else if(EnvironmentAlias == EnvironmentAliases.Destructible)
                    {
                        type = GameplayElementType.Destructible;
                    }

                    return type;
                }
            }

            public bool UseNewTransform
            {
                get { return m_useNewTransform; }
            }

            /// <summary>
            /// A prefab set on the factory takes priority. Otherwise, if preset is set, the preset
            /// is asked for the element. The result is null when neither source applies.
            /// </summary>
            public GameObject GetPrefab(PresetInfo preset)
            {
                GameObject prefab = null;

                if (m_simplePrefab)
                {
                    prefab = m_simplePrefab;
                }
                else if (preset)
                {
                    // The preset lookup runs when either the alias or the index is set. With the
                    // alias at Null and the index at -1, the result stays null.
                    if (m_presetElementAlias != EnvironmentAliases.Null || m_presetElementIndex != -1)
                    {
                        prefab = preset.GetPrefab(m_presetElementAlias, m_presetElementIndex);
                    }
                }

                return prefab;
            }

            /// <summary>
            /// Adds the factory's spawn count; each key hit must already exist in counts.
            /// </summary>
            public void CountElements(IDictionary<GameplayElementType, UInt32> counts)
            {
                // Without a prefab, only a Destructible alias with a chosen index counts: alias
                // Destructible, index 2 and m_count 3 add 3 to counts[Destructible]. Other aliases
                // add nothing, because no preset is available here to resolve them.
                if(m_simplePrefab == null)
                {
                    if(m_presetElementAlias == EnvironmentAliases.Destructible && m_presetElementIndex != -1)
                    {
                        counts[GameplayElementType.Destructible] += m_count;
                    }

                    return;
                }

                GameplayElement element = m_simplePrefab.GetComponent<GameplayElement>();
                if(element != null)
                {
                    counts[element.ElementType] += m_count;
                }
            }

            [SerializeField]
            private GameObject m_simplePrefab;

            [SerializeField]
            private EnvironmentAliases m_presetElementAlias;
            [SerializeField]
            private int m_presetElementIndex = -1;

            [SerializeField]
            private UInt32 m_count;

            [SerializeField]
            private MightyTileTransform m_transform = new MightyTileTransform();
            [SerializeField]
            private bool m_useNewTransform = false;
        }
        
        /// <summary>
        /// New waves are shown and closed. The copy constructor sets neither property, so copies
        /// leave both false.
        /// </summary>
        public SpawnerWaveInfo()
        {
            Shown = true;
            Open = false;
        }
        
        /// <summary>
        /// m_factories is already an empty list from its field initializer, and each source factory
        /// is copied into it rather than shared.
        /// </summary>
        public SpawnerWaveInfo(SpawnerWaveInfo other)
        {
            m_spawnRate= other.m_spawnRate;
            m_completeCondition = other.m_completeCondition;
            
            for(int i = 0; i < other.m_factories.Count; ++i)
            {
                m_factories.Add(new ElementFactory(other.m_factories[i]));
            }
        }

        #region State / Operations
        public bool Open {
            get;
            set;
        }

        public bool Shown {
            get;
            set;
        }

        public float SpawnRate
        {
            get { return m_spawnRate; }
            set { m_spawnRate = value; }
        }

        public SpawnerWaveCompleteCondition CompleteCondition
        {
            get { return m_completeCondition; }
            set { m_completeCondition = value; }
        }

        public int Count {
            get { return m_factories.Count; }
        }

        /// <summary>
        /// -1 means append; any other index inserts there and shifts later factories up. With 3
        /// factories, AddFactory(-1) returns 3 and AddFactory(1) returns 1.
        /// </summary>
        public int AddFactory(int index)
        {
            ElementFactory newFactory = new ElementFactory();

            if(index == -1)
            {
                index = m_factories.Count;
                m_factories.Add(newFactory);
            }
            else
            {
                m_factories.Insert(index, newFactory);
            }

            return index;
        }

        /// <summary>
        /// Returns the count before the add, which is the new factory's index.
        /// </summary>
        public int AddFactory(GameObject prefab, UInt32 count)
        {
            int index = m_factories.Count;
            m_factories.Add(new ElementFactory(prefab, count));
            return index;
        }

        public int AddFactory(EnvironmentAliases elementAlias, int elementIndex, UInt32 count)
        {
            int index = m_factories.Count;
            m_factories.Add(new ElementFactory(elementAlias, elementIndex, count));

            return index;
        }

        /// <summary>
        /// Same insert-before pattern as DuplicateWave: with [F0,F1], DuplicateFactory(1) gives
        /// [F0,F1',F1] and returns 2, the original's new position.
        /// </summary>
        public int DuplicateFactory(int index)
        {
            ElementFactory newFactory = new ElementFactory(m_factories[index]);
            m_factories.Insert(index, newFactory);
            return index+1;
        }

        public void RemoveFactory(int index)
        {
            m_factories.RemoveAt(index);
        }

        public SpawnerWaveInfo.ElementFactory GetFactory(int index)
        {
            return m_factories[index];
        }

        public int GetFactoryCount()
        {
            return m_factories.Count;
        }

        public GameObject GetPrefab(int index, PresetInfo preset)
        {
            return m_factories[index].GetPrefab(preset);
        }

        public UInt32 GetSpawnedInstanceCount(int index)
        {
            return m_factories[index].Count;
        }

        /// <summary>
        /// Replaces the whole entry with a new factory, so any custom transform and its flag are
        /// dropped, and the count is reset to the given value.
        /// </summary>
        public void SetElement(int index, EnvironmentAliases alias, int elementIndex, UInt32 spawnedInstanceCount = 1)
        {
            m_factories[index] = new ElementFactory(alias, elementIndex, spawnedInstanceCount);
        }

        public void SetElement(int index, GameObject prefab, UInt32 spawnedInstanceCount = 1)
        {
            m_factories[index] = new ElementFactory(prefab, spawnedInstanceCount);
        }

        /// <summary>
        /// Creates a pool for each factory whose prefab resolves through the preset. Factories that
        /// resolve to null are skipped.
        /// </summary>
        public void PreparePools(PresetInfo preset)
        {
            for(int i = 0; i < m_factories.Count; ++i)
            {
                GameObject prefab = m_factories[i].GetPrefab(preset);
                if(prefab != null)
                {
                    WelroLorPoolManager._CreatePoolIfNeeded(prefab, null, PoolEmptyStrategy.Extend_Double, 5);
                }
            }
        }

        /// <summary>
        /// Unlike ComputeElementCounts, this resolves each factory through the preset, so preset
        /// elements count by their prefab's GameplayElement type. Each uint count is cast to int
        /// before it is added.
        /// </summary>
        public void IncreaseDropSourceCount(ref DropSourceCount dropSourceCount, int floorIndex, PresetInfo preset)
        {
            // Compute the total amount of drop source per type for this wave.
            for (int i = 0; i < m_factories.Count; ++i)
            {
                GameObject prefab = m_factories[i].GetPrefab(preset);
                if (prefab != null)
                {
                    GameplayElement element = prefab.GetComponent<GameplayElement>();
                    if (element != null)
                    {
                        dropSourceCount.AddToSourceCount(element.ElementType, floorIndex, (int)m_factories[i].Count);
                    }
                }
            }
        }

        public void ComputeElementCounts(IDictionary<GameplayElementType, UInt32> counts)
        {
            for(int i = 0; i < m_factories.Count; ++i)
            {
                m_factories[i].CountElements(counts);
            }
        }

        /// <summary>
        /// elementIndex selects a factory in this wave. Its prefab is resolved through presetInfo
        /// and the instance is taken from the pool manager.
        /// </summary>
        public ITrackedObject SpawnObject(PresetInfo presetInfo, BeforeBackFromPoolDelegate beforeBackFromPoolDelegate, int elementIndex)
        {
            GameObject prefab = m_factories[elementIndex].GetPrefab(presetInfo);

            return WelroLorPoolManager.GetFreeElement<ITrackedObject>(prefab, beforeBackFromPoolDelegate);
        }
        #endregion

        #region Serialized data
            [SerializeField]
            private float                           m_spawnRate;
            [SerializeField]
            private SpawnerWaveCompleteCondition    m_completeCondition;
            [SerializeField]
            private ElementFactoryList              m_factories         = new ElementFactoryList();
        #endregion
    }

}

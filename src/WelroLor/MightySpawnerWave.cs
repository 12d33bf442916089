/*
 * Runs one wave of a spawner. The constructor turns each factory of the SpawnerWaveInfo into an
 * ObjectToSpawn with a fixed position, rotation and count, and Start builds a fresh WaveFSM and
 * refills every count. The FSM spawns one object per tick, cycling through the definitions that
 * still have objects left and waiting 1/SpawnRate between ticks, then waits until every spawned
 * object reports progression of 1. Spawned instances come from the pool, are placed by a callback
 * before the pool hands them back, and are collected in m_trackedObjects. The wave's own
 * progression, which the owning spawner reads, depends on its complete condition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    [Serializable]
    public class MightySpawnerWave : ITrackedObject
    {
        enum WaveFSMStates
        {
            Initialize = 0,
            SpawnTick = 1,
            WaitUntilNextSpawnTick = 2,
            WaitTrackedObjectsCompleted = 3,
            Done = 4,
            Free = 5
        }

        /// <summary>
        /// Holds one definition's prefab, placement and count. m_remaining stays zero until Reset,
        /// and the constructor rejects a null prefab or a zero count.
        /// </summary>
        private class ObjectToSpawn
        {
            readonly GameObject m_prefabToSpawn;
            readonly Vector3 m_position;
            readonly Quaternion m_rotation;
            readonly uint m_count;

            uint m_remaining;

            public ObjectToSpawn(GameObject prefabToSpawn, uint count, Vector3 position, Quaternion rotation)
            {
                if (prefabToSpawn == null)
                {
                    throw new ArgumentNullException("prefabToSpawn");
                }

                if (count == 0)
                {
                    throw new ArgumentOutOfRangeException("count");
                }

                m_prefabToSpawn = prefabToSpawn;
                m_count = count;
                m_position = position;
                m_rotation = rotation;
            }

            public Vector3 Position { get { return m_position; } }
            public Quaternion Rotation { get { return m_rotation; } }
            public uint Remaining { get { return m_remaining; } }

            public void Reset()
            {
                m_remaining = m_count;
            }

            /// <summary>
            /// Fetches from the pool with the placement delegate. Throws when the count is used up
            /// or the pool returns null, and decrements only on success.
            /// </summary>
            public ITrackedObject SpawnPrefab(BeforeBackFromPoolDelegate beforeBackFromPoolDelegate)
            {
                if (m_prefabToSpawn == null)
                {
                    return null;
                }

                if (m_remaining == 0)
                {
                    throw new Exception("RemainingCount must be strictly positive!");
                }

                ITrackedObject trackedObject = WelroLorPoolManager.GetFreeElement<ITrackedObject>(m_prefabToSpawn, beforeBackFromPoolDelegate);
                if (trackedObject == null)
                {
                    throw new Exception("Unable to spawn tracked object!");
                }

                --m_remaining;
                return trackedObject;
            }
        }

        private sealed class WaveFSM: FlexibleFSM
        {
            readonly MightySpawnerWave m_spawnerWaveRef;

            /// <summary>
            /// Interval derived from SpawnRate each time the wait state is entered, compared
            /// against ElapsedTimeInState.
            /// </summary>
            float m_timeBeforeNextSpawnTick;

            public WaveFSM(MightySpawnerWave spawnerWave)
            {
                m_spawnerWaveRef = spawnerWave;
                CreateStatesFromEnum(typeof(WaveFSMStates));
                InitialState = (int)WaveFSMStates.Initialize;
            }

            /// <summary>
            /// First and last objects found still in progress during the completion wait;
            /// Initialize clears both.
            /// </summary>
            ITrackedObject m_firstTrackedObject;
            ITrackedObject m_lastTrackedObject;

            public ITrackedObject FirstTrackedObject
            {
                get { return m_firstTrackedObject; }
            }

            public ITrackedObject LastTrackedObject
            {
                get { return m_lastTrackedObject; }
            }

            void OnEnterInitialize()
            {
                m_firstTrackedObject = null;
                m_lastTrackedObject = null;
                State = (int)WaveFSMStates.SpawnTick;
            }

            /// <summary>
            /// SpawnNextObject returns true once every definition is used up, so the final spawn
            /// leads straight to the completion wait without a delay.
            /// </summary>
            void OnEnterSpawnTick()
            {
                if (m_spawnerWaveRef.SpawnNextObject())
                {
                    State = (int)WaveFSMStates.WaitTrackedObjectsCompleted;
                }
                else
                {
                    State = (int)WaveFSMStates.WaitUntilNextSpawnTick;
                }
            }

            /// <summary>
            /// A SpawnRate of zero or less skips the wait and ticks again. Otherwise the interval
            /// is 1/SpawnRate; a rate of 4, for example, gives 0.25 between spawns.
            /// </summary>
            void OnEnterWaitUntilNextSpawnTick()
            {
                if(m_spawnerWaveRef.WaveInfo.SpawnRate <= 0)
                {
                    State = (int)WaveFSMStates.SpawnTick;
                }
                else
                {
                    m_timeBeforeNextSpawnTick = 1.0f / m_spawnerWaveRef.WaveInfo.SpawnRate;
                }
            }

            void OnUpdateWaitUntilNextSpawnTick()
            {
                if(ElapsedTimeInState >= m_timeBeforeNextSpawnTick)
                {
                    State = (int)WaveFSMStates.SpawnTick;
                }
            }

            /// <summary>
            /// Scans in spawn order and stops at the first object below 1, storing it as the last
            /// object and, only the first time, as the first. Done is reached only when every
            /// object is at 1, which for an empty list happens at once.
            /// </summary>
            void OnUpdateWaitTrackedObjectsCompleted()
            {
                for(int i = 0; i < m_spawnerWaveRef.m_trackedObjects.Count; ++i)
                {
                    var trackedObject = m_spawnerWaveRef.m_trackedObjects[i];
                    if (trackedObject.GetTrackedProgression() < 1.0f)
                    {
                        if (m_firstTrackedObject == null)
                        {
                            m_firstTrackedObject = trackedObject;
                        }

                        m_lastTrackedObject = trackedObject;
                        return;
                    }
                }

                State = (int)WaveFSMStates.Done;
            }
        }

        /// <summary>
        /// Every object this wave spawned, in spawn order; the completion wait walks this list.
        /// </summary>
        readonly List<ITrackedObject> m_trackedObjects = new List<ITrackedObject>();

        SpawnerWaveInfo m_waveInfos;
        int m_currentSpawnPositionId;
        /// <summary>
        /// Definition used for the next spawn. The placement callback reads it while the pool is
        /// fetching, before SpawnNextObject advances it.
        /// </summary>
        int m_currentDefinitionIndex;

        BeforeBackFromPoolDelegate m_beforeBackFromPoolDelegate;

        WaveFSM m_FSM;

        MightySpawner m_spawnerRef;

        private const int MAX_CIRCLE_SPAWN_POSITIONS = 8;

        ObjectToSpawn[] m_objectToSpawns;

        /// <summary>
        /// Requires all three arguments, and pools are prepared before prefabs are resolved. Each
        /// spawn point is computed now: a factory with UseNewTransform maps its tile transform
        /// through the spawner's room, so Reset must already have set RoomRef. Otherwise the
        /// spawner's current transform is copied, and later moves of the spawner do not affect it.
        /// </summary>
        public MightySpawnerWave(SpawnerWaveInfo waveInfo, MightySpawner mightySpawnerRef, PresetInfo presetInfo)
        {
            if(waveInfo == null)
            {
                throw new ArgumentNullException("waveInfo");
            }

            if(mightySpawnerRef == null)
            {
                throw new ArgumentNullException("mightySpawnerRef");
            }

            if(presetInfo == null)
            {
                throw new ArgumentNullException("presetInfo");
            }

            m_spawnerRef = mightySpawnerRef;
            m_waveInfos = waveInfo;
            m_waveInfos.PreparePools(presetInfo);
            m_objectToSpawns = new ObjectToSpawn[waveInfo.Count];

            for(int i = 0; i < m_waveInfos.Count; ++i)
            {
                var factory = m_waveInfos.GetFactory(i);

                Vector3 position; 
                Quaternion rotation;
                if (factory.UseNewTransform)
                {
                    position = mightySpawnerRef.RoomRef.RoomPositionToWorldPosition(factory.TileTransform);
                    rotation = factory.TileTransform.LocalOrientation;
                }
                else
                {
                    position = m_spawnerRef.transform.position;
                    rotation = m_spawnerRef.transform.rotation;
                }

                m_objectToSpawns[i] = new ObjectToSpawn(m_waveInfos.GetPrefab(i, presetInfo), m_waveInfos.GetSpawnedInstanceCount(i), position, rotation);
            }
        }

        /// <summary>
        /// Read only after Start, because the FSM is created there.
        /// </summary>
        public ITrackedObject FirstTrackedObject
        {
            get { return m_FSM.FirstTrackedObject; }
        }

        public ITrackedObject LastTrackedObject
        {
            get { return m_FSM.LastTrackedObject; }
        }

        public SpawnerWaveInfo WaveInfo
        {
            get { return m_waveInfos; }
        }

        public MightySpawner Spawner
        {
            get { return m_spawnerRef; }
        }

        public List<ITrackedObject> SpawnnedObjects
        {
            get
            {
                return m_trackedObjects;
            }
        }

        /// <summary>
        /// AllTrackedObjectsCompleted is all-or-nothing: 0 until the FSM reaches Done, then 1. None
        /// and any other condition report 1 at once, so the spawner moves to its next wave while
        /// this one keeps spawning, because the spawner ticks every wave.
        /// </summary>
        public float GetTrackedProgression()
        {
            switch (m_waveInfos.CompleteCondition)
            {
                case SpawnerWaveCompleteCondition.AllTrackedObjectsCompleted:
                    {
                        return (m_FSM.State == (int)WaveFSMStates.Done) ? 1.0f : 0.0f;
                    }

                case SpawnerWaveCompleteCondition.None:
                    {
                        return 1.0f;
                    }

                default:
                    {
                        return 1.0f;
                    }
            }
        }

        public Transform GetLinkedTransform()
        {
            return m_spawnerRef.transform;
        }

        /// <summary>
        /// Each Start creates a new FSM, which clears First and Last, and refills every
        /// definition's count before the FSM begins in Initialize.
        /// </summary>
        public void Start()
        {
            m_beforeBackFromPoolDelegate = PlaceSpawnedObjectCallback;
            m_FSM = new WaveFSM(this);

            for (int i = 0; i < m_objectToSpawns.Length; ++i)
            {
                m_objectToSpawns[i].Reset();
            }

            m_FSM.Start();
        }

        /// <summary>
        /// A wave that has not started has no FSM and is skipped, so the spawner can tick all its
        /// waves every frame.
        /// </summary>
        public void ManualUpdate()
        {
            if (m_FSM != null)
            {
                m_FSM.ManualUpdate();
            }
        }

        /// <summary>
        /// Runs from the pool before an element is handed back, placing it at the current
        /// definition's stored position and rotation.
        /// </summary>
        void PlaceSpawnedObjectCallback(PoolElement poolElement)
        {
            var poolElementTransform = poolElement.transform;
            if (m_currentDefinitionIndex < m_objectToSpawns.Length)
            {
                poolElementTransform.position = m_objectToSpawns[m_currentDefinitionIndex].Position;
                poolElementTransform.rotation = m_objectToSpawns[m_currentDefinitionIndex].Rotation;
                ++m_currentSpawnPositionId;
            }
        }

        /// <summary>
        /// Spawns from the current definition, then searches forward with wraparound, ending back
        /// at the current one, for a definition with objects left. Returns false after moving
        /// there, and true when none remain. With counts 2,1,1 the order is 0,1,2,0, and the fourth
        /// call returns true.
        /// </summary>
        bool SpawnNextObject()
        {
            var result = m_objectToSpawns[m_currentDefinitionIndex].SpawnPrefab(m_beforeBackFromPoolDelegate);
            if(result != null)
            {
                // The spawned object is told its wave before it is added to the tracked list.
                result.OnSpawnedBySpawnerWave(this);
                RegisterTrackedObject(result);
            }

            var iterator = m_currentDefinitionIndex;
            do
            {
                iterator = (iterator + 1) % m_objectToSpawns.Length;
                if (m_objectToSpawns[iterator].Remaining > 0)
                {
                    m_currentDefinitionIndex = iterator;
                    return false;
                }

            } while (iterator != m_currentDefinitionIndex);

            return true;
        }

        public void RegisterTrackedObject(ITrackedObject trackedObject)
        {
            m_trackedObjects.Add(trackedObject);
        }

        public void OnSpawnedBySpawnerWave(MightySpawnerWave wave)
        {
            
        }
    }
}

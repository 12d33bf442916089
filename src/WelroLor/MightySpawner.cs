/*
 * Drives a room spawner through an ordered list of waves. Reset places the spawner in a room and
 * stores its SpawnerInfo. Unity's Start then builds the waves and a SpawnerFSM, and the start
 * condition decides whether the FSM starts at once, on a random roll, or only when StartGameEvent
 * fires. Once started, ManualUpdate ticks every wave and then the FSM; the FSM starts wave n,
 * waits until that wave's tracked progression reaches 1, then moves to wave n+1. After the last
 * wave the spawner removes itself from its room and unregisters from the entities manager, and its
 * own progression is the fraction of finished waves.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Describes one kind of object to spawn and how many. The countdown in m_remainingCount is not
    /// serialized, so it is zero after loading until Reset runs. As a struct it is copied on
    /// assignment, so Reset and SpawnObject must be called on the stored instance for the countdown
    /// to persist.
    /// </summary>
    [Serializable]
    public struct MightySpawnedObjectDefinition
    {
        public GameObject PrefabToSpawn;
        public PresetObject PresetObject;

        public int Count;

        [NonSerialized]
        int m_remainingCount;

        /// <summary>
        /// Returns the assigned prefab when there is one; otherwise looks it up in the current
        /// level's preset by the PresetObject alias and index.
        /// </summary>
        public GameObject GetPrefabToSpawn()
        {
            if(PrefabToSpawn != null)
            {
                return PrefabToSpawn;
            }
            else
            {
                return Rendavio.SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel.Preset.GetPrefab(PresetObject.Alias, PresetObject.Index, true);
            }
        }

        public int RemainingCount
        {
            get { return m_remainingCount; }
            set { m_remainingCount = value; }
        }

        /// <summary>
        /// A Count of zero or less throws, so after a successful Reset the definition always has at
        /// least one spawn left.
        /// </summary>
        public void Reset()
        {
            if(Count <= 0)
            {
                throw new Exception("Count must be strictly positive!");
            }

            RemainingCount = Count;
        }

        /// <summary>
        /// Takes a free instance of the resolved prefab from the pool and passes the optional
        /// delegate through, so the caller can prepare the instance before it is returned. Throws
        /// when the countdown is used up or the pool yields null, and decrements only after a
        /// successful fetch.
        /// </summary>
        public ITrackedObject SpawnObject(Rendavio.BeforeBackFromPoolDelegate beforeBackFromPoolDelegate = null)
        {
            if(RemainingCount <= 0)
            {
                throw new Exception("RemainingCount must be strictly positive!");
            }

            ITrackedObject trackedObject = WelroLorPoolManager.GetFreeElement<ITrackedObject>(GetPrefabToSpawn(), beforeBackFromPoolDelegate);
            if(trackedObject == null)
            {
                throw new Exception("Unable to spawn tracked object!");
            }

            --RemainingCount;
            return trackedObject;
        }
    }

    public sealed class MightySpawner : MonoBehaviour, ITrackedObject, IGameEvent
    {
        private enum SpawnerFSMStates
        {
            StartCurrentWave = 0,
            Wait = 1,
            Done = 2,
            Free = 3
        }

        /// <summary>
        /// Sequences the waves: StartCurrentWave starts the wave at m_currentWaveIndex and switches
        /// to Wait. Wait advances the index once that wave reports progression of at least 1, then
        /// either starts the next wave or enters Done.
        /// </summary>
        private sealed class SpawnerFSM : Rendavio.FlexibleFSM
        {
            private int m_currentWaveIndex;
            private MightySpawnerWave[] m_waves;

            public SpawnerFSM(MightySpawnerWave[] waves)
            {
                m_waves = waves;
                CreateStatesFromEnum(typeof(SpawnerFSMStates));
                InitialState = (int)SpawnerFSMStates.StartCurrentWave;
                m_currentWaveIndex = 0;
            }

            /// <summary>
            /// With no waves, or an index already past the end, nothing is started and the state
            /// stays as it is.
            /// </summary>
            void OnEnterStartCurrentWave()
            {
                if(m_waves != null && m_waves.Length > 0 && m_currentWaveIndex < m_waves.Length)
                {
                    m_waves[m_currentWaveIndex].Start();
                    State = (int)SpawnerFSMStates.Wait;
                }
            }

            /// <summary>
            /// Completion is judged only by the wave's GetTrackedProgression, so a wave whose
            /// complete condition is None lets the spawner advance on the next update.
            /// </summary>
            void OnUpdateWait()
            {
                if(m_waves[m_currentWaveIndex].GetTrackedProgression() >= 1.0f)
                {
                    ++m_currentWaveIndex;
                    if (m_currentWaveIndex >= m_waves.Length)
                    {
                        State = (int)SpawnerFSMStates.Done;
                    }
                    else
                    {
                        State = (int)SpawnerFSMStates.StartCurrentWave;
                    }
                }
            }

            /// <summary>
            /// Pins the index to the wave count so GetProgression reports exactly 1.
            /// </summary>
            void OnEnterDone()
            {
                m_currentWaveIndex = m_waves.Length;
            }

            /// <summary>
            /// Fraction of waves finished: with 4 waves and index 1 this is 0.25, and it becomes
            /// 1.0 in Done.
            /// </summary>
            public float GetProgression()
            {
                return (float)m_currentWaveIndex / m_waves.Length;
            }
        }

        private SpawnerInfo m_spawnerInfo;
        private MightyRoom m_roomRef;
        private bool m_isStarted;

        private MightySpawnerWave[] m_spawnerWaves;

        private SpawnerFSM m_FSM;

        /// <summary>
        /// Shared by the random start roll of every spawner; assigning RNG replaces the generator
        /// for all of them.
        /// </summary>
        private static System.Random m_RNG = new System.Random();

        public static System.Random RNG
        {
            get { return m_RNG; }
            set { m_RNG = value; }
        }

        public MightyRoom RoomRef
        {
            get { return m_roomRef; }
            set { m_roomRef = value; }
        }

        public SpawnerInfo SpawnerInfo
        {
            get { return m_spawnerInfo; }
            set { m_spawnerInfo = value; }
        }

        /// <summary>
        /// These pass through to SpawnerInfo; with no info assigned, the getters return neutral
        /// values and the setters do nothing.
        /// </summary>
        public float PowerLevel
        {
            get { return m_spawnerInfo == null ? 0 : m_spawnerInfo.PowerLevel; }
            set { if (m_spawnerInfo != null) { m_spawnerInfo.PowerLevel = value; } }
        }

        public SpawnerStartCondition StartCondition
        {
            get { return m_spawnerInfo == null ? SpawnerStartCondition.None : m_spawnerInfo.StartCondition; }
            set { if(m_spawnerInfo != null) { m_spawnerInfo.StartCondition = value; } }
        }

        public float RandomChance
        {
            get { return (m_spawnerInfo == null ? 0.0f : m_spawnerInfo.RandomChance); }
            set { if(m_spawnerInfo != null) { m_spawnerInfo.RandomChance = value;} }
        }

        public ITrackedObject FirstTrackedObject
        {
            get
            {
                return (m_spawnerWaves == null || m_spawnerWaves.Length == 0) ? null : m_spawnerWaves[0].LastTrackedObject;
            }
        }

        public ITrackedObject LastTrackedObject
        {
            get
            {
                return (m_spawnerWaves == null || m_spawnerWaves.Length == 0) ? null : m_spawnerWaves[m_spawnerWaves.Length - 1].LastTrackedObject;
            }
        }

        public List<ITrackedObject> SpawnnedObjects
        {
            get
            {
                return m_spawnerWaves == null || m_spawnerWaves.Length == 0 ? null : m_spawnerWaves[0].SpawnnedObjects;
            }
        }

        public void OnSpawnedBySpawnerWave(MightySpawnerWave wave)
        {
        }

        // Use this for initialization
        void Start()
        {
            // create dynamically
            m_spawnerWaves = m_spawnerInfo.CreateSpawnerWaves(this, m_roomRef.Preset);
            // The waves were just built from SpawnerInfo and the room's preset, so Reset must have
            // supplied both before Unity calls Start. The FSM receives the same array that
            // ManualUpdate ticks.
            m_FSM = new SpawnerFSM(m_spawnerWaves);

            m_isStarted = false;
            var startCondition = m_spawnerInfo.StartCondition;
            // None starts immediately. RandomChance starts only if a draw in [0,1) falls below the
            // chance; for example, 0.3 starts on draws below 0.3, and a chance of 0 or less never
            // starts. Any other condition, such as GameEventTrigger, leaves the spawner idle until
            // StartGameEvent.
            switch (startCondition)
            {
                case SpawnerStartCondition.None:
                    {
                        OnStartConditionReached();
                        Rendavio.SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.RegisterSpawner(this, m_roomRef);
                        break;
                    }

                case SpawnerStartCondition.RandomChance:
                    {
                        var expectedPercentage = m_spawnerInfo.RandomChance;
                        var calculatedPercentage = (float)RNG.NextDouble();
                        if(expectedPercentage > calculatedPercentage)
                        {
                            OnStartConditionReached();
                            Rendavio.SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.RegisterSpawner(this, m_roomRef);
                        }
                        else
                        {
                            // A spawner that loses its roll is removed from the room with no
                            // tracked object and is never registered, and its ManualUpdate does
                            // nothing.
                            m_roomRef.RemoveSpawner(null);
                        }

                        break;
                    }

                default:
                    break;
                
            }
        }

        /// <summary>
        /// Starting the FSM and setting m_isStarted together gate ManualUpdate and keep
        /// StartGameEvent from starting the spawner twice.
        /// </summary>
        void OnStartConditionReached()
        {
            m_FSM.Start();
            m_isStarted = true;
        }

        /// <summary>
        /// Binds the spawner to a room and an info and places it at the room-relative transform.
        /// Both arguments are required, and this must run before Start because Start reads them.
        /// parentToRoom reparents while keeping the world position.
        /// </summary>
        public void Reset(SpawnerInfo spawnerInfo, MightyRoom room, bool parentToRoom)
        {
            if(spawnerInfo == null)
            {
                throw new ArgumentNullException("spawnerInfo");
            }

            if(room == null)
            {
                throw new ArgumentNullException("room");
            }

            m_roomRef = room;
            m_spawnerInfo = spawnerInfo;
            transform.position = room.RoomPositionToWorldPosition(spawnerInfo.Transform); 
            transform.localRotation = spawnerInfo.Transform.LocalOrientation;

            if (parentToRoom)
            {
                transform.SetParent(room.transform, true);
            }
        }

        /// <summary>
        /// Waves are ticked before the FSM, so a wave that finishes this frame is already complete
        /// when the FSM's Wait check runs in the same update. Waves that have not started skip
        /// their own tick.
        /// </summary>
        public void ManualUpdate()
        {
            if(m_isStarted)
            {
                foreach(var s in m_spawnerWaves) { s.ManualUpdate(); }
                m_FSM.ManualUpdate();
                // In Done, the spawner hands the room the last wave's LastTrackedObject and
                // unregisters from the entities manager by room index.
                if(m_FSM.State == (int)SpawnerFSMStates.Done)
                {
                    m_roomRef.RemoveSpawner(LastTrackedObject);
                    Rendavio.SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.UnregisterSpawner(this, m_roomRef.RoomIndex);
                }
            }
        }

        public float GetTrackedProgression()
        {
            return m_FSM.GetProgression();
        }

        public Transform GetLinkedTransform()
        {
            return transform;
        }

        /// <summary>
        /// Only a GameEventTrigger spawner that has not started responds. The room is told a
        /// spawner was added, then the spawner starts, registers, and asks the manager to try
        /// closing the room.
        /// </summary>
        public void StartGameEvent()
        {
            if(StartCondition != SpawnerStartCondition.GameEventTrigger || m_isStarted)
            {
                return;
            }

            m_roomRef.AddSpawner();
            OnStartConditionReached();

            var gameEntityManager = Rendavio.SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
            gameEntityManager.RegisterSpawner(this, m_roomRef);
            gameEntityManager.TryCloseRoom(m_roomRef.RoomIndex);
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }
    }


}

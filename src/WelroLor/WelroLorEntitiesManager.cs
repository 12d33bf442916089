namespace WelroLor
{
    using BehaviorDesigner.Runtime;
    using System.Collections.Generic;
    using Rendavio;
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.AI;

    /// <summary>
    /// WelroLor entities manager.
    /// </summary>
    public class WelroLorEntitiesManager : SingletonMonoBehaviour<WelroLorEntitiesManager>
    {
        #region Fields

        // The radius relative to an entity position to notify all engaged character.
        [SerializeField] private float m_aggroRadius = 6.0f;

        /// <summary>
        /// Aggro targets and other target lookups go through this; it is created fresh in Awake.
        /// </summary>
        private TargetManager m_targetManager;

        /// <summary>
        /// The manager of controls.
        /// </summary>
        private ControlManager m_controlManager;

        /// <summary>
        /// The manager of object pool.
        /// </summary>
        [SerializeField]
        private WelroLorPoolManager m_poolManager;

        
        // The current level (set in ManualStart so the game program is fully loaded)
        private EmptyMightyLevel m_currentLevel;

        /// <summary>
        /// The list of all characters in the game.
        /// </summary>
        private Dictionary<ushort, GameCharacter> m_characters;
        /// <summary>
        /// Mirrors the keys of m_characters in registration order so ManualUpdate can walk them by
        /// index; RegisterCharacter and UnregisterCharacter must keep both in step.
        /// </summary>
        private List<ushort> m_characterIterator;

        /// <summary>
        /// Note: In order to bypass the Inspector serializedreferencing not working in between assetbundle, we have to reinstantiate the prefab.
        /// 
        /// /!\ -> The reinstantiated prefab is "cleaned" from all MenuComponent (both Player and Pet)
        /// </summary>
        [SerializeField] private GameObject m_playerPrefab;
        /// <summary>
        /// Assigned to the instantiated player because the prefab's own animator reference is not
        /// kept across asset bundles.
        /// </summary>
        [SerializeField] private RuntimeAnimatorController m_playerAnimator;

        private GameObject m_playerGameObject;
        private HumanGamePlayer m_humanPlayer;
        // Used to perform line cast on world.
        public Collider m_playersCollider;

        // The pet character controlled byt the ia in the game.
        private PetCharacter m_petCharacter;
        private GameObject m_petGameObject;

        /// <summary>
        /// Note: In order to bypass the Inspector serializedreferencing not working in between assetbundle, we have to reinstantiate the prefab.
        /// 
        /// /!\ -> The reinstantiated prefab is "cleaned" from all MenuComponent (both Player and Pet)
        /// </summary>
        [SerializeField] private GameObject m_summonPrefab;
        [SerializeField] private RuntimeAnimatorController m_summonAnimator;
        private GameObject m_summonGameObject;
        private SummonGamePlayer m_summonPlayer;
        private NavMeshAgent m_summonNavMeshAgent;

        private WelroLorPlayerInfo m_summonPlayerInfo;

        [SerializeField] private SummonData m_summonData;

        // Father node of the behavior tree. Used to pass constructor's parameters
        public ExternalBehaviorTree m_summonBehaviour;

        public AfflictionLiabilitiesComponent m_gamePlayerCommonAfflictionLiabilities;

        private BehaviorManager m_behaviorManager;

        /// <summary>
        /// The floor spawners container by room index.
        /// Refreshed on each floor load.
        /// </summary>
        private List<List<MightySpawner>> m_spawners = new List<List<MightySpawner>>();
        /// <summary>
        /// Spawners asking to be removed are queued here with their room index and only removed at
        /// the end of ManualUpdate, so the spawner lists are never changed while they are being
        /// iterated. Registering the same spawner twice before a flush throws, since Dictionary.Add
        /// rejects duplicate keys.
        /// </summary>
        private Dictionary<MightySpawner, int> m_spawnerRemoveList = new Dictionary<MightySpawner, int>();

        #endregion
        
        // Game Character ID. The first character ID is 1.
        private ushort m_characterId = 1;
        private WelroLorPlayerInfo m_gamePlayerInfo = new WelroLorPlayerInfo();

        #region Accessors

        public TargetManager TargetManager { get { return m_targetManager; } }

        /// <summary>
        /// Gets pool manager.
        /// </summary>
        public WelroLorPoolManager PoolManager { get { return m_poolManager; } }

        /// <summary>
        /// Gets the character identifiers.
        /// </summary>
        public Dictionary<ushort, GameCharacter> MapCharacterIDs { get { return m_characters; } }

        /// <summary>
        /// Gets the human player.
        /// </summary>
        public HumanGamePlayer HumanPlayer { get { return m_humanPlayer; } }

        public PetCharacter PetCharacter { get { return m_petCharacter; } }

        public SummonGamePlayer SummonPlayer { get { return m_summonPlayer; } }

        #endregion

        #region Methods

        /// <summary>
        /// Process on objet awake.
        /// </summary>
        protected override void Awake()
        {
            // Call base behavior.
            base.Awake();

            // ManualUpdate ticks this itself, before the behaviour trees, so input is read before
            // the AI acts on it.
            m_controlManager = Singleton<ControlManager>.Instance;

            // Create the map of characters.
            m_characters = new Dictionary<ushort, GameCharacter>();
            m_characterIterator = new List<ushort>();
           
            m_targetManager = new TargetManager();

            // ManualStart switches this manager to manual updates, so trees only advance when
            // ManualUpdate calls Tick.
            m_behaviorManager = GetComponent<BehaviorManager>();

            // Create pool
            GameObject poolsObject = new GameObject("_Pools");
            // The pool root is parented to the scene root, not to this object, so pooled objects
            // are not moved or destroyed along with the manager.
            poolsObject.transform.SetParent(transform.root);
            m_poolManager.Initialize(poolsObject.transform);
        }

        /// <summary>
        /// Load all components in the game.
        /// </summary>
        public void ManualStart()
        {
            // update character behaviour interval:
            m_behaviorManager.UpdateInterval = UpdateIntervalType.Manual;

            // player char
            CreateAndSetupHumanPlayer();

            // pet char
            CreateAndSetupPet();

            // Summon player char
            if (m_summonData != null && SingletonMonoBehaviour<MightyGlobalData>.Instance.ShouldSpawnSummon)
            {
                CreateAndSetupSummon();
            }

            // Load the current level.
            m_currentLevel = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;
            // Must run after CurrentLevel is read and before OnFloorLoaded, which reads the floor
            // start position from the level.
            m_currentLevel.ApplyPresetVariation();

            // Specify that the floor has loaded so the position have to be set.
            OnFloorLoaded();

            // Runs last because the camera follows m_playerGameObject, which only exists once the
            // human player has been created.
            InitializeCameraManager();
        }

        private void CreateAndSetupHumanPlayer()
        {
            // Update gamePlayer infos
            SingletonMonoBehaviour<MightyGlobalData>.Instance.UpdateGamePlayerInfo(m_gamePlayerInfo);
            // UpdateGamePlayerInfo fills m_gamePlayerInfo first, so the new player starts with the
            // current profile data.
            _CreateAndSetupGamePlayerCharacter(ref m_humanPlayer, m_playerPrefab, ref m_playerGameObject, m_playerAnimator, m_gamePlayerInfo, transform);

            // Set him the player collider
            m_playersCollider = m_humanPlayer.GetComponent<Collider>();
        }

        private void CreateAndSetupPet()
        {
            Pet equippedPet = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.EquippedPet;
            
            // Load the pet!
            equippedPet.Load();

            // The pet is loaded only for the time it takes to build the in-game character from its
            // data, then unloaded again.
            _CreateAndSetupPetCharacter(ref m_petCharacter, ref m_petGameObject, equippedPet.Data);

            equippedPet.Unload();
        }

        private void CreateAndSetupSummon()
        {
            // The summon uses its own info, built from its equipped stuff, and not the player's
            // profile.
            m_summonPlayerInfo = new WelroLorPlayerInfo(m_summonData.SummonEquippedStuff);

            _CreateAndSetupGamePlayerCharacter(ref m_summonPlayer, m_summonPrefab, ref m_summonGameObject, m_summonAnimator, m_summonPlayerInfo, transform);

            m_summonPlayer.InitializeBehaviour(m_summonBehaviour);

            // Kept so OnFloorLoaded can warp the summon, since a NavMeshAgent has to be moved with
            // Warp and not through its transform.
            m_summonNavMeshAgent = m_summonGameObject.GetComponent<NavMeshAgent>();
        }

        /// <summary>
        /// Shared by the player and the summon. The game component is added at run time to a fresh
        /// prefab instance, so any MenuCharacter left on the prefab is removed first.
        /// </summary>
        private void _CreateAndSetupGamePlayerCharacter<T>(ref T gamePlayerComponent, GameObject gamePlayerPrefab, ref GameObject gamePlayerGameObject, RuntimeAnimatorController gamePlayerAnimator, WelroLorPlayerInfo gamePlayerInfo, Transform transform)
            where T : GamePlayer
        {
            gamePlayerGameObject = Instantiate(gamePlayerPrefab);
            gamePlayerGameObject.transform.SetParent(transform, false);

            // Remove any MenuCharacter left on the gameplayerprefab
            MenuCharacter hunamMenuCharacter = gamePlayerGameObject.GetComponent<MenuCharacter>();
            if (hunamMenuCharacter != null)
            {
                // Destroy only takes effect at the end of the frame, so the MenuCharacter still
                // exists while the game component is added and initialised.
                Destroy(hunamMenuCharacter);
            }

            gamePlayerComponent = gamePlayerGameObject.AddComponent<T>();
            gamePlayerComponent.SetCharacterAnimator(gamePlayerAnimator);
            gamePlayerComponent.PlayerInfo = gamePlayerInfo;

            // Animator and PlayerInfo must be set before Initialize, which may read them.
            gamePlayerComponent.Initialize();
        }

        private void _CreateAndSetupPetCharacter(ref PetCharacter petCharacter, ref GameObject petGameObject, PetData petData)
        {
            petCharacter = PetCharacter.CreatePetCharacter(petData, SingletonMonoBehaviour<MightyDataManager>.Instance.CharacterMaterial, transform, 1.0f);

            // Needs HumanPlayer, so the human player must be created before the pet.
            HumanPlayer.OnPetCreated(petData);
            petCharacter.OnStartLevel(petData);
        }

        private void InitializeCameraManager()
        {
            CameraManager.Instance.Initialize(m_playerGameObject);
        }
        
        // Adding 1 bc '0' is reserved value for 'NULL'.

        /// <summary>
        /// Registers a new character in the game.
        /// </summary>
        public ushort RegisterCharacter(GameCharacter chara)
        {
            // Ids start at 1 and 0 is never handed out, so 0 can stand for no character. The
            // counter is a ushort: after 65535 it wraps to 0, and a later Add throws if that id is
            // still registered.
            ushort chaId = GetCharacterId();
            m_characters.Add(chaId, chara);
            m_characterIterator.Add(chaId);
            return chaId;
        }

        /// <summary>
        /// Unregisters a character from the game.
        /// </summary>
        public void UnregisterCharacter(GameCharacter chara)
        {
            ushort id = chara.CharacterId;
            m_characters.Remove(id);
            // List.Remove takes a linear search, so unregistering costs time proportional to the
            // number of live characters.
            m_characterIterator.Remove(id);
        }

        /// <summary>
        /// Get Character based on his id.
        /// </summary>
        public GameCharacter GetCharacter(ushort characterId)
        {
            GameCharacter chara = null;
            m_characters.TryGetValue(characterId, out chara);

            return chara;
        }

        /// <summary>
        /// Gets an available ID to be used for a new character.
        /// </summary>
        private ushort GetCharacterId()
        {
            return m_characterId++;
        }

        /// <summary>
        /// Registers the floor's spawner.
        /// </summary>
        public void RegisterSpawner(MightySpawner spawner, MightyRoom room)
        {
            // First ensure we have enough allocated slots in the spawner container.
            while (m_spawners.Count < room.RoomIndex + 1)
            {
                // Pads the list so RoomIndex is a valid index. For example, with 2 rooms stored
                // and RoomIndex 4, three empty lists are added, for rooms 2, 3 and 4.
                m_spawners.Add(new List<MightySpawner>());
            }

            // Then register the spawner at room index.
            m_spawners[room.RoomIndex].Add(spawner);

            // If the room is the last loaded, ask to the camera manager to register the main spawner boss.
            if (room.IsDungeonLastRoom)
            {
                (SingletonMonoBehaviour<CameraManager>.Instance as MightyCameraManager).NotifySpawnerInLastRoom(spawner);
            }
        }

        /// <summary>
        ///  Unregister the floor's spawner room
        /// </summary>
        public void UnregisterSpawner(MightySpawner spawner, int roomIndex)
        {
            // Removal is deferred until the end of ManualUpdate.
            m_spawnerRemoveList.Add(spawner, roomIndex);
        }

        public bool IsPlayersCollider(Collider coll)
        {
            return coll == m_playersCollider;
        }
        //return last floor-wave spawner pos

        /// <summary>
        /// Returns the boss spawner position.
        /// </summary>
        public Vector3 GetBossPosition()
        {
            // Assumes at least one room has registered a spawner; with an empty list this index is
            // -1 and throws.
            List<MightySpawner> lastRoomSpawners = m_spawners[m_spawners.Count - 1];
            if (lastRoomSpawners.Count > 0)
            { // The spawner has begun a room. The first registered spawner is the boss spawner.
                MightySpawner firstSpawner = lastRoomSpawners[0];
                Vector3 spawnPoint = firstSpawner.FirstTrackedObject.GetLinkedTransform().position;
                return spawnPoint;
            }
            else
            {
                // Fallback when the last room has no spawner yet: a point 15 units in front of the
                // player.
                Transform playerTransform = m_humanPlayer.transform;

                // Returns a position in the player's front
                return playerTransform.position + playerTransform.forward * 15;
            }
        }

        /// <summary>
        /// Returns the boss spawner transform.
        /// </summary>
        public Transform GetBossTransform()
        {
            List<MightySpawner> lastRoomSpawners = m_spawners[m_spawners.Count - 1];
            if (lastRoomSpawners.Count > 0)
            { // The spawner has begun a room. The first registered spawner is the boss spawner.
                MightySpawner firstSpawner = lastRoomSpawners[0];
                Transform spawnPoint = firstSpawner.FirstTrackedObject.GetLinkedTransform();
                return spawnPoint;
            }

            // Unlike GetBossPosition there is no fallback here, so callers must handle null.
            return null;
        }

        public List<MightySpawner> GetLastRoomSpawner()
        {
            return m_spawners[m_spawners.Count - 1];
        }

        public void SendAggroTarget(Vector2 attackedSourcePosition, TargetableSide concernedSide, Targetable target)
        {
            // Distances are compared squared to avoid a square root. For example, a radius of 6
            // gives 36.
            float aggroRadiusSqr = (m_aggroRadius * m_aggroRadius);

            // only aggro enemi character that are not already aggroed.
            foreach (KeyValuePair<ushort, GameCharacter> pair in m_characters)
            {
                GameCharacter chara = pair.Value;
                if (chara.IsAlive() && chara.GetCharacterSide() == concernedSide && chara.TargetComponent.AITarget == null)
                {
                    // Distance is measured on the ground plane only, with world x and z mapped to
                    // the Vector2, so height differences are ignored.
                    Vector2 charaPos = new Vector2(chara.transform.position.x, chara.transform.position.z);

                    if (Vector2.SqrMagnitude(charaPos - attackedSourcePosition) <= aggroRadiusSqr)
                    {
                        chara.TargetComponent.SetAITarget(target);
                    }
                }
            }
        }

        /// <summary>
        /// Process game loop.
        /// </summary>
        public void ManualUpdate()
        {
            m_controlManager.ManualUpdate();

            m_behaviorManager.Tick();

            int charaCount = m_characterIterator.Count;
            // Walks backwards over the count taken before the loop, so a character that
            // unregisters itself during its own update does not shift the entries still to be
            // visited.
            for (int i = charaCount - 1; i >= 0; i--)
            {
                m_characters[m_characterIterator[i]].ManualUpdate();
            }

            // The pet is updated on its own here, after the registered characters.
            m_petCharacter.ManualUpdate();

            UpdatePlayerCurrentRoom();

            // Update the repeat spawners that may provide new drops after long time.
            for (int i = 0; i < m_spawners.Count; i++)
            {
                List<MightySpawner> spawners = m_spawners[i];
                int spawnersCount = spawners.Count;
                for (int j = 0; j < spawnersCount; j++)
                {
                    spawners[j].ManualUpdate();
                }
            }

            // Deferred spawner removals are flushed only after all spawners have updated.
            foreach (KeyValuePair<MightySpawner, int> spawnerItem in m_spawnerRemoveList)
            {
                m_spawners[spawnerItem.Value].Remove(spawnerItem.Key);
            }

            m_spawnerRemoveList.Clear();
        }

        private void UpdatePlayerCurrentRoom()
        {
            // Update player's current room if needed.
            Vector3 playerPosition = m_humanPlayer.transform.position;
            // Only the room right after the current one is checked, so the room index advances one
            // room at a time.
            int nextRoomIndex = m_humanPlayer.CurrentRoomIndex + 1;
            MightyRoom nextRoom = SingletonMonoBehaviour<MightyBaseGame>.Instance.GetRoom(nextRoomIndex);
            if (nextRoom != null)
            {
                // A negative margin, assumed to shrink the room bounds, so a character must be
                // well inside the room before it counts as entered.
                float margin = -6.0f;
                bool isPlayerInRoom = nextRoom.Contains(playerPosition, margin);
                // If there is a character summoner check if he is in the room too. We don't switch room if one of the character is outside
                if (m_summonPlayer != null)
                {
                    Vector3 summonerPosition = m_summonPlayer.transform.position;

                    // With a summon, both characters must be inside before the room changes.
                    isPlayerInRoom = isPlayerInRoom && nextRoom.Contains(summonerPosition, margin);
                }

                if (isPlayerInRoom)
                {
                    m_humanPlayer.ChangeRoomIndex(nextRoomIndex);

                    // Close the nextroom doors (only if it as spawners)
                    //note : the doors will only close if they have spawners which will make them wait before closing
                    if (nextRoom.CloseDoors && nextRoom.HasSpawner())
                    {
                        nextRoom.StartClosingDoors();
                    }
                }
            }
        }

        /// <summary>
        /// Tries to close the specified room.
        /// </summary>
        public void TryCloseRoom(int roomIndex)
        {
            // Update player's current room if needed.
            Vector3 playerPosition = m_humanPlayer.transform.position;
            MightyRoom nextRoom = SingletonMonoBehaviour<MightyBaseGame>.Instance.GetRoom(roomIndex);
            if (nextRoom == null)
            {
                return;
            }
            
            float margin = -6.0f;
            bool isPlayerInRoom = nextRoom.Contains(playerPosition, margin);

            // Unlike UpdatePlayerCurrentRoom, this also skips rooms whose doors are already
            // closed, so it can be called repeatedly.
            if (isPlayerInRoom && nextRoom.CloseDoors && nextRoom.HasSpawner() && !nextRoom.AreDoorsClosed())
            {
                nextRoom.StartClosingDoors();
            }
        }

        public void RetryLevel()
        {
            // As the player is Kill from the behaviour tree, we need to restart the game and the behaviour tree
            m_humanPlayer.OnRetry();
            m_petCharacter.OnRetry();
            if (m_summonPlayer)
            {
                m_summonPlayer.OnRetry();
            }
        }

        /// <summary>
        /// Starts the player victory outro. No other update happens from this moment.
        /// </summary>
        public void StartOutro(bool isVictoryOutro = true)
        {
            // Face the player front to the camera
            Vector3 cameraToPlayer = Camera.main.transform.forward;
            // The camera's forward vector is flattened so the player only turns around the
            // vertical axis.
            cameraToPlayer.Set(cameraToPlayer.x, 0, cameraToPlayer.z);
            m_humanPlayer.transform.rotation = Quaternion.LookRotation(-cameraToPlayer.normalized);

            if (isVictoryOutro)
            {
                m_humanPlayer.VisualComponent.StartAnimation(ActionAnimationAlias.Victory_01);
                m_petCharacter.OnVictory();
            }
            else
            {
                m_humanPlayer.VisualComponent.StartAnimation(ActionAnimationAlias.Revive);
            }
        }

        public void RevivePlayer()
        {
            m_humanPlayer.Revive();
            m_petCharacter.OnPlayerRevive();
        }

        /// <summary>
        /// Before the loading of a new floor, all game state must be clean.
        /// </summary>
        public void OnBeforeLoadingFloor()
        {
            // Spawner lists are cleared because the next floor registers its own spawners from
            // room 0 up.
            m_spawners.Clear();

            m_humanPlayer.OnBeforeFloorLoaded();

            WelroLorPoolManager.ReturnUsedPoolElements();
        }

        /// <summary>
        /// When a new level is loaded, update all position.
        /// </summary>
        public void OnFloorLoaded()
        {
            // m_currentLevel is set in ManualStart, so this must not run before it.
            Vector3 playerPosition = m_currentLevel.GetFloorStartPosition();
            Quaternion playerOrientation = m_currentLevel.GetFloorStartOrientation();
            
            // players floor setup
            m_humanPlayer.OnFloorLoaded(playerPosition, playerOrientation);

            // pet floor setup
            m_petCharacter.OnFloorLoaded(playerPosition + playerOrientation * Vector3.right * -2.0f, playerOrientation);

            // summon floor setup
            if (null != m_summonGameObject)
            {
                Vector3 summonerPosition = playerPosition + playerOrientation * Vector3.right * 2.0f;
                
                // The old path is cleared before the warp so the agent does not go on walking
                // toward a point on the previous floor.
                m_summonNavMeshAgent.ResetPath();
                m_summonNavMeshAgent.Warp(summonerPosition);
            }
        }

        /// <summary>
        /// Spawn Gameobjects
        /// </summary>
        public void SpawnPlayer(bool isFirstFloor)
        {
            m_humanPlayer.Spawn(isFirstFloor);
            if (null != m_summonGameObject)
            {
                m_summonPlayer.Spawn(isFirstFloor);
            }
        }

        #endregion
    }
}

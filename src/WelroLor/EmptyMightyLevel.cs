/*
 * Holds the setup of a level as inspector-set data: dungeon and preset variation, castle
 * difficulty and element, drop definitions, heal potion settings, collectible distributor data,
 * objectives, quest ids, display options and scene containers. It exposes them through properties.
 * The floor, dungeon and trigger methods are virtual and do nothing here: each returns nothing,
 * null, the origin or the identity rotation. A derived level gives them behaviour and assigns the
 * floor state and floor VFX fields, which nothing in this class sets.
 */
using Rendavio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace WelroLor
{
    // Mighty level class used to control the examples scenes
    public class EmptyMightyLevel : MonoBehaviourExtended
    {
        /// <summary>
        /// The preset comes from the variation and is not stored on its own; see the Preset
        /// property.
        /// </summary>
        [SerializeField]
        [Header("Dungeon & Preset")]
        protected DungeonInfo m_dungeonInfo;
        [SerializeField]
        protected PresetVariationInfo m_presetVariationInfo;
        /// <summary>
        /// Only exposed through CastleDifficulty; this class does not use it itself.
        /// </summary>
        [SerializeField]
        protected StoryCastleDifficulty m_castlDifficulty;
        [SerializeField]
        protected GearElement m_castleElement;

        // Drops
        [SerializeField]
        protected MightyDropDefinition[] m_dropDefinitions;

        // Heals
        [SerializeField]
        protected HealPotionData m_healPotionData;

        // Collectibles
        [SerializeField]
        protected List<CollectibleDistributorData> m_collectibleDistributorsData;

        /// <summary>
        /// Returns the serialized castle id, which is c_defaultCastleId unless changed in the
        /// inspector.
        /// </summary>
        public string CastleId { get { return m_castleId; } }

        public const string c_defaultCastleId = "DefaultCastleId";

        /// <summary>
        /// The quest index is a byte, so it ranges from 0 to 255.
        /// </summary>
        [SerializeField]
        protected byte m_questIndex;

        public const string c_defaultQuestId = "DefaultQuestId";

        // Objectives
        [SerializeField]
        protected List<StoryObjective> m_levelObjectives = new List<StoryObjective>(3);

        // Rewards
        protected SerializedDrop[] m_objectiveRewards;

        /// <summary>
        /// The difficulty level starts at 1 and can be replaced at runtime through DifficultyLevel.
        /// </summary>
        [Header("Gameplay modifiers")]
        [SerializeField]
        protected int m_difficultyLevel = 1;

        [SerializeField]
        protected string m_castleId = c_defaultCastleId;

        [SerializeField]
        protected string m_questId = c_defaultQuestId;

        /// <summary>
        /// The auto-hide flag and the 45 height limit are only stored and exposed here; any use of
        /// them lives outside this class.
        /// </summary>
        [Header("Graphics")]
        [SerializeField]
        private bool m_autoHideElements = false;
        [SerializeField]
        private float m_maxElementHeight = 45f;

        /// <summary>
        /// The scene roots for spawners, event triggers and landmarks are read-only through their
        /// properties.
        /// </summary>
        [Header("Containers")]
        [SerializeField]
        protected GameObject m_spawnersContainer;
        [SerializeField]
        protected GameObject m_gameEventTriggersContainer;
        [SerializeField]
        protected GameObject m_landmarksContainer;

        // Current Floor
        protected MightyFloor m_currentFloor;
        /// <summary>
        /// The floor index and floor count are never assigned here, so they stay 0 unless a derived
        /// level sets them.
        /// </summary>
        protected int m_currentFloorIndex;
        protected int m_nbFloors;

        // FVX
        protected ComposedVfx m_floorEntranceVfx;
        /// <summary>
        /// Like m_floorEntranceVfx, this stays null unless a derived level sets it.
        /// </summary>
        protected ComposedVfx m_floorExitVfx;

        #region Properties
        public DungeonInfo Dungeon
        {
            get { return m_dungeonInfo; }
            set { m_dungeonInfo = value; }
        }

        public PresetInfo Preset
        {
            get
            {
                // Returns null instead of throwing when no variation is assigned.
                if (m_presetVariationInfo == null) return null;
                return m_presetVariationInfo.Preset;
            }
        }

        public PresetVariationInfo PresetVariation
        {
            get { return m_presetVariationInfo; }
            set { m_presetVariationInfo = value; }
        }

        public int DifficultyLevel
        {
            get { return m_difficultyLevel; }
            set { m_difficultyLevel = value; }
        }   
        public StoryCastleDifficulty CastleDifficulty
        {
            get { return m_castlDifficulty; }
        }

        public GearElement CastleElement
        {
            get { return m_castleElement; }
        }

        public MightyDropDefinition[] DropDefinitions
        {
            get { return m_dropDefinitions; } set { m_dropDefinitions = value; }
        }

        public HealPotionData HealPotionData
        {
            get { return m_healPotionData; }
            set { m_healPotionData = value; }
        }

        /// <summary>
        /// Returns the serialized list itself, so changes to it through this property change the
        /// level's data.
        /// </summary>
        public List<CollectibleDistributorData> CollectibleDistributorsData
        {
            get { return m_collectibleDistributorsData; }
        }

        public List<StoryObjective> LevelObjectives
        {
            get { return m_levelObjectives; }
        }

        /// <summary>
        /// m_objectiveRewards is not marked for serialization and nothing here fills it, so this is
        /// null unless a derived level assigns it.
        /// </summary>
        public SerializedDrop[] ObjectiveRewards
        {
            get { return m_objectiveRewards; }
        }

        public byte QuestIndex { get { return m_questIndex; } }

        public string QuestId
        {
            get { return m_questId; }
        }

        public bool AutoHideElements
        {
            get { return m_autoHideElements; }
            set { m_autoHideElements = value; }
        }

        public float MaxElementHeight
        {
            get { return m_maxElementHeight; }
            set { m_maxElementHeight = value; }
        }

        public GameObject SpawnersContainer { get { return m_spawnersContainer; } }
        public GameObject GameEventTriggersContainer { get { return m_gameEventTriggersContainer; } }
        public GameObject LandmarksContainer { get { return m_landmarksContainer; } }        

        public MightyFloor CurrentFloor { get { return m_currentFloor; } }
        public int CurrentFloorIndex
        {
            get { return m_currentFloorIndex; }
        }

        public ComposedVfx FloorEntranceVfx
        {
            get { return m_floorEntranceVfx; }
        }

        public ComposedVfx FloorExitVfx
        {
            get { return m_floorExitVfx; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// This Awake is private and empty, so derived levels cannot override it and must use
        /// ManualStart or their own hooks.
        /// </summary>
        void Awake()
        {
        }

        public virtual void ManualStart()
        {
        }

        /// <summary>
        /// Empty here; a derived level builds the dungeon starting at the given floor.
        /// </summary>
        public virtual void CreateDungeon(int startFloorIndex, bool inEditor)
        {
        }
        public virtual void ApplyPresetVariation()
        {
        }

        public virtual void OnPresetVariationApplied(PresetVariationInfo variation)
        {
        }

        protected virtual void LoadFloor(int floorIndex, bool inEditor)
        {
        }

        protected virtual void SetCurrentTriggers()
        {
        }

        protected virtual void SetCustomVFX()
        {
        }

        public virtual void GoToFloor(int floorIndex)
        {
        }

        /// <summary>
        /// The base returns null, so callers must handle a missing room.
        /// </summary>
        public virtual MightyRoom GetRoomByIndex(int roomIndex)
        {
            return null;
        }

        /// <summary>
        /// The base gives the world origin as the floor start.
        /// </summary>
        public virtual Vector3 GetFloorStartPosition()
        {
            return new Vector3();
        }

        public virtual Quaternion GetFloorStartOrientation()
        {
            return Quaternion.identity;
        }

        #endregion Methods
    }
}

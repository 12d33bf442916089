/*
 * A scene component, derived from SingletonMonoBehaviour, that holds inspector-assigned assets and
 * settings: character, environment and shadow materials, per-weapon action lists and attack
 * speeds, buff colors, gameplay and audio prefabs, and references to the camera, current level and
 * lights. Awake turns the separate serialized weapon fields into two dictionaries keyed by gear
 * type, and gathers five environment materials into one list. GetActionsForWeapon, WeaponAtkSpeed
 * and GetAllEnvironmentMaterials therefore only give results after Awake has run. The character
 * material is picked on each read from the device parameters, so it can switch between its plain
 * and planar-shadow versions at runtime.
 */
using Rendavio;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace WelroLor
{
    public class MightyDataManager : SingletonMonoBehaviour<MightyDataManager>
    {
        #region Material

        [Header("Material assets")]
        [SerializeField]
        private Material m_characterMaterial;
        [SerializeField]
        private Material m_characterPlanarShadowMaterial;
        [SerializeField]
        private Material m_characterAlphaMaterial;

        //Specific Environment Materials
        private List<Material> m_environmentMaterials;

        #region Properties
        /// <summary>
        /// Nothing is cached here, so a change to
        /// MightyDeviceParams.Instance.CharacterPlanarShadows applies on the next read. When the
        /// flag is true the planar-shadow material is returned, otherwise the plain character
        /// material.
        /// </summary>
        public Material CharacterMaterial                   { get { return (MightyDeviceParams.Instance.CharacterPlanarShadows ? m_characterPlanarShadowMaterial : m_characterMaterial); } }
        public Material CharacterAlphaMaterial              { get { return m_characterAlphaMaterial; } }
        #endregion

        #endregion

        #region Weapon data
        /// <summary>
        /// Awake registers the two-hand list below under GearType.TwoHandsHammer. Each one-hand
        /// list goes under the one-hand gear type of the same weapon, for example the spear list
        /// under GearType.OneHandSpear.
        /// </summary>
        [Header("Weapon data")]
        [Header("Two hands")]
        [SerializeField]
        private List<MightyActionData> m_twoHandSwordActions;

        [Header("One hand slash")]
        [SerializeField] 
        private List<MightyActionData> m_oneHandSwordActions;
        [SerializeField] 
        private List<MightyActionData> m_oneHandAxeActions;
        [SerializeField] 
        private List<MightyActionData> m_oneHandHammerActions;

        [Header("One hand thrust")]
        [SerializeField]
        private List<MightyActionData> m_oneHandSpearActions;

        [Header("One hand cast")]
        [SerializeField] 
        private List<MightyActionData> m_oneHandWandActions;
        [SerializeField] 
        private List<MightyActionData> m_oneHandStaffActions;

        /// <summary>
        /// Filled once in Awake with seven entries, one per gear type listed there. Dictionary.Add
        /// throws ArgumentException on a repeated key, and the indexer in GetActionsForWeapon
        /// throws KeyNotFoundException for any gear type outside those seven.
        /// </summary>
        private Dictionary<GearType, List<MightyActionData>> m_weaponActions = new Dictionary<GearType, List<MightyActionData>>();
        /// <summary>
        /// Holds copies of the float fields below, taken in Awake, so later edits to those fields
        /// do not reach this dictionary.
        /// </summary>
        private Dictionary<GearType, float> m_weaponAtkSpeed = new Dictionary<GearType, float>();

        #region Properties

        /// <summary>
        /// Returns the dictionary object itself, so a speed changed through it is seen by every
        /// other caller that reads it.
        /// </summary>
        public Dictionary<GearType, float> WeaponAtkSpeed { get { return m_weaponAtkSpeed; } }

        #endregion

        #region Weapon speed
        /// <summary>
        /// Each speed defaults to 1.0 unless set in the inspector. Awake copies it into
        /// WeaponAtkSpeed under the gear type matching its weapon list above.
        /// </summary>
        [SerializeField]
        private float m_2HSAtkSpeed = 1.0f;
        [SerializeField]
        private float m_1HSAtkSpeed = 1.0f;
        [SerializeField]
        private float m_1HAAtkSpeed = 1.0f;
        [SerializeField]
        private float m_1HHAtkSpeed = 1.0f;
        [SerializeField]
        private float m_1HSpAtkSpeed = 1.0f;
        [SerializeField]
        private float m_1HWAtkSpeed = 1.0f;
        [SerializeField]
        private float m_1HStAtkSpeed = 1.0f;
        #endregion

        #endregion

        #region Preset & Variations

        /// <summary>
        /// Awake puts the first five of these materials into the list returned by
        /// GetAllEnvironmentMaterials. The planar shadow, blob shadow and vignetting materials stay
        /// out of it.
        /// </summary>
        [SerializeField]
        [Header("Preset & Variations")]
        private Material m_environmentMaterial;
        [SerializeField]
        private Material m_environmentFireholeMaterial;
        [SerializeField]
        private Material m_environmentCasterMaterial;
        [SerializeField]
        private Material m_environmentCasterFireholeMaterial;
        [SerializeField]
        private Material m_environmentVfxMaterial;
        [SerializeField]
        private Material m_planarShadowMaterial;
        [SerializeField]
        private Material m_blobShadowMaterial;
        [SerializeField]
        private Material m_vignettingMaterial;

        #region Properties
        public Material EnvironmentMaterial                 { get { return m_environmentMaterial; } }
        public Material EnvironmentFireholeMaterial         { get { return m_environmentFireholeMaterial; } }
        public Material EnvironmentCasterMaterial           { get { return m_environmentCasterMaterial; } }
        public Material EnvironmentCasterFireholeMaterial   { get { return m_environmentCasterFireholeMaterial; } }
        public Material EnvironmentVfxMaterial              { get { return m_environmentVfxMaterial; } }
        public Material PlanarShadowMaterial                { get { return m_planarShadowMaterial; } }
        public Material BlobShadowMaterial                  { get { return m_blobShadowMaterial; } }
        public Material VignettingMaterial                  { get { return m_vignettingMaterial; } }
        #endregion

        #endregion

        #region Buff
        [Header("BuffColors")]
        [SerializeField] 
        private BuffColors m_buffColors;

        #region Properties
        public BuffColors BuffColors                        { get { return m_buffColors; } }
        #endregion

        #endregion

        #region Scene infos

        /// <summary>
        /// Reference to the main camera of the scene.
        /// </summary>
        [NonSerialized]
        public Camera MainCamera;

        /// <summary>
        /// Reference to the current level (empty if in the characters editor).
        /// </summary>
        [NonSerialized]
        public EmptyMightyLevel CurrentLevel;

        /// <summary>
        /// Reference to the main directional light of the scene.
        /// </summary>
        [Header("Lights")]
        [SerializeField]
        private Light m_directionalLight;

        /// <summary>
        /// Reference to the point light (use only if selected level have torches).
        /// </summary>
        [NonSerialized]
        public Light PointLight;

        #region Properties
        public Light DirectionalLight                       { get { return m_directionalLight; } }
        #endregion

        #endregion

        #region Gameplay elements

        [Header("Gameplay Elements")]
        [SerializeField]
        private GameObject m_spawnerPrefab;
        [SerializeField]
        private GameObject m_gameEventTriggerPrefab;
        [SerializeField]
        private GameObject m_blobShadowPrefab;
        [SerializeField]
        private GameObject m_enemyHealthBarPrefab;
        [SerializeField]
        private GameObject m_enemyAlertPrefab;
        [SerializeField]
        private GameObject m_baseProjectileEmitterPrefab;
        [SerializeField]
        private GameObject m_mimicDropCoinsVfxPrefab;
        [SerializeField]
        private GameObject m_currentTargetPrefab;
        [SerializeField]
        private GameObject m_currentDestructibleTargetPrefab;
        [SerializeField]
        private GameObject m_spawnedEnemyVfxPrefab;

        #region Properties
        public GameObject SpawnerPrefab                 { get { return m_spawnerPrefab; } }
        public GameObject GameEventTriggerPrefab        { get { return m_gameEventTriggerPrefab; } }
        public GameObject BlobShadowPrefab              { get { return m_blobShadowPrefab; } }
        public GameObject EnemyHealthBarPrefab          { get { return m_enemyHealthBarPrefab; } }
        public GameObject EnemyAlertPrefab              { get { return m_enemyAlertPrefab; } }
        public GameObject BaseProjectileEmitterPrefab   { get { return m_baseProjectileEmitterPrefab; } }
        public GameObject MimicDropCoinsVfxPrefab       { get { return m_mimicDropCoinsVfxPrefab; } }
        public GameObject CurrentTargetPrefab           { get { return m_currentTargetPrefab; } }
        public GameObject CurrentDestructibleTargetPrefab { get { return m_currentDestructibleTargetPrefab; } }
        public GameObject SpawnedEnemyVfxPrefab         { get { return m_spawnedEnemyVfxPrefab; } }
        #endregion

        #endregion

        #region Audio prefabs

        [Header("Audio Elements")]
        [SerializeField]
        private GameObject m_gameAudioPrefab;

        #region Properties
        public GameObject GameAudioPrefab               { get { return m_gameAudioPrefab; } }
        #endregion

        #endregion

        protected override void Awake()
        {
            // Each Add stores a reference to the serialized list. GetActionsForWeapon therefore
            // returns the same list objects the inspector fills, and changing one changes it for
            // every caller.
            base.Awake();

            //Fill the weapon actions with the action list of each weapon
            m_weaponActions.Add(GearType.TwoHandsHammer, m_twoHandSwordActions);
            m_weaponActions.Add(GearType.OneHandSword, m_oneHandSwordActions);
            m_weaponActions.Add(GearType.OneHandAxe, m_oneHandAxeActions);
            m_weaponActions.Add(GearType.OneHandHammer, m_oneHandHammerActions);
            m_weaponActions.Add(GearType.OneHandSpear, m_oneHandSpearActions);
            m_weaponActions.Add(GearType.OneHandWand, m_oneHandWandActions);
            m_weaponActions.Add(GearType.OneHandStaff, m_oneHandStaffActions);

            //Fill atk speed sub-lists corresponding to each weapon
            m_weaponAtkSpeed.Add(GearType.TwoHandsHammer, m_2HSAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandSword, m_1HSAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandAxe, m_1HAAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandHammer, m_1HHAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandSpear, m_1HSpAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandWand, m_1HWAtkSpeed);
            m_weaponAtkSpeed.Add(GearType.OneHandStaff, m_1HStAtkSpeed);

            //Environment materials
            m_environmentMaterials = new List<Material>() { m_environmentMaterial, m_environmentFireholeMaterial, m_environmentCasterMaterial, m_environmentCasterFireholeMaterial, m_environmentVfxMaterial };
        }

        /// <summary>
        /// Reads the dictionary through its indexer, so a gear type that Awake did not add throws
        /// KeyNotFoundException rather than returning null.
        /// </summary>
        public List<MightyActionData> GetActionsForWeapon(GearType weapon)
        {
            return m_weaponActions[weapon];
        }

        /// <summary>
        /// Returns the shared list built in Awake, so it is null before Awake. Its order is fixed:
        /// plain, firehole, caster, caster firehole, vfx. An entry is null wherever its inspector
        /// slot was left empty.
        /// </summary>
        public List<Material> GetAllEnvironmentMaterials()
        {
            return m_environmentMaterials;
        }

        /// <summary>
        /// Example: alias Firehole with isCaster true gives the caster firehole material, and with
        /// isCaster false the plain firehole material. Any alias other than Environment or Firehole
        /// falls through to null, whatever isCaster is.
        /// </summary>
        public Material GetMaterialFromAlias(MightyMaterialAlias alias, bool isCaster = false)
        {
            switch(alias)
            {
                case MightyMaterialAlias.Environment:
                    return (isCaster ? m_environmentCasterMaterial : m_environmentMaterial);

                case MightyMaterialAlias.Firehole:
                    return (isCaster ? m_environmentCasterFireholeMaterial : m_environmentFireholeMaterial);
            }
            return null;
        }
    }
}

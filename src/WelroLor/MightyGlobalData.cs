/*
 * Unity singleton that holds the game's data tables, its fade overlays and the player profile
 * together with the progression, shop and settings managers built around that profile. Awake
 * checks that the fade references are set, makes the fade overlay toggle UI input, and parses the
 * experience table. ManualStart must be called afterwards to create the time-limited event
 * manager, initialize energy and load or reset the saves. UI input is disabled through a counter,
 * so when fades overlap, input comes back only after every deactivation has been matched by an
 * activation.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using Rendavio.Online;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace WelroLor
{
    public class MightyGlobalData : SingletonMonoBehaviour<MightyGlobalData>
    {
		#region	Inspector Variables

		[SerializeField]
		[Header("Default Player profile")]
		GameObject m_defaultProfileData = null;

        [SerializeField]
        [Header("Experience")]
        TextAsset m_experiencePerLevelCsv = null;
        [NonSerialized]
        public uint[] ExperiencePerLevel;

        [Header("Gear")]
        [SerializeField]
        TextAsset m_gearVariables = null;
        [SerializeField]
        TextAsset m_playerWeaponsData = null;
        [SerializeField]
        TextAsset m_gearStats = null;
        [SerializeField]
        TextAsset m_enemyStats = null;
        [SerializeField]
        TextAsset m_gearUpgrades = null;
        [SerializeField]
        TextAsset m_gearUpgradeCostsSC = null;
        [SerializeField]
        TextAsset m_gearRankUpRecipes = null;
        [SerializeField]
        TextAsset m_gearConversionToFuse = null;
        [SerializeField]
        TextAsset m_gearFuseCosts = null;
        [SerializeField]
        TextAsset m_gearFuseRequirements = null;

        [SerializeField]
        private FadeOverlay m_fadeOverlay = null;
        [SerializeField]
        private Canvas m_fadeCanvas = null;
        [SerializeField]
        private MightyFancyFadeOverlay m_fancyFade = null;

		/// <summary>
		/// Set by SetLevelToLoad to whether summon data was passed, and read through
		/// ShouldSpawnSummon.
		/// </summary>
		bool	m_shouldSpawnSummon	= false;

		#endregion


		#region	Status Data

        [NonSerialized]
		public StoryData							StoryData = null;

        [NonSerialized]
        public DailyLimitedCastle DailyLimitedEvent = null;
        private TimeLimitedEventManager m_timeLimitedEventManager = null;

        [SerializeField]
        DailyQuestsHolder m_DailyQuestList;
        ProgressionMonitor m_progressionMonitor;

		#endregion


		#region	Player Profile Data

		/// <summary>
		/// Filled in place by loadSavable, or replaced by ResetPlayerProfile with the profile taken
		/// from the default prefab.
		/// </summary>
		MightyPlayerProfile						m_playerProfile	= new MightyPlayerProfile();
        public MightyPlayerProfile PlayerProfile 
		{
			get { return m_playerProfile; }
		}

        public GameObject DefaultProfileData
        {
            get{return m_defaultProfileData;}
        }

		#endregion


		#region	Gear Data

		public TextAsset	GearVariables
		{
			get{ return m_gearVariables; }
		}

		public TextAsset	PlayerWeaponsData
		{
			get { return m_playerWeaponsData; }
		}

		public TextAsset GearStats
		{
			get { return m_gearStats; }
		}


		public TextAsset EnemyStats
		{
			get { return m_enemyStats; }
		}


		public TextAsset GearUpgrades
		{
			get { return m_gearUpgrades; }
		}

		public TextAsset GearUpgradeCostsSC
		{
			get { return m_gearUpgradeCostsSC; }
		}

		public TextAsset GearRankUpRecipes
		{
			get { return m_gearRankUpRecipes; }
		}

		public TextAsset GearFusePointsConversion
		{
			get { return m_gearConversionToFuse; }
		}

		public TextAsset GearFuseCosts
		{
			get { return m_gearFuseCosts; }
		}

		public TextAsset GearFuseRequirements
		{
			get { return m_gearFuseRequirements; }
		}

		#endregion


		#region	Global Welrolor object accessor

		public FadeOverlay FadeOverlay 
		{
            get {return m_fadeOverlay;}
        }

        public MightyFancyFadeOverlay FancyFade {
            get{return m_fancyFade;}
        }

		public LevelDescriptionData CurrentLevelDesc
		{
			get { return m_playerProfile.LevelDescriptionData; }
		}

		public bool	ShouldSpawnSummon
		{
			get{ return m_shouldSpawnSummon; }
		}

		public TimeLimitedEventManager TimeLimitedEventManager 
		{
			get {return m_timeLimitedEventManager;}
		}

		public ProgressionMonitor ProgressionMonitor 
		{
			get {return m_progressionMonitor;}
		}

        /// <summary>
        /// The progression monitor exists only after ManualStart has run InitializeSave;
        /// notifications sent before that are dropped with a warning.
        /// </summary>
        public void RemoteNotifyProgression(TrackedProgressionValue tpt, object args = null, bool saveProgression = true)
        {
            if (m_progressionMonitor != null)
            {
                m_progressionMonitor.NotifyProgression(tpt, args, saveProgression);
            }
            else
            {
                MightyDebug.LogWarning("Progression Monitor was null so notify progression was skipped");
            }
        }

		#endregion

        #region Shop Manager

        ShopManager m_ShopManager = null;

        [SerializeField]
        [Header("Shop")]
        List<ShopPack> m_AllIapPacks = new List<ShopPack>();

        public ShopManager ShopManager
        {
            get { return m_ShopManager; }
        }

        SettingsManager m_settingsManager = null;

        public SettingsManager SettingsManager
        {
            get { return m_settingsManager; }
        }


        #endregion


        #region SingletonMonoBehaviour implementation

        protected override void Awake()
        {
            base.Awake();
            // Both fade references must be assigned in the inspector, because the fade overlay is
            // wired to the input toggles just below.
            if (null == m_fadeCanvas)
            {
                throw new Exception("m_fadeCanvas not set! Check singleton access order.");
            }

            if (null == m_fadeOverlay)
            {
                throw new Exception("m_fadeOverlay not set! Check singleton access order.");
            }

            // A fade-in disables UI input and a fade-out re-enables it, both through the counter
            // in DeactivateUIInputs and ActivateUIInputs.
            m_fadeOverlay.UnconditionalFadeInAction     = DeactivateUIInputs;
            m_fadeOverlay.UnconditionalFadeOutAction    = ActivateUIInputs;

            ReadExperiencePerLevel();
        }
        #endregion

        public void ManualStart()
        {
            m_timeLimitedEventManager = new TimeLimitedEventManager();
            m_playerProfile.Energy.Initialize();
            InitializeSave();
        }

		#region	Experience

        /// <summary>
        /// Builds one entry for each parsed CSV value, at the same index. A value that is not a
        /// valid number is stored as 0 instead of stopping the load, so the values "0", "100" and
        /// "abc" give [0, 100, 0].
        /// </summary>
        void ReadExperiencePerLevel()
        {
			List<string> experiences = CSVParser.ParseCSVFileToStringList(m_experiencePerLevelCsv);
                    
			var levelCount = experiences.Count;
			ExperiencePerLevel = new uint[levelCount];
			
			for(int i = 0; i < levelCount; i++)
			{
				string experienceStr = experiences[i];
				uint exp = 0;
				try
				{
					exp = uint.Parse(experienceStr);
				}
				catch(FormatException)
				{}
				ExperiencePerLevel[i] = exp;
			}
        }
		#endregion

		#region	Save

        /// <summary>
        /// Order matters here: the profile is loaded or reset first, then the progression monitor,
        /// the shop manager and the settings manager are each created and filled from their saves.
        /// </summary>
        void InitializeSave()
        {
            SaveManager	sm				= SingletonMonoBehaviour<SaveManager>.Instance;

            if(sm.IsSaveExisting<MightyPlayerProfile>())
            {
                // Load data into the existing instance
				bool	successful		= sm.loadSavable(m_playerProfile);
				// A failed load runs ResetSave, which rebuilds the profile from the default prefab
				// and also overwrites the progression and shop saves.
				if(!successful)
                {	// if we don't manage to load data, reset the save of this profile
					ResetSave();
				}
			}
            else
            {  
                // With no save present, the profile comes from the default prefab and is saved at
                // once.
                ResetPlayerProfile();
            }

            m_progressionMonitor = new ProgressionMonitor();

            // The quest list is assigned before the saved state is loaded, and CheckDailyQuests
            // runs after it, so the check sees both the configured quests and the saved progress.
            m_progressionMonitor.DailyQuestList = m_DailyQuestList.QuestList;

            // Load data into the existing instance
            sm.loadSavable(m_progressionMonitor);

            m_progressionMonitor.CheckDailyQuests();

            // A List<ShopPack> cannot be passed where a List<IIapPack> is expected, so the packs
            // are copied one by one into a list of the interface type.
            List<IIapPack> m_AllIIapPacks = new List<IIapPack>();
            for (int i = 0; i < m_AllIapPacks.Count; i++)
            {
                ShopPack pack = m_AllIapPacks[i];
                m_AllIIapPacks.Add(pack);
            }

            m_ShopManager = new ShopManager();
            // The shop manager's saved state is loaded before InitializeShopManager receives the
            // pack list.
            sm.loadSavable(m_ShopManager);
            m_ShopManager.InitializeShopManager(m_AllIIapPacks);
            
            m_settingsManager = new SettingsManager();
            sm.loadSavable(m_settingsManager);

            m_fancyFade.Initialize();
        }
		#endregion


		#region	UI Update

		public void UpdateGamePlayerInfo(WelroLorPlayerInfo gamePlayerInfo)
		{
			gamePlayerInfo.UpdateGamePlayerInfo(m_playerProfile);
        }
		#endregion


		#region	Spawn Bigboss and Summon

		// Set the current level, if it is for rewarded broadcast from opponent, pass the last in parameter
		public void SetLevelToLoad(LevelDescriptionData level, SummonData summonData = null)
		{
			m_playerProfile.LevelDescriptionData		= level;
			// Only whether summon data was given is recorded here; the SummonData object itself is
			// not stored.
			SingletonMonoBehaviour<MightyGlobalData>.Instance.m_shouldSpawnSummon	= summonData != null;
		}
		#endregion


		#region	Reset

		/// <summary>
		/// Rebuilds the profile from the default prefab, overwrites the progression and shop saves
		/// with fresh instances, resets tracking, clears the savables and the time-limited event
		/// save, then deletes the online access token.
		/// </summary>
		public void	ResetSave()
		{
			ResetPlayerProfile();

			var sm = SingletonMonoBehaviour<SaveManager>.Instance;

			// Reset all data infos for leaderboards and progression
            sm.Save( new ProgressionMonitor( ), true);

            sm.Save( new ShopManager(), true);
            MightyTrackingManager.ResetTrackingSave();

			// Destroy all data savable in the save system
			sm.ClearSavablesOnDestroy();

            // When the player reset their data, we regenerate the localized data. Mainly useful while testing
            TimeLimitedEventManager.Instance.ResetSave();

			// Reset online data, then graph environment
			TelmerelToolkit.UbiservicesEnvironment apiEnv = (OnlineConfiguration.IsProdUbiservicesEnvironment)?
                TelmerelToolkit.UbiservicesEnvironment.UBISERVICES_PROD : TelmerelToolkit.UbiservicesEnvironment.UBISERVICES_UAT;
			// The token is deleted only in native toolkit connection mode once the online process
			// is fully initialized, and it uses the production or UAT environment according to the
			// configuration.
			if( OnlineConfiguration.ConnectionMode ==  OnlineConfiguration.ConnectionModeType.NativeTelmerelToolkit
				&& OnlineMainProcess.Instance.IsFullyInitialized)
			{
				TelmerelToolkit.instance.ubimobileAccessToken_delete( apiEnv);
			}
		}

		public void ResetPlayerProfile()
		{
			ResetPlayerProfile(m_defaultProfileData);
		}

		/// <summary>
		/// Instantiates the prefab only to read its DefaultPlayerProfileHolder profile. The default
		/// stash is set up and the profile is marked dirty before it is saved, and then the
		/// temporary instance is destroyed.
		/// </summary>
		public void ResetPlayerProfile(GameObject profileDataPrefab)
		{
			GameObject profileData = Instantiate(profileDataPrefab) ;

			m_playerProfile 				= profileData.GetComponent<DefaultPlayerProfileHolder>().PlayerProfile;
            m_playerProfile.SetupDefaultStash();
			m_playerProfile.IsDirty			= true;
			SingletonMonoBehaviour<SaveManager>.Instance.Save(m_playerProfile);

			Destroy(profileData);
		}

		#endregion

        [SerializeField]
        EventSystem m_eventSystem = null;
        /// <summary>
        /// Counts deactivations that have not yet been matched. After two DeactivateUIInputs calls
        /// and one ActivateUIInputs call the level is 1 and input stays off; a second
        /// ActivateUIInputs brings it to 0 and turns input back on.
        /// </summary>
        private int m_inputDeactivationLevel = 0;

        public void ActivateUIInputs()
        {
            // Clamped at 0, so extra activations cannot drive the count negative.
            m_inputDeactivationLevel = Mathf.Max(m_inputDeactivationLevel - 1, 0);

            if (m_inputDeactivationLevel == 0)
            {
                m_eventSystem.enabled = true;
            }
        }

        public void DeactivateUIInputs()
        {
            m_inputDeactivationLevel = Mathf.Max(m_inputDeactivationLevel + 1, 0);

            // Every deactivation turns the event system off, whatever the level was before.
            m_eventSystem.enabled = false;
        }
    }
}

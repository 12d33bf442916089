/*
 * Runs one dungeon session as a scene singleton. Awake builds or finds the gameplay modules (3C,
 * UI, system, post-process, level), and ManualStart then starts them in a fixed order, picks the
 * game-mode state machine and creates the game audio. Update is disabled until ManualStart runs,
 * because it ticks that state machine. Floor changes pause the game and start a UI fade whose
 * callbacks load the floor, resume play and start the intro. Per-floor statistics accumulate in
 * the tracker fields, are sent to the tracking manager at each floor end and at level completion,
 * and are then reset.
 */
using System.Collections.Generic;

using UnityEngine;

using Bloomberg;
using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// Each module is driven explicitly through ManualStart, ManualUpdate and ManualLateUpdate
	/// instead of its own Unity callbacks, so the order of calls here is the order the modules run
	/// in.
	/// </summary>
	public class MightyBaseGame : SingletonMonoBehaviour<MightyBaseGame>
	{
		#region Editor variables

		/// <summary>
		/// Used only when MightyGlobalData does not exist at ManualStart; otherwise it is
		/// overwritten with the current level description's mode.
		/// </summary>
		[SerializeField][Header("Game params")]
		private GameModes m_gameMode;

		[SerializeField][Header("!! WARNING !! You should modify the \"CurrentLevel\" prefab if you want to iterate, not the \"CurrentLevel_Empty\" prefab")]
		[Header("Game modules")]
		private GameObject m_levelPrefab;

		[SerializeField]
		private GameObject m_3CPrefab;

		[SerializeField]
		private GameObject m_UIPrefab;

		[SerializeField]
		private GameObject m_gameSystemPrefab;

		[SerializeField]
		private GameObject m_postProcessPrefab;

		#endregion

		#region Main modules and interface

		/// <summary>
		/// Loaded once in Awake from Resources and shared statically, so it stays readable through
		/// the class without an instance.
		/// </summary>
		public static GameData GameData { get{return s_gameData;} }

		public GameModes GameMode{ get{ return m_gameMode; } }
		public EmptyMightyLevel CurrentLevel{ get{ return m_currentLevel; } }

		/// <summary>
		/// Set by GoToFloor before the fade starts and read later by the fade callbacks, the intro
		/// and revive tracking; it stays 0 until the first floor change, so the initial load counts
		/// as the first floor.
		/// </summary>
		public int NextFloorIndexToLoad{ get{ return m_nextFloorIndexToLoad; } }

		public MightyUIManager UI{ get{ return m_UI; } }

		/// <summary>
		/// Forwards to the UI module, so it is only valid once m_UI has been found or instantiated
		/// in Awake.
		/// </summary>
		public Canvas InWorldCanvas{ get{ return m_UI.InWorldCanvas ; } }

		protected WelroLorModeLogic GameModeFSM{ get{ return m_gameModeFSM; } }

		private EmptyMightyLevel m_currentLevel = null;

		private int m_nextFloorIndexToLoad;

		private Mighty3CManager m_3C;

		protected MightyUIManager m_UI;

		private WelroLorSystem m_gameSystem;

		private WelroLorModeLogic m_gameModeFSM;

		private MightyPostProcessManager m_postProcess;

		/// <summary>
		/// Set at the very end of ManualStart, after audio, pools and the initial fade are set up.
		/// </summary>
		private bool m_isManualStartDone;

		/// <summary>
		/// When true, Update still ticks the state machine, audio and tracking but skips the 3C,
		/// system, UI and post-process modules.
		/// </summary>
		protected bool m_isPaused;

		/// <summary>
		/// Used for every floor change after the first load; built in InitializeFadeData.
		/// </summary>
		protected FadeData m_loadFloorFadeData;

		/// <summary>
		/// Used only once, for the fade-out at the end of ManualStart.
		/// </summary>
		protected FancyFadeData m_initialLoadFadeData;

		/// <summary>
		/// Whole seconds of Time.time taken once in Awake; it seeds the spawner RNG, and because it
		/// is never updated, every retry reseeds with the same value.
		/// </summary>
		private int m_timeSinceLaunch;

		/// <summary>
		/// Created in ManualStart from the data manager's prefab, so pausing, resuming or quitting
		/// before then would dereference null.
		/// </summary>
		[System.NonSerialized]
		private GameAudio m_GameAudio;

		/// <summary>
		/// Write-only here; it is registered with the game audio only if it was assigned before
		/// ManualStart runs.
		/// </summary>
		private GameAudioReverbComponent m_GameAudioReverbComponent;

		private FloorDamageTracker m_floorDamageTracker;

		/// <summary>
		/// A struct stored in a field, so the ++ calls in the Track methods change this copy in
		/// place; replacing it with a new struct zeroes every counter and leaves AttackCombo null
		/// until ResetTrackCombo runs.
		/// </summary>
		private FloorEndTracker m_floorEndTracker = new FloorEndTracker();

		/// <summary>
		/// Samples the frame rate continuously; it is reset only after floor-end reporting, so each
		/// report covers one floor's play plus its loading fade.
		/// </summary>
		private FloorFramerateTracker m_floorFramerateTracker = new FloorFramerateTracker();

		/// <summary>
		/// Static so the GameData property works without an instance; Awake overwrites it each time
		/// the singleton wakes.
		/// </summary>
		private static GameData s_gameData = null;


		/// <summary>
		/// True from GoToFloor until the fade's LoadComplete callback fires, covering the whole
		/// floor load.
		/// </summary>
		public bool Initializing { get; private set; }

		#endregion

		#region Public functions

		public bool IsManualStartDone { get { return m_isManualStartDone; } }

        public GameAudio GameAudio { get { return m_GameAudio; } }

		/// <summary>
		/// Needs to be assigned before ManualStart, which is the only place the component is handed
		/// to GameAudio.
		/// </summary>
		public GameAudioReverbComponent GameAudioReverbComponent
        {
            set
            {
                m_GameAudioReverbComponent = value;
            }
        }

        public SharedAudio SharedAudio { get { return MainProcess.Instance.SharedAudio; } }

		#endregion

		#region Engine functions

		/// <summary>
		/// Builds the module graph but starts nothing; starting happens in ManualStart once the
		/// rest of the scene is ready.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			Input.multiTouchEnabled = true;

			// Must come before SetRNGSeeds, which seeds from this value; for example, Time.time
			// 12.7 gives the seed 12.
			m_timeSinceLaunch = (int)Time.time;

			SetRNGSeeds();

			// Resource path relative to a Resources folder; Resources.Load returns null if no
			// GameData asset is found there.
			s_gameData = Resources.Load<GameData>( "Data/GameData/GameData" );
			
			// Instantiate gameplay module prefabs
			m_3C 		= InstantiateElement<Mighty3CManager>( m_3CPrefab );
			m_UI 		= InstantiateElement<MightyUIManager>( m_UIPrefab );
			m_postProcess = InstantiateElement<MightyPostProcessManager>( m_postProcessPrefab );

			// Each module is taken from an existing child first, so a module already placed under
			// this object in the scene takes precedence over its prefab.
			m_gameSystem= InstantiateElement<WelroLorSystem>( m_gameSystemPrefab );

			// Currently this is a prefab
			m_currentLevel = InstantiateElement<EmptyMightyLevel>( m_levelPrefab );

			// A missing level prefab or a prefab without the component yields null here, so an
			// empty level component is added to this object to keep m_currentLevel usable.
			if( m_currentLevel == null )
			{
				m_currentLevel = gameObject.AddComponent<EmptyMightyLevel>();
			}

			InitializeFadeData();

            // Hidden for the length of the session; QuitGame reactivates it before going back to
            // the menu.
            OnlineMainProcess.GuildService.gameObject.SetActive(false);
		}

		/// <summary>
		/// Creates the mode's state machine and starts it paused; play resumes only when a later
		/// ResumeGame or PrepareGame signal is sent.
		/// </summary>
		void SetGameMode( GameModes curGameMode)
		{
			switch( curGameMode )
			{
			case GameModes.Story:
				m_gameModeFSM = new StoryModeLogic(this);
				break;

			case GameModes.Rift:
				m_gameModeFSM = new RiftModeLogic(this);
				break;

			case GameModes.Tutorial:
				m_gameModeFSM = new TutorialModeLogic(this);
				break;

			case GameModes.DailyLimitedCastle:
				m_gameModeFSM = new DailyLimitedCastleModeLogic(this);
				break;

			// Any mode without its own logic falls back to story mode logic.
			default:
				m_gameModeFSM = new StoryModeLogic(this);
				break;
			}

			m_gameModeFSM.Start( WelroLorStates.Pause );
		}

		/// <summary>
		/// Disables the component so Update and LateUpdate, which need the state machine from
		/// SetGameMode, do not run; in the normal flow ManualStart re-enables it at once, otherwise
		/// another caller must invoke ManualStart.
		/// </summary>
		void Start()
		{
			enabled = false;

			if(MainProcess.IsCreated() && MainProcess.Instance.IsNormalFlow)
				ManualStart();
		}

		/// <summary>
		/// The order is significant: the level is started and registered before the entities and
		/// the system, the mode is resolved before the state machine is made, and the audio needs
		/// the level preset and the human player from the started entities.
		/// </summary>
		public void ManualStart()
		{
			enabled = true;

			m_currentLevel.ManualStart();

			MightyDataManager.Instance.CurrentLevel = m_currentLevel;

            WelroLorEntitiesManager entities = WelroLorEntitiesManager.Instance;
			entities.ManualStart();

			m_gameSystem.ManualStart();


			// The global data's level description overrides the inspector mode whenever it exists.
			if( MightyGlobalData.IsCreated() )
			{
				MightyGlobalData data = MightyGlobalData.Instance;
				m_gameMode = data.CurrentLevelDesc.GameMode;
			}

			SetGameMode( m_gameMode );

			m_postProcess.ManualStart();

			// InstantiateElement reuses a GameAudio already under this object rather than creating
			// a second one.
			m_GameAudio = InstantiateElement<GameAudio>( MightyDataManager.Instance.GameAudioPrefab );
			m_GameAudio.ManualStart();
			m_GameAudio.SetPresetSoundData( m_currentLevel.Preset.PresetSoundData );
			m_GameAudio.Initialize( entities.HumanPlayer);

			// Unity's null check on a component, so an unassigned or destroyed reverb component is
			// skipped.
			if (m_GameAudioReverbComponent)
            {
                m_GameAudio.RegisterAudioReverbComponent(m_GameAudioReverbComponent);
            }            

            // Pools are prepared before the fade-out so the initial floor plays with them ready.
            MightyDataManager.Instance.CurrentLevel.Dungeon.PrecomputedPoolInfo.PreparePools();

            // Its freeze callback starts the initial floor intro and its end callback clears
            // Initializing.
            StartFancyFadeout( m_initialLoadFadeData );

            // Kept off until IntroComplete installs the pause-screen callback.
            MainProcess.Instance.AndroidBackButton.enabled = false;

            m_isManualStartDone = true;

            // Allocates the combo counters and records starting HP and element counts for the
            // first floor; TrackCombo cannot be called before this runs.
            TrackFloorLoaded();
        }

		/// <summary>
		/// Returns the first T found on this object or its children; only when none exists and a
		/// prefab is given is the prefab instantiated under this transform, with its local position
		/// kept, and its T returned, which is null if the prefab lacks one. A null prefab with no
		/// existing child also returns null.
		/// </summary>
		private T InstantiateElement<T>( GameObject prefab ) where T : MonoBehaviourExtended
		{
			T element = GetComponentInChildren<T>();
			if( element != null || prefab == null )
			{
				return element;
			}

			GameObject newElementObject = Instantiate<GameObject>( prefab );
			newElementObject.transform.SetParent( transform, false );
			element = newElementObject.GetComponent<T>();

			return element;
		}

		/// <summary>
		/// Initializes the fade datas for the different loading situations in this game.
		/// </summary>
		protected virtual void InitializeFadeData()
		{
			// The three 0.5f values are the fade timings; the floor-load callbacks load the floor,
			// start its intro and finally mark the load complete.
			m_loadFloorFadeData 		= new FadeData( 0.5f, 0.5f, 0.5f, null,
														LoadFloorFadeInComplete,
														LoadFloorFreezeComplete,
														LoadComplete );

			// The initial fade has no fade-in callback, because Awake and ManualStart have already
			// loaded the first floor.
			m_initialLoadFadeData		= new FancyFadeData(0f, 0.2f, 1f, null,
														null,
														LoadInitialFloorFreezeComplete,
														LoadComplete );
		}

		public void InitializeUI()
		{
			m_UI.Initialize();
		}

		/// <summary>
		/// The state machine, frame-rate sampling, audio and tracking run every frame even while
		/// paused, so timers and sound keep working under pause screens; the gameplay modules after
		/// the pause check do not.
		/// </summary>
		void Update()
		{
			m_gameModeFSM.ManualUpdate();

			m_floorFramerateTracker.OnUpdate();

			UpdateElement( GameAudio );

			UpdateElement( SharedAudio );

			MightyTrackingManager.ManualUpdate();

			if (m_isPaused) // Return if the game is paused. 
				return;
		
			// Module order here is the per-frame update order: camera/controls/character first,
			// then the game system, UI and post-process.
			UpdateElement( m_3C );

			UpdateElement( m_gameSystem );

			UpdateElement( m_UI );

			UpdateElement( m_postProcess );
		}

		void DEBUG_PARTSYSTEM()
		{
			ParticleSystem[] pss = gameObject.GetComponentsInChildren<ParticleSystem>();
		}

		void UpdateElement( MonoBehaviourExtended elementToUpdate )
		{
			if( elementToUpdate != null )
			{
				elementToUpdate.ManualUpdate();
			}
		}

		/// <summary>
		/// Only the 3C module gets a late update, so it runs after every module's ManualUpdate for
		/// the frame.
		/// </summary>
		void LateUpdate()
		{
			LateUpdateElement( m_3C );
		}


		void LateUpdateElement( MonoBehaviourExtended elementToUpdate )
		{
			if( elementToUpdate != null )
			{
				elementToUpdate.ManualLateUpdate();
			}
		}

        /// <summary>
        /// Seeding from a fixed value makes spawner random sequences repeat; RetryLevel calls this
        /// again so a retried level replays the same sequence.
        /// </summary>
        private void SetRNGSeeds()
        {
			// Make RNG reproducible
			MightySpawner.RNG = new System.Random(m_timeSinceLaunch);
        }

		/// <summary>
		/// Silently skips the fade when the UI module is missing, in which case none of the fade's
		/// callbacks fire either.
		/// </summary>
		private void StartFade( FadeData fadeData )
		{
			if( m_UI != null )
			{
				m_UI.StartFade( fadeData );
			}
		}

		private void StartFancyFadeout( FancyFadeData fadeData )
		{
			if( m_UI != null )
			{
				m_UI.StartFancyFadeout( fadeData );
			}
		}

		/// <summary>
		/// Sets the flag Update checks, stops scaled time and multi-touch, and tells the game
		/// audio; callers send the PauseGame signal to the state machine themselves.
		/// </summary>
		protected void PauseGame()
		{
			m_isPaused = true;

			// A time scale of zero freezes anything driven by scaled delta time; the frame-rate
			// tracker uses unscaled time for this reason.
			Time.timeScale = 0.0f;

			Input.multiTouchEnabled = false;

            m_GameAudio.NoticeGamePause();
        }

		/// <summary>
		/// Undoes PauseGame in the same four steps, restoring a time scale of 1 rather than any
		/// earlier value.
		/// </summary>
		protected void ResumeGame()
		{
			m_isPaused = false;

			Time.timeScale = 1.0f;

			Input.multiTouchEnabled = true;
            m_GameAudio.NoticeGameResume();
        }

		#endregion

		#region Game state related functions

		/// <summary>
		/// All game-state transitions go through the mode state machine, so this must not be called
		/// before ManualStart has run SetGameMode.
		/// </summary>
		public void SetSignal( GameSignals signal )
		{
			m_gameModeFSM.SetSignal( signal );
		}

		/// <summary>
		/// Floors the change triggered.
		/// </summary>
		/// 
		public void FloorChangeTriggered()
		{
			m_UI.HideGameUI();

			// Player controls stay locked through the outro and floor load.
			global::Singleton<ControlManager>.Instance.Lock = true;

			m_currentLevel.FloorExitVfx.ActivateVFX();

			HumanGamePlayer player = WelroLorEntitiesManager.Instance.HumanPlayer;
			player.StartTeleportOutVFX();

			PetCharacter pet = WelroLorEntitiesManager.Instance.PetCharacter;
			pet.StartTeleportOutVFX();

			m_3C.StartFloorOutro();

			MainProcess.Instance.AndroidBackButton.enabled = false;
			
			m_GameAudio.PlayTeleportExit(CurrentLevel.CurrentFloor.FloorExit.transform);
		}

		/// <summary>
		/// Leads straight into floor-end reporting and the next floor load.
		/// </summary>
		public void OnFloorOutroFlag()
		{
			GoToNextFloor();
		}

		/// <summary>
		/// Sends the floor-end event from the trackers, resets them, then loads the floor after the
		/// current one; the trackers are refilled by TrackFloorLoaded once that floor has loaded.
		/// </summary>
		public void GoToNextFloor()
		{
			MightyTutorialTracking.TryTrackDungeonFloorEnd(CurrentLevel);

			HumanGamePlayer player = WelroLorEntitiesManager.Instance.HumanPlayer;
			Gear mainWeapon = player.EquipmentComponent.GearEquipment[GearSlot.MainHand];
			GearPlaystyle  playStyle = GearSystemData.GetPlaystyleFromGearType(mainWeapon.EquipmentType);
			// Current HP divided by base HP, as reported at floor end.
			float playerHealth = player.CurrentStats.HP / player.BaseStats.HP;

			MightyTrackingManager.FloorEndEvent(MightyGlobalData.Instance.CurrentLevelDesc.LevelID,
												playStyle,
												m_gameMode,
												m_currentLevel.CurrentFloorIndex,
												m_floorEndTracker.StartingHP,
												playerHealth,
												(int)player.BaseStats.HP,
												m_floorEndTracker.ChestOpened,
												m_floorEndTracker.ChestAvailable,
												m_floorEndTracker.EnemiesKilled,
												m_floorEndTracker.EnemiesMax,
												m_floorEndTracker.PropsDestroyed,
												m_floorEndTracker.PropsMax,
												m_floorEndTracker.Rolls,
												m_floorEndTracker.AttackCombo[0],
												m_floorEndTracker.AttackCombo[1],
												m_floorEndTracker.AttackCombo[2],
												m_floorEndTracker.AttackCombo[3],
												m_floorFramerateTracker.MinFramerate,
												m_floorFramerateTracker.MaxFramerate,
												m_floorFramerateTracker.AvgFramerate,
												m_floorFramerateTracker.MedFramerate,
                                                m_currentLevel.PresetVariation.name);

			// The frame-rate tracker is reset after the report, so the next floor's figures begin
			// from empty buckets.
			ResetFloorEndTrackingValues();
			m_floorFramerateTracker.Reset();

			GoToFloor( m_currentLevel.CurrentFloorIndex + 1 );
		}

		/// <summary>
		/// Reseeds with the same launch value first, so the retried run repeats the original random
		/// spawns.
		/// </summary>
		public void RetryLevel()
		{
			SetRNGSeeds();

			WelroLorSystem.Instance.OnRetry();
			// Only starts the fade; the actual reload of floor 0 happens later in the fade
			// callback.
			GoToFloor( 0 );
			m_3C.RetryLevel();
			m_UI.ResetGameUI();

			// Clears counters from the failed attempt; the combo array is allocated again by
			// TrackFloorLoaded after the reload.
			ResetFloorEndTrackingValues();
		}

		/// <summary>
		/// Marks loading, updates the floor shown by the UI, pauses both the state machine and
		/// time, stores the target index for the fade callbacks, then starts the fade.
		/// </summary>
		private void GoToFloor( int floorIndex )
		{
			Initializing = true;
			m_UI.SetDungeonFloor( floorIndex );
			SetSignal( GameSignals.PauseGame );
			PauseGame();
			// Must be set before StartFade, since the fade callbacks and StartFloorIntro read it.
			m_nextFloorIndexToLoad = floorIndex;
			StartFade( m_loadFloorFadeData );
			m_UI.HideGameUI();
		}

		public void StartBossIntroCamera()
		{
			m_UI.HideGameUI();
			m_3C.StartBossIntro();
			MainProcess.Instance.AndroidBackButton.enabled = false;
		}

		/// <summary>
		/// Levels the complete.
		/// </summary>
		/// <param name="lastTrackedObject">Last tacked object.</param>
		public void LevelComplete( ITrackedObject lastTrackedObject )
		{
			// Removing the handler here stops report data being attached after victory; removing
			// one that was never added is harmless for C# events.
			Bloomberg.BloombergUnityClient.OnReportSent -= OnBloombergReportSent;

			m_UI.ShowVictoryUI();
			// The drop manager is then told about the last tracked object and starts collecting
			// drops toward the pet's position.
			SetSignal( GameSignals.PrepareEndGame );

			WelroLorSystem.Instance.DropManager.OnLevelComplete( lastTrackedObject );
			WelroLorSystem.Instance.DropManager.StartCollectingWithTransform( WelroLorEntitiesManager.Instance.PetCharacter.transform );

			HumanGamePlayer player = WelroLorEntitiesManager.Instance.HumanPlayer;
			Gear mainWeapon = player.EquipmentComponent.GearEquipment[GearSlot.MainHand];
			GearPlaystyle playStyle = GearSystemData.GetPlaystyleFromGearType(mainWeapon.EquipmentType);
			float playerHealth = player.CurrentStats.HP / player.BaseStats.HP;

			MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
			int playerScore = (int)playerProfile.Metascore;

			// The final floor's end event is sent here, because GoToNextFloor is not reached once
			// the level is complete.
			MightyTrackingManager.FloorEndEvent(MightyGlobalData.Instance.CurrentLevelDesc.LevelID,
                                                playStyle,
                                                m_gameMode,
                                                m_currentLevel.CurrentFloorIndex,
                                                m_floorEndTracker.StartingHP,
                                                playerHealth,
                                                (int)player.BaseStats.HP,
                                                m_floorEndTracker.ChestOpened,
                                                m_floorEndTracker.ChestAvailable,
                                                m_floorEndTracker.EnemiesKilled,
                                                m_floorEndTracker.EnemiesMax,
                                                m_floorEndTracker.PropsDestroyed,
                                                m_floorEndTracker.PropsMax,
                                                m_floorEndTracker.Rolls,
                                                m_floorEndTracker.AttackCombo[0],
                                                m_floorEndTracker.AttackCombo[1],
                                                m_floorEndTracker.AttackCombo[2],
                                                m_floorEndTracker.AttackCombo[3],
                                                m_floorFramerateTracker.MinFramerate,
                                                m_floorFramerateTracker.MaxFramerate,
                                                m_floorFramerateTracker.AvgFramerate,
                                                m_floorFramerateTracker.MedFramerate,
                                                m_currentLevel.PresetVariation.name);

			ResetFloorEndTrackingValues();
			m_floorFramerateTracker.Reset();

			// Reports the whole level as a win; the two literal zeros are passed as given.
			MightyTrackingManager.LevelEndEvent(MightyGlobalData.Instance.CurrentLevelDesc.LevelID,
                                                playStyle,
                                                m_gameMode,
                                                playerHealth,
                                                (int)player.BaseStats.HP,
                                                playerScore,
												0,
                                                playerProfile.Experience.CurrentLevel,
												0,
                                                MightyTrackingManager.LevelEndOutcome.Win);

			MightyTutorialTracking.TryTrackDungeonEnd(CurrentLevel);
		}

		/// <summary>
		/// Starts the outro.
		/// </summary>
		public void StartOutro( bool isVictoryOutro = true )
		{
			m_3C.StartOutro( isVictoryOutro );
			m_GameAudio.PlayDungeonCompleteMusic();
		}

		/// <summary>
		/// Leaves the game.
		/// </summary>
		public void LeaveGame()
		{
			QuitGame();
		}

		/// <summary>
		/// Collects any remaining drops, adds a non-empty reward pack to the profile with a newly
		/// generated RNG seed, saves the profile, then leaves.
		/// </summary>
		public void OnGameComplete()
		{
			WelroLorSystem.Instance.DropManager.ForceCollectDrops();

			RewardPack rewardPack = WelroLorSystem.Instance.RewardPack;
			// A null or empty reward pack is not stored, so no empty pack reaches the profile.
			if (rewardPack != null && !rewardPack.IsEmpty)
			{
				rewardPack.RngSeed = MightyGlobals.GenerateRngSeed();
				MightyGlobalData.Instance.PlayerProfile.RewardPacks.Add(rewardPack);
			}

			SaveManager.Instance.Save(MightyGlobalData.Instance.PlayerProfile, true);
			
			QuitGame();
		}

		/// <summary>
		/// Common exit path for LeaveGame and OnGameComplete: it undoes the session-wide hooks set
		/// up earlier, saves tracking data and starts the transition to the menu.
		/// </summary>
		private void QuitGame()
		{
			Input.multiTouchEnabled = false;
			Bloomberg.BloombergUnityClient.OnReportSent -= OnBloombergReportSent;
			m_gameSystem.RewardPack.ClearWatchers();
			m_GameAudio.NoticeGameQuit();
			MightyTrackingManager.SaveTrackingSave();
			// Reverses the deactivation done in Awake.
			OnlineMainProcess.GuildService.gameObject.SetActive(true);

			MainProcess.Instance.StartTransitionGameplayToMenu();
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Fade callback, run while the screen is covered; it loads the floor stored by GoToFloor,
		/// resumes time and play, and refreshes the floor trackers.
		/// </summary>
		void LoadFloorFadeInComplete()
		{
			// The system and 3C are notified before the level switches floors, and 3C again after,
			// so they can release and rebind floor objects around the switch.
			m_gameSystem.OnBeforeLoadingFloor( m_nextFloorIndexToLoad );
			m_3C.OnBeforeLoadingFloor();
			m_currentLevel.GoToFloor( m_nextFloorIndexToLoad );
			m_3C.OnFloorLoaded();
		    
            ResumeGame();

			m_3C.StartGame(true);

			// On floor 0 the UI and the resume signal are left to IntroComplete, which sends
			// PrepareGame instead.
			if (m_currentLevel.CurrentFloorIndex > 0)
			{
				SetSignal(GameSignals.ResumeGame);
				m_UI.ShowGameUI();
			}

			// Must follow the floor switch, because element counts and starting HP are read for
			// the new current floor.
			TrackFloorLoaded();


		}

		/// <summary>
		/// Fade callback that starts the intro for a floor reached through GoToFloor.
		/// </summary>
		void LoadFloorFreezeComplete()
		{
			StartFloorIntro();

		}

		/// <summary>
		/// Final fade callback shared by both fades; only here does Initializing go back to false.
		/// </summary>
		void LoadComplete()
		{
			Initializing = false;
			MightyTutorialTracking.TryTrackDungeonFloorStart(CurrentLevel);
		}

		/// <summary>
		/// Initial-fade callback; unlike later floors it also sends the level summary and hooks up
		/// report data.
		/// </summary>
		void LoadInitialFloorFreezeComplete()
		{
			StartInitialFloorIntro();
		}

		/// <summary>
		/// Starts the initial floor intro.
		/// </summary>
		protected void StartInitialFloorIntro()
		{
			// If there is quest data, track the Quest Started event
			MightyGlobalData data = MightyGlobalData.Instance;
			// The level summary event is sent only for levels whose description has quest data.
			LevelDescriptionData levelDesc = data.CurrentLevelDesc;
			QuestData questData = levelDesc.GetQuestData();
			if (questData != null)
			{
				HumanGamePlayer player = WelroLorEntitiesManager.Instance.HumanPlayer;
				Gear mainWeapon = player.EquipmentComponent.GearEquipment[GearSlot.MainHand];
				GearPlaystyle  playStyle = GearSystemData.GetPlaystyleFromGearType(mainWeapon.EquipmentType);

				MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
				StoryCastleDifficulty difficulty = levelDesc.CastleDifficulty;

				int curScore = (int)playerProfile.Metascore;
				int scoreGain = (int)questData.GetMetascore(CurrentLevel.CastleDifficulty);
				int requiredEnergy = (int)questData.GetEnergyCost(CurrentLevel.CastleDifficulty);

				MightyTrackingManager.LevelSummaryEvent(MightyGlobalData.Instance.CurrentLevelDesc.LevelID,
														playStyle, m_gameMode,
														(int)player.BaseStats.HP,
														curScore, scoreGain,
														requiredEnergy,
														playerProfile.Energy.CurrentEnergy);
			}

			StartFloorIntro();
			// Subscribed once per session here and removed in LevelComplete or QuitGame.
			Bloomberg.BloombergUnityClient.OnReportSent += OnBloombergReportSent;
		}
			
		/// <summary>
		/// Starts the floor intro.
		/// </summary>
		protected void StartFloorIntro()
		{
			// The initial load and retries both have index 0 here, so neither plays the
			// teleport-in effects.
			bool isFirstFloor = (m_nextFloorIndexToLoad == 0);
			m_3C.StartIntro(isFirstFloor);

			HumanGamePlayer player = WelroLorEntitiesManager.Instance.HumanPlayer;

			// Later floors show the entrance VFX and teleport the player and pet in, since they
			// left through the previous floor's exit.
			if( !isFirstFloor )
			{
				m_currentLevel.FloorEntranceVfx.ActivateVFX();
				player.StartTeleportInVFX();

				PetCharacter pet = WelroLorEntitiesManager.Instance.PetCharacter;
				pet.StartTeleportInVFX();

				// Should only play if the player has not used the exit itself.
				// If they have then a sound will be triggered there instead.
				m_GameAudio.PlayTeleportEntrance(CurrentLevel.CurrentFloor.FloorEntrance.transform);
			}

			MightyTrackingManager.FloorStartEvent();

            GameAudio.PlayMainMusic();
        }

		public void BossIntroComplete()
		{
			m_3C.StartGame(false);
			IntroComplete();
		}

		/// <summary>
		/// Ends any intro: shows the UI, sends PrepareGame on floor 0 or ResumeGame otherwise, and
		/// enables the back button to open the pause screen.
		/// </summary>
		public void IntroComplete()
		{
			m_UI.ShowGameUI();
			// If it's the beginning of the game we wait for the loading to complete, otherwise we directly go on
			SetSignal( (m_currentLevel.CurrentFloorIndex == 0 ) ? GameSignals.PrepareGame : GameSignals.ResumeGame );

			// The back button stays off during loads, intros and outros and is re-enabled here.
			MainProcess.Instance.AndroidBackButton.enabled = true;
			MainProcess.Instance.AndroidBackButton.Callback = new AndroidBackButtonCallback(StartPauseScreen);
		}

		public void OnPlayerDeathStarted()
		{
			MightyGlobalData.Instance.DeactivateUIInputs();
		}

		/// <summary>
		/// Pauses both the state machine and time and opens the revive screen; the back-button
		/// callback is cleared until StopRevive restores it.
		/// </summary>
		public void OnPlayerDeathComplete()
		{
			SetSignal(GameSignals.PauseGame);

			m_UI.StartRevive();
			PauseGame();

			MightyGlobalData.Instance.ActivateUIInputs();

			MainProcess.Instance.AndroidBackButton.Callback = null;
		}

		/// <summary>
		/// Shared by revive paths; it restores the UI, time and back-button callback but sends no
		/// state signal, which RevivePlayer does before calling it.
		/// </summary>
		void StopRevive()
		{
			m_UI.ShowGameUI();
			ResumeGame();

			MainProcess.Instance.AndroidBackButton.Callback = new AndroidBackButtonCallback(StartPauseScreen);
		}

		/// <summary>
		/// Revives first, then sends a revive event with the currency amount spent; the floor
		/// reported is the last one requested through GoToFloor.
		/// </summary>
		public void RevivePlayer( MightyCurrencyType spentCurrencyType, uint spentCurrencyAmount )
		{
			RevivePlayer();

			HumanGamePlayer player = WelroLorEntitiesManager.Instance.HumanPlayer;
			Gear mainWeapon = player.EquipmentComponent.GearEquipment[GearSlot.MainHand];
			GearPlaystyle  playStyle = GearSystemData.GetPlaystyleFromGearType(mainWeapon.EquipmentType);

			MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
			int playerScore = (int)playerProfile.Metascore;

			// spentCurrencyAmount is a uint cast to int for the event.
			MightyTrackingManager.ReviveEvent(MightyGlobalData.Instance.CurrentLevelDesc.LevelID,
			                                  m_nextFloorIndexToLoad,
			                                  player.CurrentRoomIndex,
											  (int)spentCurrencyAmount,
			                                  playStyle,
			                                  m_gameMode, 
			                                  (int)player.BaseStats.HP,
			                                  playerScore);
		}

		/// <summary>
		/// Sends ResumeGame before StopRevive restores time, then revives the character through 3C
		/// and reports revive use to the progression monitor.
		/// </summary>
		public void RevivePlayer()
		{
			SetSignal(GameSignals.ResumeGame);

			StopRevive();
			m_3C.RevivePlayer();

            MightyGlobalData.Instance.ProgressionMonitor.NotifyProgression(TrackedProgressionValue.ReviveUsed, null, true);
		}

		/// <summary>
		/// Clears the back-button callback while paused, so pressing back does not reopen the pause
		/// screen; StopPauseScreen restores it.
		/// </summary>
		public void StartPauseScreen()
		{
			SetSignal(GameSignals.PauseGame);

			m_UI.StartPause();
			PauseGame();

			MainProcess.Instance.AndroidBackButton.Callback = null;
		}

		/// <summary>
		/// Mirror of StartPauseScreen in reverse order: signal, UI, time, then the back-button
		/// callback.
		/// </summary>
		public void StopPauseScreen()
		{
			SetSignal(GameSignals.ResumeGame);
			m_UI.ShowGameUI();
			ResumeGame();

			MainProcess.Instance.AndroidBackButton.Callback = new AndroidBackButtonCallback(StartPauseScreen);
		}

		#endregion

		public MightyRoom GetRoom(int roomIndex)
		{
			return m_currentLevel.GetRoomByIndex(roomIndex);
		}

		#region Tracking
		/// <summary>
		/// Counters for one floor; the Track methods fill them and they are read by the floor-end
		/// events. AttackCombo holds four entries once ResetTrackCombo has run.
		/// </summary>
		private struct FloorEndTracker
		{
			public float StartingHP;
			public int ChestOpened;
			public int ChestAvailable;
			public int EnemiesKilled;
			public int EnemiesMax;
			public int PropsDestroyed;
			public int PropsMax;
			public int Rolls;
			public int[] AttackCombo;
		}

		/// <summary>
		/// Groups frames into samples of at least one second of unscaled time and buckets each
		/// sample's frame rate into whole numbers 0 to 30 for the median, while keeping the exact
		/// min, max and running total.
		/// </summary>
		private class FloorFramerateTracker
		{
			private const float SAMPLE_DURATION = 1.0f; // In seconds

			float minFramerate = float.MaxValue;
			float maxFramerate = 0f;
			float totalFramerate = 0f;
			int totalSamples = 0;
			
			// Poor man's container for lists of samples per framerate
			int[] samplesPerFramerate = new int[31];

			public float MinFramerate { get { return minFramerate; } }
			public float MaxFramerate { get { return maxFramerate; } }
			/// <summary>
			/// Mean of the sample rates; with no samples the division is 0 by 0, giving NaN.
			/// </summary>
			public float AvgFramerate { get { return totalFramerate / totalSamples; } }
			/// <summary>
			/// Walks the buckets until the running count reaches half of totalSamples (integer
			/// division). For example, with 5 samples in bucket 20 (2), 25 (1) and 30 (2), the
			/// target is 2 and bucket 20 is returned. With no samples the target is 0 and 0 is
			/// returned.
			/// </summary>
			public float MedFramerate
			{
				get
				{
					int halfSamples = 0;
					for (int i = 0; i < samplesPerFramerate.Length; ++i)
					{
						halfSamples += samplesPerFramerate[i];
						if (halfSamples >= (totalSamples / 2))
						{
							return i;
						}
					}
					return -1f;
				}
			}

			float currentSampleDuration = 0f;
			int currentSampleFrameCount = 0;
			
			/// <summary>
			/// Clears the partial sample as well as the finished ones, so the next sample starts on
			/// a fresh one-second window.
			/// </summary>
			public void Reset()
			{
				currentSampleDuration = 0f;
				currentSampleFrameCount = 0;
				
				for(int i = 0; i < samplesPerFramerate.Length; ++i)
				{
					samplesPerFramerate[i] = 0;
				}
				
				minFramerate = float.MaxValue;
				maxFramerate = 0f;
				totalFramerate = 0f;
				totalSamples = 0;
			}
			
			/// <summary>
			/// Called once per frame from Update, including while paused.
			/// </summary>
			public void OnUpdate()
			{
				currentSampleFrameCount += 1;
				currentSampleDuration += Time.unscaledDeltaTime; // Used because make timescale 0 (retry/level up/level end) messes up the tracking discriminately per platform
				
				if(currentSampleDuration >= SAMPLE_DURATION)
				{
					// For example, 58 frames over 1.02 seconds gives about 56.9.
					float framerate = ((float)currentSampleFrameCount) / currentSampleDuration;
					// Whole-number bucket capped at 30, so 56.9 goes into bucket 30 and 29.7 into
					// bucket 29; the min, max and total keep the unrounded value.
					int key = System.Math.Min(samplesPerFramerate.Length - 1, (int)framerate);
					samplesPerFramerate[key]++;

					minFramerate = System.Math.Min(minFramerate, framerate);
					maxFramerate = System.Math.Max(maxFramerate, framerate);
					
					totalFramerate += framerate;
					totalSamples += 1;
					
					currentSampleDuration = 0f;
					currentSampleFrameCount = 0;
				}
			}
		}
		
		/// <summary>
		/// Damage totals per source kind, rounded up per hit by TrackDamage.
		/// </summary>
		private struct FloorDamageTracker
		{
			public int PlayerDamageAttacks;
			public int PlayerDamageSkills;
			public int SummonDamage;
			public int EnemyDamageBase;
			public int EnemyDamageBoss;
		}

		public void TrackEnemyKilled() { m_floorEndTracker.EnemiesKilled++; }
		/// <summary>
		/// Only chests and destructibles are counted; other prop types leave the tracker unchanged.
		/// </summary>
		public void TrackPropsDestroyed(RewardingProp.RewardingPropType propsType)
		{
			switch(propsType)
			{
				case RewardingProp.RewardingPropType.Chest: m_floorEndTracker.ChestOpened++; break;
				case RewardingProp.RewardingPropType.Destructible: m_floorEndTracker.PropsDestroyed++; break;
			}
		}
		/// <summary>
		/// Reads the dungeon's element counts for the current floor; the dictionary needs entries
		/// for chests, enemies, mimics and destructibles, or the indexer throws.
		/// </summary>
		private void TrackEntitiesCount()
		{
			IDictionary<GameplayElementType, uint> elementsCount = m_currentLevel.Dungeon.GetElementCount(m_currentLevel.CurrentFloorIndex);
			m_floorEndTracker.ChestAvailable = (int)elementsCount[GameplayElementType.Chest];
			// Mimics count as enemies, so 6 enemies and 1 mimic give an EnemiesMax of 7.
			m_floorEndTracker.EnemiesMax = (int)(elementsCount[GameplayElementType.Enemy] + elementsCount[GameplayElementType.Mimic]);
			m_floorEndTracker.PropsMax = (int)elementsCount[GameplayElementType.Destructible];
		}
		/// <summary>
		/// comboIndex must be 0 to 3, and ResetTrackCombo must have run since the last tracker
		/// reset, otherwise the array is null.
		/// </summary>
		public void TrackCombo(int comboIndex) { m_floorEndTracker.AttackCombo[comboIndex]++; }
		public void TrackRoll() { m_floorEndTracker.Rolls++; }

		/// <summary>
		/// Both trackers are replaced by default structs, zeroing every counter and leaving
		/// AttackCombo null.
		/// </summary>
		private void ResetFloorEndTrackingValues()
		{
			m_floorDamageTracker = new FloorDamageTracker();
			m_floorEndTracker = new FloorEndTracker();
		}
		/// <summary>
		/// Stores current HP over base HP at floor start, reported at floor end as StartingHP.
		/// </summary>
		private void TrackStartingHp()
		{
			HumanGamePlayer player = WelroLorEntitiesManager.Instance.HumanPlayer;
			float playerHealth = player.CurrentStats.HP / player.BaseStats.HP;
			m_floorEndTracker.StartingHP = playerHealth;
		}
		
		/// <summary>
		/// Run after each floor load and at ManualStart, so the combo array, starting HP and
		/// element maxima match the floor just loaded.
		/// </summary>
		private void TrackFloorLoaded()
		{
			ResetTrackCombo();
			TrackStartingHp();
			TrackEntitiesCount();
		}
		
		private void ResetTrackCombo() { m_floorEndTracker.AttackCombo = new int[4]; }

		/// <summary>
		/// Adds damage to the bucket for its source; Player damage is split into skills and basic
		/// attacks, and other source types are not counted.
		/// </summary>
		public void TrackDamage(MightyActionTrackingMarkers actionTrackingMarkers, float damage)
		{
			// Rounded up, so 12.1 damage counts as 13.
			int roundedDamage = Mathf.CeilToInt(damage);
			switch(actionTrackingMarkers.SourceType)
			{
				case MightyActionTrackingSourceType.BaseEnemy: m_floorDamageTracker.EnemyDamageBase += roundedDamage; break;
				case MightyActionTrackingSourceType.Boss: m_floorDamageTracker.EnemyDamageBoss += roundedDamage; break;
				case MightyActionTrackingSourceType.Summon: m_floorDamageTracker.SummonDamage += roundedDamage; break;
				case MightyActionTrackingSourceType.Player:
					if(actionTrackingMarkers.IsSkill)
					{
						m_floorDamageTracker.PlayerDamageSkills += roundedDamage;
					}
					else
					{
						m_floorDamageTracker.PlayerDamageAttacks += roundedDamage;
					}
				break;
			}
		}
		
		/// <summary>
		/// Zeroes each damage counter in place, the same result as assigning a new
		/// FloorDamageTracker.
		/// </summary>
		private void ResetFloorDamageTracker()
		{
			m_floorDamageTracker.EnemyDamageBase = 0;
			m_floorDamageTracker.EnemyDamageBoss = 0;
			m_floorDamageTracker.SummonDamage = 0;
			m_floorDamageTracker.PlayerDamageAttacks = 0;
			m_floorDamageTracker.PlayerDamageSkills = 0;
		}

        /// <summary>
        /// Submits data for gameplay bloomberg reports
        /// </summary>
        /// <param name="customData">The custom data.</param>
        /// <param name="customFilePaths">The custom file paths.</param>
        /// <param name="customFileData">The custom file data.</param>
        private void OnBloombergReportSent( System.Collections.Generic.Dictionary<string, string> customData, System.Collections.Generic.Dictionary<string, string> customFilePaths, System.Collections.Generic.Dictionary<string, byte[]> customFileData )
        {
            var player = WelroLorEntitiesManager.Instance.HumanPlayer;

            Gear mainWeapon = player.EquipmentComponent.GearEquipment[ GearSlot.MainHand];
            GearPlaystyle  playStyle = GearSystemData.GetPlaystyleFromGearType( mainWeapon.EquipmentType );

            // Dictionary.Add throws on a key that is already present, so these keys must not
            // already be in customData when the handler runs.
            customData.Add( "QuestId", m_currentLevel.QuestId );
            customData.Add( "PlayStyle", playStyle.ToString() );
			customData.Add( "GameMode", m_gameMode.ToString() );
			customData.Add( "FloorIndex", m_currentLevel.CurrentFloorIndex.ToString() );
            customData.Add("PresetVariation", m_currentLevel.PresetVariation.name);

            customData.Add( "PlayerPos", player.transform.position.ToString() );
			// Written as current HP, a slash, then base HP.
			customData.Add( "PlayerHP", player.CurrentStats.HP + "/" + player.BaseStats.HP );
        }
        #endregion
    }
}

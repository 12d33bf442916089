/*
 * Boots the game and owns scene switching. Awake sets device options, caches the LoadScene and
 * AndroidBackButton components, records the active scene, prepares the gameplay-to-menu fade and
 * starts Facebook. Start then starts shared audio and global data and, only when the active scene
 * is this object's own scene, loads Login after one second. LoadStartingScene later picks Menu, or
 * Loading for a first tutorial run, and every switch goes through LoadScene, which keeps
 * m_currentScene. Pause, unpause and quit callbacks are kept in lists and fired from Unity's
 * application events.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using Rendavio;

using System.Collections.Generic;
using Facebook.Unity;

namespace WelroLor
{
    [RequireComponent(typeof(LoadScene))]
    [RequireComponent( typeof(AndroidBackButton))]
    public class MainProcess : SingletonMonoBehaviour<MainProcess>
    {
        #region Properties
        public SharedAudio SharedAudio { get { return m_sharedAudio; } }

        public AndroidBackButton AndroidBackButton { get { return m_androidBackButton; } }

        public ScenesIndex CurrentSceneIndex { get { return m_currentScene; } }

        public ServerTimeProvider ServerTimeProvider { get { return m_serverTimeProvider; } }

        /// <summary>
        /// LoadSilentLoginScene sets this true on the boot scene, and so does every LoadScene call
        /// that actually starts a load. It stays false when play began in another scene, and Start
        /// then starts that scene's menu or game singleton by hand.
        /// </summary>
        public bool IsNormalFlow { get; private set; }
        #endregion Properties

        #region Members
        [SerializeField]
        private Camera m_mainProcessCamera;

        [SerializeField]
        private SharedAudio m_sharedAudio;

        [SerializeField]
        private ScenesIndex m_startingScene = ScenesIndex.None;

        private LoadScene m_sceneLoader;
		/// <summary>
		/// Built once in Awake and passed as the loaded-scene watcher for the first loads, so the
		/// boot camera is switched off when the next scene has loaded.
		/// </summary>
		private OnSceneLoaded m_disableCamera;

		private ScenesIndex m_currentScene = ScenesIndex.None;
        
        private AndroidBackButton m_androidBackButton;

        private List<ApplicationPauseDelegate> m_applicationPauseWatchers;

        private List<ApplicationQuitDelegate> m_applicationQuitWatchers;

        /// <summary>
        /// Unlike the pause and quit lists, this one is created at construction, and
        /// RegisterApplicationUnpaused keeps duplicates out of it.
        /// </summary>
        private List<System.Action> m_applicationUnpausedWatchers = new List<System.Action>();

        /// <summary>
        /// Public hook that Awake points at the local handler, which initializes the server time
        /// provider; other code can invoke it or replace it.
        /// </summary>
        public System.Action NoticeOnlineInitializationComplete;

        private ServerTimeProvider m_serverTimeProvider;

        private FadeData m_gameplayToMenuFadeData;
        #endregion Members

        /// <summary>
        /// Unity constructs MonoBehaviours itself; this only seeds IsNormalFlow before Awake runs.
        /// </summary>
        public MainProcess() : base()
		{
            IsNormalFlow = false;
		}

        protected override void Awake()
        {
            // Do all the basics that don't need a level to be set.
            base.Awake();

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            Input.gyro.enabled = false;
            Input.multiTouchEnabled = false;

            m_sceneLoader = GetComponent<LoadScene>();
            m_androidBackButton = GetComponent<AndroidBackButton>();

            // The active scene's build index is cast straight to ScenesIndex, so the enum values
            // must match the scene order in the build settings.
            m_currentScene = (ScenesIndex)SceneManager.GetActiveScene().buildIndex;
			m_disableCamera = new OnSceneLoaded(DisableCamera);

			m_applicationPauseWatchers = new List<ApplicationPauseDelegate>();
            m_applicationQuitWatchers = new List<ApplicationQuitDelegate>();

			// Case where this is not the startup scene
			if (m_currentScene != (ScenesIndex)gameObject.scene.buildIndex)
            {
				// The active scene is not the one holding this object, so play did not start from
				// the boot scene and its camera is switched off at once.
				DisableCamera();
			}

            m_gameplayToMenuFadeData = new FadeData(  0.3f, 1.0f, 0.3f, 
                                                fromDark: null, 
                                                onFreezeStart: new FadeCallback(OnGameplayToMenuFreezeStart),
                                                onFreezeWatch: null,
                                                onFadeEnd: null
                                                );
            // The freeze is ended manually, by the SkipFreeze call in the watcher that
            // OnGameplayToMenuFreezeStart passes to LoadScene once the menu has loaded.
            m_gameplayToMenuFadeData.manualFreezeSkip = true;

            // Initialize FB
            if (!FB.IsInitialized)
            {
                // On the first run the SDK is initialized with an empty callback; if it is already
                // initialized, an app activation is reported instead.
                FB.Init(FacebookInitCallback);
            }
            else
            {
                FB.ActivateApp();
            }

            RedirectIOSLogs();

            this.NoticeOnlineInitializationComplete = this.NoticeOnlineInitializationComplete_Local;

            this.m_serverTimeProvider = new ServerTimeProvider();
        }

		private void Start()
		{
            // Audio and global data are started explicitly here, before any scene load is queued.
            SharedAudio.ManualStart();
            SingletonMonoBehaviour<MightyGlobalData>.Instance.ManualStart();

            // This call sets IsNormalFlow, so it must run before the check below.
            LoadSilentLoginScene();

            // Let the scene handle its starting logic in the normal flow.
            if (this.IsNormalFlow)
            {
                return;
            }

            // The menu system takes precedence if both the menu and the game singletons exist.
            if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.ManualStart();
            }
            else if (SingletonMonoBehaviour<MightyBaseGame>.IsCreated())
            {
                SingletonMonoBehaviour<MightyBaseGame>.Instance.ManualStart();
            }
		}

        private void LoadSilentLoginScene()
        {
            // Same boot-scene test as in Awake; outside the boot scene no Login load is queued.
            if (m_currentScene != (ScenesIndex)gameObject.scene.buildIndex)
            {
                IsNormalFlow = false;
                return;
            }

            IsNormalFlow = true;

            // Login loads after the one-second wait in LoadSceneCoroutine, with m_disableCamera as
            // its watcher.
            m_startingScene = ScenesIndex.Login;
            StartCoroutine(LoadSceneCoroutine());
        }

        /// <summary>
        /// The default target is Menu. It switches to Loading only when tutorials are allowed, the
        /// manager is not shut down and FirstDungeon is not complete.
        /// </summary>
        public void LoadStartingScene()
		{
            m_startingScene = ScenesIndex.Menu;

			var tutorialManager = SingletonMonoBehaviour<MightyTutorialManager>.Instance;
			if (tutorialManager.AreTutorialsAllowed())
			{
				if (tutorialManager.ShouldBeShutdown())
				{
					// Shutting down only deactivates the tutorial manager's object, and the Menu
					// load still goes ahead.
					tutorialManager.gameObject.SetActive(false);
				}
				else
				{
					tutorialManager.Initialize();

					if (!tutorialManager.IsTutorialCompleted(TutorialPrimary.FirstDungeon))
					{
						var tutosData = SingletonMonoBehaviour<MightyTutorialManager>.Instance.TutorialsData;
						var firstDungeon = tutosData.Primary_FirstDungeon;
						// Describes the first dungeon's quest as a Tutorial-mode level at NORMAL
						// difficulty with matching potion data, and stores it with SetLevelToLoad.
						var levelDescriptionData = new LevelDescriptionData(firstDungeon.Castle.CastleId, firstDungeon.QuestIndex, GameModes.Tutorial, HealPotionData.GetPotionData(GameModes.Tutorial, StoryCastleDifficulty.NORMAL), StoryCastleDifficulty.NORMAL);

						var quest = firstDungeon.Castle.GetQuest(firstDungeon.QuestIndex);
						var mightyGlobal = SingletonMonoBehaviour<MightyGlobalData>.Instance;
						var fancyFade = new FancyFadeData(0f, 0f, 0f);
						// The zero durations request the fancy fade already faded, showing the
						// quest's name and description.
						mightyGlobal.FancyFade.RequestInstantFaded(fancyFade, quest.NameLocalizationId, quest.DescriptionLocalizationId);
						mightyGlobal.SetLevelToLoad(levelDescriptionData, null);

						m_startingScene = ScenesIndex.Loading;

						//  First tracking
						MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.LoadingStart, MightyTutorialTracking.TutorialStepType.Forced);
					}
				}
			}

            StartCoroutine(LoadSceneCoroutine());
        }

        private IEnumerator LoadSceneCoroutine()
        {
            // m_startingScene is read after the wait, so a change to it during that second decides
            // which scene loads.
            yield return new WaitForSeconds(1.0f);
            SingletonMonoBehaviour<MainProcess>.Instance.LoadScene(m_startingScene, null, null, m_disableCamera);
		}

		public void DisableCamera()
		{
			m_mainProcessCamera.gameObject.SetActive(false);
		}

        public void LoadScene(ScenesIndex sceneToLoad, Text progressionText, Text progressionLabel = null, OnSceneLoaded onSceneLoadedWatcher = null)
        {
            // A request for the current scene is ignored, and IsNormalFlow is left as it was.
            if (m_currentScene == sceneToLoad)
            {
                return;
            }

            IsNormalFlow = true;

            m_sceneLoader.StartLoadScene((int)sceneToLoad, (int)m_currentScene, progressionText, progressionLabel, onSceneLoadedWatcher);

            // m_currentScene changes as soon as the load starts, not when it ends, so a repeat
            // request for the same target in between is ignored.
            m_currentScene = sceneToLoad;
        }

        private void NoticeOnlineInitializationComplete_Local()
        {
            m_serverTimeProvider.Initialize();
        }

        private void FacebookInitCallback()
        {
        }

        /// <summary>
        /// Runs at the fade's freeze point. It turns fog off, sets time scale back to 1 and loads
        /// Menu; once Menu has loaded, the watcher ends the freeze and unloads the gameplay preset,
        /// the quest and unused assets.
        /// </summary>
        private void OnGameplayToMenuFreezeStart()
        {
            RenderSettings.fog = false;
            Time.timeScale = 1.0f;

            LoadScene(   ScenesIndex.Menu, 
                                    progressionText: null, 
                                    progressionLabel: null, 
                                    onSceneLoadedWatcher: () => 
                                    {
                                        var mightyGlobal = SingletonMonoBehaviour<MightyGlobalData>.Instance;
                                        mightyGlobal.FadeOverlay.SkipFreeze();

                                        MightyAssetBundleManager.Instance.UnloadCurrentPresetVariation();
                                        mightyGlobal.CurrentLevelDesc.UnloadQuest();
                                        Resources.UnloadUnusedAssets();
                                    }
                                    );
        }

        public void StartTransitionGameplayToMenu()
        {
            SingletonMonoBehaviour<MightyGlobalData>.Instance.FadeOverlay.StartFade(m_gameplayToMenuFadeData);
        }

        /// <summary>
        /// Pause and quit registrations allow duplicates and have no unregister, so a watcher added
        /// twice is called twice.
        /// </summary>
        public void RegisterApplicationPauseWatcher(ApplicationPauseDelegate watcher)
        {
            m_applicationPauseWatchers.Add(watcher);
        }

        public void RegisterApplicationQuitWatcher(ApplicationQuitDelegate watcher)
        {
            m_applicationQuitWatchers.Add(watcher);
        }

        public void RegisterApplicationUnpaused(System.Action unpauseAction)
        {
            // A duplicate action is ignored, so each action runs once per unpause.
            if (!m_applicationUnpausedWatchers.Contains(unpauseAction))
            {
                m_applicationUnpausedWatchers.Add(unpauseAction);
            }
        }

        public void UnregisterApplicationUnpaused(System.Action unpauseAction)
        {
            if (m_applicationUnpausedWatchers.Contains(unpauseAction))
            {
                m_applicationUnpausedWatchers.Remove(unpauseAction);
            }
            else
            {
                // Removing an action that was never registered trips a debug assertion; where
                // System.Diagnostics.Debug calls are compiled out, it is silently ignored.
                System.Diagnostics.Debug.Assert(false);
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {
        }

        /// <summary>
        /// pauseStatus false means resuming and runs the unpause watchers; true runs the pause
        /// watchers.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                // Watchers must not register or unregister during these loops, because changing a
                // List while foreach walks it throws InvalidOperationException.
                foreach (System.Action unpauseAction in m_applicationUnpausedWatchers)
                {
                    unpauseAction();
                }
            }
            else
            {
                foreach (ApplicationPauseDelegate pauseDelegate in m_applicationPauseWatchers)
                {
                    pauseDelegate();
                }
            }
        }

        private void OnApplicationQuit()
        {
            foreach (ApplicationQuitDelegate quitDelegate in m_applicationQuitWatchers)
            {
                quitDelegate();
            }
        }

        private void RedirectIOSLogs()
        {
        }
    }
}

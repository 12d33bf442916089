/*
 * Game entry point for the tutorial. On Awake it resets the player profile to tutorial data and
 * saves it, queues the first tutorial dungeon in Tutorial mode at NORMAL difficulty and unlocks
 * its castle, all before base.Awake runs. Fade callbacks then drive the flow: the first load's
 * fade-out reports a milestone and goes straight to the initial floor intro, and later floor loads
 * report a milestone before the floor intro. Typed accessors cast the shared UI and game-mode
 * objects to their tutorial types.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class MightyTutorialGame : MightyBaseGame
    {
        #region Private attributes

        #region Tutorial part

        [Header("Tutorial params")]
        [SerializeField] private GameObject m_tutorialProfileData;

        /// <summary>
        /// Created with this object and shared through TutorialWatcherComponent;
        /// StartTutorialIntroduction and StartFloor each report one milestone to it.
        /// </summary>
        private MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();
        public MightyTutorialWatcherComponent TutorialWatcherComponent { get { return m_tutorialWatcherComponent; } }

        #endregion

        #endregion

        #region Instantiation

        /// <summary>
        /// Order matters here. The profile is reset before the tutorial flag is set and saved, and
        /// the level to load and the castle unlock are set before base.Awake, which runs last.
        /// </summary>
        protected override void Awake()
        {
            MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.LoadingEnd, MightyTutorialTracking.TutorialStepType.Forced);

            var mightyBaseGame = SingletonMonoBehaviour<MightyBaseGame>.Instance;
            var mightyCardData = SingletonMonoBehaviour<MightyCardData>.Instance;

            var mightyTutoManager = SingletonMonoBehaviour<MightyTutorialManager>.Instance;
            mightyTutoManager.StartPrimaryTutorial(false);

            var mightyGlobalData = SingletonMonoBehaviour<MightyGlobalData>.Instance;
            // Replaces the current profile with one built from m_tutorialProfileData;
            // playerProfile is read after this, so it refers to the reset profile.
            mightyGlobalData.ResetPlayerProfile(m_tutorialProfileData);

            var playerProfile = mightyGlobalData.PlayerProfile;

            playerProfile.TutorialProgression.m_areTutorialsAllowed = true;
            SingletonMonoBehaviour<SaveManager>.Instance.Save(playerProfile, true);

            var tutorialData = mightyTutoManager.TutorialsData;
            // Loads the first tutorial dungeon's castle id and quest index in Tutorial mode at
            // NORMAL difficulty, with heal potion data looked up for that same mode and
            // difficulty.
            mightyGlobalData.SetLevelToLoad(
                new LevelDescriptionData(tutorialData.Primary_FirstDungeon.Castle.CastleId,
                    tutorialData.Primary_FirstDungeon.QuestIndex, GameModes.Tutorial,
                    HealPotionData.GetPotionData(GameModes.Tutorial, StoryCastleDifficulty.NORMAL), StoryCastleDifficulty.NORMAL),
                null);

            playerProfile.UnlockStoryCastle(tutorialData.Primary_FirstDungeon.Castle);

            base.Awake();
        }

        protected override void InitializeFadeData()
        {
            base.InitializeFadeData();

            // Assigned after base.InitializeFadeData, so these callbacks replace whatever the base
            // set for the initial-load and floor-load fades.
            m_initialLoadFadeData.startFadeOutCallback = StartTutorialIntroduction;
            m_loadFloorFadeData.startFadeOutCallback = StartFloor;
        }

        #endregion


        /// <summary>
        /// Only clears the inherited m_isPaused flag; PauseGame_Custom below only sets it.
        /// </summary>
        public void ResumeGame_Custom()
        {
            m_isPaused = false;
        }

        public void PauseGame_Custom()
        {
            m_isPaused = true;
        }




        /// <summary>
        /// Reports a milestone and then ends the introduction at once, so this path starts the
        /// initial floor intro without waiting for the introduction button.
        /// </summary>
        public void StartTutorialIntroduction()
        {
            TutorialWatcherComponent.OnTutorialMilestoneReached();

            StopTutorialIntroduction();
        }

        public void StartFloor()
        {
            TutorialWatcherComponent.OnTutorialMilestoneReached();

            StartFloorIntro();
        }

        /// <summary>
        /// Also called by MightyTutorialUIManager when the introduction button is pressed.
        /// </summary>
        public void StopTutorialIntroduction()
        {
            StartInitialFloorIntro();
        }

        public void RefreshSkillButtons()
        {
            MightyTutorialUIManager.RefreshSkillButtons();
        }


        public MightyTutorialUIManager MightyTutorialUIManager
        {
            // The as cast yields null when m_UI is not a MightyTutorialUIManager.
            get { return m_UI as MightyTutorialUIManager; }
        }

        public TutorialModeLogic TutorialModeLogic
        {
            // The as cast yields null when GameModeFSM is not a TutorialModeLogic.
            get { return GameModeFSM as TutorialModeLogic; }
        }
    }
}

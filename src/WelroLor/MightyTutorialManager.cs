/*
 * Singleton that owns the tutorial UI elements and decides which tutorial runs. On Awake it loads
 * the tutorial data asset from Resources and instantiates an input layer, a pool of overlay
 * buttons and a contextual message, all parented to itself. A new primary tutorial instance is
 * created on each start, in the order given by the player's saved progression. Secondary tutorials
 * are instantiated for unfinished ids and kept in a dictionary until completed. The current
 * tutorial lives in m_tutorial and is updated from Update. Completing it writes the progression
 * into the player profile and saves the profile.
 */
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public sealed class MightyTutorialManager : SingletonMonoBehaviour<MightyTutorialManager>
	{
		public const string TUTORIALS_DATA_FILE_NAME = "TutorialsData";
		public const string TUTORIALS_DATA_RESOURCES_PATH = "Tutorials/";
		/// <summary>
		/// Format for the asset's editor path. With the two constants above it gives
		/// "Assets/Resources/Tutorials/TutorialsData.asset".
		/// </summary>
		public const string TUTORIALS_DATA_FULL_PATH = "Assets/Resources/{0}{1}.asset";
		private const int TUTORIAL_BUTTON_COUNT = 5;

		private MightyTutorialsData m_tutorialsData;
		private MightyTutorialInputLayer m_tutorialInputLayer;

		/// <summary>
		/// Button pool: GetTutorialButton moves a button from available to active, and
		/// ReleaseTutorialButtons moves all active buttons back.
		/// </summary>
		private List<MightyTutorialButton> m_tutorialButtonAvailables;
		private List<MightyTutorialButton> m_tutorialButtonActives;
		private MightyTutorialContextualMessage m_tutorialContextualMessage;

		private Dictionary<int, MightyTutorial> m_secondaryTutorials = new Dictionary<int, MightyTutorial>(1);
		private MightyTutorial m_tutorial;
		/// <summary>
		/// True only while StartPrimaryTutorial or TryStartSecondaryTutorial is searching. During
		/// that window the IsXRunning queries report true.
		/// </summary>
		private bool m_isLookingForTutorial;

        public MightyTutorialsData TutorialsData
        {
            get { return m_tutorialsData; }
        }

        public MightyTutorialInputLayer TutorialInputLayer
        {
            get { return m_tutorialInputLayer; }
        }

        public MightyTutorialButton TutorialButton
        {
            get
            {
                // Peeks at the first pooled button without removing it from the pool, unlike
                // GetTutorialButton. The list indexer throws if the pool is empty.
                return m_tutorialButtonAvailables [0];
            }
        }

        public MightyTutorialContextualMessage TutorialContextualMessage
        {
            get { return m_tutorialContextualMessage; }
        }

        private void InitializeTutorialsData()
		{
			// The path is relative to a Resources folder, "Tutorials/TutorialsData". Every later
			// step dereferences m_tutorialsData.Common, so the asset must load.
			m_tutorialsData = Resources.Load<MightyTutorialsData>(TUTORIALS_DATA_RESOURCES_PATH + TUTORIALS_DATA_FILE_NAME);

            //InputLayer
            GameObject prefabTutorialInputLayerInstance = Instantiate(m_tutorialsData.Common.TutorialInputLayerPrefab) as GameObject;
            m_tutorialInputLayer = prefabTutorialInputLayerInstance.GetComponent<MightyTutorialInputLayer>();
            m_tutorialInputLayer.transform.SetParent(transform, false);

            //TutorialButton
            CreateTutorialButtons(TUTORIAL_BUTTON_COUNT);

            //ContextualMessage
            GameObject prefabTutorialContextualMessageInstance = Instantiate(m_tutorialsData.Common.TutorialContextualMessagePrefab) as GameObject;
            m_tutorialContextualMessage = prefabTutorialContextualMessageInstance.GetComponent<MightyTutorialContextualMessage>();
            m_tutorialContextualMessage.transform.SetParent(transform, false);
        }

        private void CreateTutorialButtons(int count)
        {
            m_tutorialButtonAvailables = new List<MightyTutorialButton>(count);
            m_tutorialButtonActives = new List<MightyTutorialButton>(count);
            AddTutorialButtons(count);
        }

        private void AddTutorialButtons(int count)
        {
            // Creates buttons from the prefab, parents each one to the manager and adds it to the
            // available pool.
            for (int i = 0; i < TUTORIAL_BUTTON_COUNT; ++i)
            {
                GameObject prefabTutorialButtonInstance = Instantiate(m_tutorialsData.Common.TutorialButtonPrefab) as GameObject;
                MightyTutorialButton tutorialButton = prefabTutorialButtonInstance.GetComponent<MightyTutorialButton>();
                tutorialButton.transform.SetParent(transform, false);
                m_tutorialButtonAvailables.Add(tutorialButton);
            }
        }

        /// <summary>
        /// Takes the last available button, so the RemoveAt at the end of the list shifts nothing.
        /// When the pool is empty, it first adds buttons and then takes index 0, which is what
        /// availableTutorialButtonCount equals in that case.
        /// </summary>
        public MightyTutorialButton GetTutorialButton()
        {
            int availableTutorialButtonCount = m_tutorialButtonAvailables.Count;
            if (availableTutorialButtonCount > 0)
            {
                return GetTutorialButton(availableTutorialButtonCount - 1);
            }

            AddTutorialButtons(1);
            return GetTutorialButton(availableTutorialButtonCount);
        }

        private MightyTutorialButton GetTutorialButton(int tutorialButtonIndex)
        {
            MightyTutorialButton tutorialButton = m_tutorialButtonAvailables[tutorialButtonIndex];
            m_tutorialButtonAvailables.RemoveAt(tutorialButtonIndex);
            m_tutorialButtonActives.Add(tutorialButton);
            return tutorialButton;
        }

        /// <summary>
        /// Walks backward so that RemoveAt(i) does not shift entries still to be visited. Each
        /// button is deactivated, reparented under the manager with stretch anchors and given fresh
        /// handlers before it returns to the pool.
        /// </summary>
        public void ReleaseTutorialButtons()
        {
            int tutorialButtonCount = m_tutorialButtonActives.Count;
            for (int i = tutorialButtonCount - 1; i >= 0 ; --i)
            {
                MightyTutorialButton tutorialButton = m_tutorialButtonActives[i];
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ResetEventHandlers();
                m_tutorialButtonActives.RemoveAt(i);
                m_tutorialButtonAvailables.Add(tutorialButton);
            }
        }

        public void ReleaseTutorialElements()
        {
            ReleaseTutorialButtons();
            m_tutorialContextualMessage.Detach();
            m_tutorialInputLayer.Detach();
        }

        public bool IsLookingForTutorial
        {
            get { return m_isLookingForTutorial; }
        }

		protected override void Awake()
		{
			base.Awake();

			InitializeTutorialsData();
		}

        public void Initialize()
        {
            InstantiateSecondaryTutorials();
        }

        /// <summary>
        /// Creates an instance for each secondary id still unfinished and stores it under the id's
        /// int value. Completed ids are never created, so TryStartSecondaryTutorial cannot pick
        /// them. Dictionary.Add throws on a key already present.
        /// </summary>
        private void InstantiateSecondaryTutorials()
        {
            var progression = GetPlayerTutorialProgression();
            for (int tutorialId = 0; tutorialId < 1; ++tutorialId )
            {
                TutorialSecondary secondaryTutorialId = (TutorialSecondary)tutorialId;
                if (!progression.IsTutorialCompleted(secondaryTutorialId))
                {
                    m_secondaryTutorials.Add(tutorialId, InstantiateTutorial(secondaryTutorialId));
                }
            }
        }

        /// <summary>
        /// Maps each primary id to its subclass. Ids without a case give null, including
        /// TutorialPrimary.Count, which the progression returns once all primary tutorials are
        /// done.
        /// </summary>
        private MightyTutorial InstantiateTutorial(TutorialPrimary tutorialId, bool shouldSkipSceneInitilizationWaiting)
        {
            switch (tutorialId)
            {
                case TutorialPrimary.FirstDungeon:
                    return new MightyTutorial_FirstDungeon(this, shouldSkipSceneInitilizationWaiting);

                case TutorialPrimary.FirstDungeonRewards:
                    return new MightyTutorial_FirstDungeonRewards(this, shouldSkipSceneInitilizationWaiting);

                case TutorialPrimary.InventoryEquip:
                    return new MightyTutorial_InventoryEquip(this, shouldSkipSceneInitilizationWaiting);

                case TutorialPrimary.SkillEquip:
                    return new MightyTutorial_SkillEquip(this, shouldSkipSceneInitilizationWaiting);

                case TutorialPrimary.DungeonSelection:
                    return new MightyTutorial_DungeonSelection(this, shouldSkipSceneInitilizationWaiting);

                case TutorialPrimary.InventoryUpgrade:
                    return new MightyTutorial_InventoryUpgrade(this, shouldSkipSceneInitilizationWaiting);

                case TutorialPrimary.DailyQuest:
                    return new MightyTutorial_DailyQuest(this, shouldSkipSceneInitilizationWaiting);

                case TutorialPrimary.OpenGachaFree:
                    return new MightyTutorial_OpenGacha_Free(this, shouldSkipSceneInitilizationWaiting);

                case TutorialPrimary.OpenGachaCurrency:
                    return new MightyTutorial_OpenGacha_Currency(this, shouldSkipSceneInitilizationWaiting);

                default:
                    return null;
            }
        }

        private MightyTutorial InstantiateTutorial(TutorialSecondary tutorialId)
        {
            switch (tutorialId)
            {
                case TutorialSecondary.ShortcutEquip:
                    return new MightyTutorial_ShortcutEquip(this, false);

                default:
                    return null;
            }
        }

        /// <summary>
        /// The current tutorial gets its frame update first. The contextual message is updated
        /// every frame, even when no tutorial is current.
        /// </summary>
        private void Update()
        {
            if (m_tutorial != null)
            {
                m_tutorial.ManualUpdate();
            }

            m_tutorialContextualMessage.ManualUpdate();
        }

        /// <summary>
        /// Picks the first unfinished primary id from the progression, builds that tutorial and
        /// starts it only if it reports ready; otherwise m_tutorial is cleared so nothing runs.
        /// Starting also disables the Android back button component. The flag is handed to the new
        /// tutorial's CreateFSM.
        /// </summary>
        public void StartPrimaryTutorial(bool shouldSkipSceneInitilizationWaiting = false)
        {
            m_isLookingForTutorial = true;

            if (m_tutorialsData == null)
            {
                Initialize();
            }

            var progression = GetPlayerTutorialProgression();
            TutorialPrimary nextPrimaryTutorialId = progression.GetNextPrimaryTutorial();
            m_tutorial = InstantiateTutorial(nextPrimaryTutorialId, shouldSkipSceneInitilizationWaiting);

            // InstantiateTutorial returns null for ids outside the switch; such a tutorial is
            // dropped like one that is not ready.
            if (m_tutorial != null && m_tutorial.IsTutorialReady())
            {
                SingletonMonoBehaviour<MainProcess>.Instance.AndroidBackButton.enabled = false;
                m_tutorial.Start();
            }
            else
            {
                m_tutorial = null;
            }

            m_isLookingForTutorial = false;
        }

        /// <summary>
        /// Does nothing while any tutorial is current. Otherwise, each stored secondary tutorial
        /// whose IsTutorialReady returns true is assigned to m_tutorial and started within the same
        /// loop.
        /// </summary>
        public void TryStartSecondaryTutorial()
        {
            if (m_tutorial != null)
            {
                return;
            }
            
            m_isLookingForTutorial = true;

            if (m_tutorialsData == null)
            {
                Initialize();
            }            

            foreach (var tutorialPair in m_secondaryTutorials)
            {
                var tutorial = tutorialPair.Value;
                if (tutorial.IsTutorialReady())
                {
                    SingletonMonoBehaviour<MainProcess>.Instance.AndroidBackButton.enabled = false;
                    m_tutorial = tutorial;
                    m_tutorial.Start();
                }
            }

            m_isLookingForTutorial = false;
        }
        
        /// <summary>
        /// Called through MightyTutorial.CompleteTutorial. It passes true for
        /// shouldSkipSceneInitilizationWaiting, and starts nothing once every primary id is
        /// completed.
        /// </summary>
        public void StartNextTutorial()
        {
            if (!IsPrimaryTutorialCompleted())
            {
                StartPrimaryTutorial(true);
            }
        }

        /// <summary>
        /// The primary-done check reads the saved progression. Once every primary id is completed
        /// this is false, even if a secondary tutorial is current, unless a search is in progress.
        /// </summary>
        public bool IsPrimaryTutorialRunning()
        {
            return m_isLookingForTutorial || (!IsPrimaryTutorialCompleted() && m_tutorial != null);
        }

        /// <summary>
        /// The id-specific checks also require the current tutorial's kind to match, because
        /// primary and secondary ids share small int values: primary 0 and secondary 0 are
        /// different tutorials.
        /// </summary>
        public bool IsPrimaryTutorialRunning(TutorialPrimary tutorialId)
        {
            return m_isLookingForTutorial || (!IsTutorialCompleted(tutorialId) && m_tutorial != null && m_tutorial.IsPrimaryTutorial() && m_tutorial.GetTutorialId() == (int)tutorialId);
        }

        public bool IsSecondaryTutorialRunning(TutorialSecondary tutorialId)
        {
            return m_isLookingForTutorial || (!IsTutorialCompleted(tutorialId) && m_tutorial != null && !m_tutorial.IsPrimaryTutorial() && m_tutorial.GetTutorialId() == (int)tutorialId);
        }

        public bool IsPrimaryTutorialCompleted()
        {
            var progression = GetPlayerTutorialProgression();
            return progression.IsPrimaryTutorialCompleted();
        }

        public bool IsTutorialCompleted(TutorialPrimary tutorialId)
        {
            var progression = GetPlayerTutorialProgression();
            return progression.IsTutorialCompleted(tutorialId);
        }

        public bool IsTutorialCompleted(TutorialSecondary tutorialId)
        {
            var progression = GetPlayerTutorialProgression();
            return progression.IsTutorialCompleted(tutorialId);
        }

        /// <summary>
        /// Requires a current tutorial. m_tutorial is cleared after recording so that later checks
        /// see no running tutorial.
        /// </summary>
        public void CompleteTutorial()
        {
            CompleteTutorial(m_tutorial.IsPrimaryTutorial(), m_tutorial.GetTutorialId());
            m_tutorial = null;
        }

        public void CompleteTutorial(bool isPrimaryTutorial, int tutorialId)
        {
            if (isPrimaryTutorial)
            {
                CompleteTutorial((TutorialPrimary)tutorialId);
            }
            else
            {
                CompleteTutorial((TutorialSecondary)tutorialId);
            }
        }

        public void CompleteTutorial(TutorialPrimary tutorialId)
        {
            var progression = GetPlayerTutorialProgression();
            progression.CompleteTutorial(tutorialId);
            SaveTutorialProgression();
        }

        /// <summary>
        /// Removing the entry keeps TryStartSecondaryTutorial from starting a finished tutorial
        /// again. The progression is updated before saving so the saved profile includes this
        /// completion.
        /// </summary>
        public void CompleteTutorial(TutorialSecondary tutorialId)
        {
            var progression = GetPlayerTutorialProgression();
            progression.CompleteTutorial(tutorialId);
            m_secondaryTutorials.Remove((int)tutorialId);
            SaveTutorialProgression();
        }

        /// <summary>
        /// Marks a pending secondary tutorial as done without running it. This happens only when
        /// the tutorial is stored and is not the one currently running; a running tutorial is left
        /// to complete itself.
        /// </summary>
        public void PrematurelyCompleteTutorial(TutorialSecondary tutorialId)
        {
            int tutorialIdAsInt = (int)tutorialId;
            if (m_secondaryTutorials.ContainsKey(tutorialIdAsInt) && m_tutorial != m_secondaryTutorials[tutorialIdAsInt])
            {
                CompleteTutorial(tutorialId);
            }
        }

        /// <summary>
        /// Flags the whole profile as dirty and saves it through SaveManager.
        /// </summary>
        private void SaveTutorialProgression()
        {
            MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
            profile.IsDirty = true;
            SingletonMonoBehaviour<SaveManager>.Instance.Save(profile);
        }

        /// <summary>
        /// True once every primary and every secondary id is completed. It is also true immediately
        /// when tutorials are disallowed, because the progression then reports everything as
        /// completed.
        /// </summary>
        public bool ShouldBeShutdown()
        {
            var progression = GetPlayerTutorialProgression();
            return progression.IsPrimaryTutorialCompleted() && progression.AreSecondaryTutorialsCompleted();
        }

        public bool AreTutorialsAllowed()
        {
            var progression = GetPlayerTutorialProgression();
            return progression.m_areTutorialsAllowed;
        }

        /// <summary>
        /// Outside the tutorial, every quest is allowed: that is, once primary tutorials are done,
        /// or for any castle other than the first one. Inside it, a quest of the first castle is
        /// allowed only while it is not completed on NORMAL difficulty, so completed quests there
        /// stay locked.
        /// </summary>
        public bool IsStoryQuestAuthorized(string castleId, int questIndex)
        {
            if (IsPrimaryTutorialCompleted() || !IsStoryCastleAffectedByTutorial(castleId))
            {
                return true;
            }

            return !SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsStoryQuestCompleted(castleId, StoryCastleDifficulty.NORMAL, questIndex);
        }

        public bool IsStoryCastleAffectedByTutorial(string castleId)
        {
            StoryData storyData = SingletonMonoBehaviour<MightyGlobalData>.Instance.StoryData;
            // The null and empty checks mean that missing story data or a missing castle list
            // affects no castle.
            return storyData != null && storyData.CastleList != null && storyData.CastleList.Count > 0 && storyData.CastleList[0].CastleId == castleId;
        }

        private MightyPlayerTutorialProgression GetPlayerTutorialProgression()
        {
            return SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.TutorialProgression;
        }
	}
}

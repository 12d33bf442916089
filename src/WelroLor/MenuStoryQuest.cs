/*
 * Singleton controller for the story-quest menus. It holds the chosen castle, difficulty and quest
 * index, and moves between the Hidden, Idle, LevelSelection and QuestBriefing states by showing or
 * hiding the selection canvas, the briefing menu and the difficulty button. The selection menu is
 * fetched in Start, while the briefing menu is supplied through SetMenuQuestBriefing. Opening the
 * briefing pushes a history entry whose callback returns to level selection. It also steps through
 * a fixed set of summon data, with one extra index that means no summon.
 */
using UnityEngine;
using UnityEngine.UI;

using Rendavio;

namespace WelroLor
{
	public class MenuStoryQuest : Rendavio.SingletonMonoBehaviour<MenuStoryQuest>
	{
		#region public properties

		public MenuStoryState State { get { return m_state; } }

		#endregion // public properties

		#region public data members

		[System.NonSerialized]
		public CastleData m_castleData = null;

		[System.NonSerialized]
		public StoryCastleDifficulty m_castleDifficulty;

		/// <summary>
		/// int.MaxValue means no quest is chosen; MenuStoryQuestButton.SelectQuest writes the index
		/// before opening the briefing.
		/// </summary>
		[System.NonSerialized]
		public int m_questIndex = int.MaxValue;

		[System.NonSerialized]
		public int m_summonId = int.MaxValue;

		public SummonData[] m_FakeSummonsData = new SummonData[3];

		/// <summary>
		/// Refreshes each entry, then sets m_summonId to the array length, which is the index where
		/// GetSummonData returns null.
		/// </summary>
		public void CreateFakeSummonsData()
		{
			for (int i = 0; i < m_FakeSummonsData.Length; ++i)
			{
				m_FakeSummonsData[i].RefreshMetascore();
			}

			m_summonId = m_FakeSummonsData.Length;
		}

		public void SetNextSummon()
		{
			// Cycles through Length + 1 values; with 3 entries the sequence is 3 → 0 → 1 → 2 → 3,
			// where 3 means none.
			m_summonId = (m_summonId + 1) % (m_FakeSummonsData.Length + 1);
		}

		public SummonData GetSummonData()
		{
			if(m_summonId < m_FakeSummonsData.Length)
				return m_FakeSummonsData[m_summonId];

			return null;
		}
		#endregion // public data members

		#region protected data members

		protected MenuStoryQuestSelection m_QuestSelectionMenu = null;
		protected MenuStoryQuestBriefing m_QuestBriefingMenu = null;

		#endregion // protected data members

		#region protected methods

		protected void OnSelectionMenuAppeared()
		{
			TutorialWatcherComponent.OnTutorialMilestoneReached();
		}

		protected void OnBriefingMenuAppeared()
		{
			TutorialWatcherComponent.OnTutorialMilestoneReached();
		}

		#endregion // protected methods

		#region private methods

		private void ShowLevelSelection()
		{
			m_QuestSelectionMenu.Show();
		}

		private void HideLevelSelection()
		{
			if (m_QuestSelectionMenu)
				m_QuestSelectionMenu.Hide();
		}

		private void ShowBriefing()
		{
			if (m_QuestBriefingMenu)
				m_QuestBriefingMenu.ShowBriefing();
		}

		private void HideBriefing()
		{
			if (m_QuestBriefingMenu)
				m_QuestBriefingMenu.HideBriefing();
		}

		private void ShowDifficultyButton()
		{
			m_difficultyButtonCanvasGroup.alpha = 1f;
			m_difficultyButtonCanvasGroup.blocksRaycasts = true;
		}

		private void HideDifficultyButton()
		{
			m_difficultyButtonCanvasGroup.alpha = 0f;
			m_difficultyButtonCanvasGroup.blocksRaycasts = false;
		}

		private void SetDifficulty(StoryCastleDifficulty difficulty)
		{
			m_castleDifficulty = difficulty;
			// The label array has one entry per difficulty value, indexed by that value.
			m_difficultyText.text = s_DifficultyLabels[(int) m_castleDifficulty];
			
			// m_castleData is set only while a castle's selection is open (HideStoryQuestMenu
			// clears it), so only then is the selection list refreshed.
			if (m_castleData)
				m_QuestSelectionMenu.Refresh();

			// refresh all castles difficulty
			MenuCastleStory[] castles = SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuCastles;
			for (int i = 0; i < castles.Length; ++i)
			{
				MenuCastleStory castle = castles[i];
				castle.Refresh(m_castleDifficulty);
			}
		}

		#endregion // private methods

		#region Monobehaviours

		/// <summary>
		/// Caches the difficulty label and canvas group found among the button's children, and
		/// creates the history delegate once so the same instance is passed to HistoryPush each
		/// time.
		/// </summary>
		protected override void Awake ()
		{
			base.Awake();
			
			m_difficultyText = m_difficultyButton.GetComponentInChildren<Text>();
			m_difficultyButtonCanvasGroup = m_difficultyButton.GetComponentInChildren<CanvasGroup>();

			m_questBriefingHistoryCallback = HideQuestBriefing;
		}
	
		/// <summary>
		/// Summon data is set up first; the menu then ends in the Hidden state.
		/// </summary>
		void Start ()
		{
			CreateFakeSummonsData();

			GameObject levelSelectionCanvasGO = SingletonMonoBehaviour<MightyMenuSystem>.Instance.LevelSelectionCanvas;
			m_QuestSelectionMenu = levelSelectionCanvasGO.GetComponent<MenuStoryQuestSelection>();

			HideStoryQuestMenu();
		}

		#endregion // Monobehaviours

		public void SetMenuQuestBriefing(MenuStoryQuestBriefing menuStoryQuestBriefing)
		{
			m_QuestBriefingMenu = menuStoryQuestBriefing;
		}

		public void ShowStoryQuestDifficultyButton(StoryCastleDifficulty difficulty = StoryCastleDifficulty.NORMAL)
		{
			ShowDifficultyButton();
			SetDifficulty(difficulty);

			m_state = MenuStoryState.Idle;
		}

		/// <summary>
		/// Stores the castle before refreshing the selection menu, then attaches its canvas to the
		/// given castle and shows it with the briefing hidden.
		/// </summary>
		public void ShowStoryQuestSelection (MenuCastle castle, CastleData castleData)
		{
			m_castleData = castleData;
			m_QuestSelectionMenu.Refresh();
			castle.AttachQuestSelectionCanvas(m_QuestSelectionMenu.gameObject);

			ShowLevelSelection();
			HideBriefing();

			m_state = MenuStoryState.LevelSelection;
		}

		HistoryCallback m_questBriefingHistoryCallback = null;

		/// <summary>
		/// Reads m_questIndex, which the caller must set first. Initialize runs before Refresh on
		/// every opening, which rebinds the previous-quest button.
		/// </summary>
		public void ShowStoryQuestBriefing()
		{
			MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
			menuSystem.HistoryPush(1, m_questBriefingHistoryCallback);
			menuSystem.HideToolTip();
			
			m_QuestBriefingMenu.Initialize();
			m_QuestBriefingMenu.Refresh(m_castleData, m_questIndex, m_castleDifficulty);

			HideLevelSelection();
			ShowBriefing();
			HideDifficultyButton();

			m_state = MenuStoryState.QuestBriefing;
		}

		/// <summary>
		/// Clearing m_castleData also stops SetDifficulty from refreshing the selection menu.
		/// </summary>
		public void HideStoryQuestMenu()
		{
			MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
			menuSystem.HideToolTip();
			menuSystem.ReleaseStoryQuestSelectionAbortCallback();

			HideBriefing();
			HideLevelSelection();
			HideDifficultyButton();

			m_castleData = null;
			m_state = MenuStoryState.Hidden;
		}

		/// <summary>
		/// History callback: goes back from the briefing to level selection and keeps the current
		/// castle.
		/// </summary>
		void HideQuestBriefing()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.HideToolTip();

			HideBriefing();
			ShowLevelSelection();
			ShowDifficultyButton();
			
			m_state = MenuStoryState.LevelSelection;
		}

		public void IncreaseCastleDifficulty()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased(false);
			// Wraps around: the label array has COUNT = 3 entries, so index 2 + 1 becomes 3 % 3 =
			// 0.
			SetDifficulty((StoryCastleDifficulty) (((byte) (m_castleDifficulty + 1)) % ((byte) StoryCastleDifficulty.COUNT)));
		}

		public MightyTutorialWatcherComponent TutorialWatcherComponent { get { return m_tutorialWatcherComponent; } }
		public MenuStoryQuestSelection QuestSelectionMenu { get { return m_QuestSelectionMenu; } }
		public MenuStoryQuestBriefing QuestBriefingMenu { get { return m_QuestBriefingMenu; } }

		[SerializeField] private Button m_difficultyButton = null;
		private Text m_difficultyText = null;
		private CanvasGroup m_difficultyButtonCanvasGroup = null;

		private MenuStoryState m_state;

		/// <summary>
		/// The explicit size must equal the number of initializers, so COUNT is 3; adding a
		/// difficulty requires a new label here.
		/// </summary>
		private static string[] s_DifficultyLabels = new string[(int)StoryCastleDifficulty.COUNT]
		{
			"CLASSIC",
			"HEROIC",
			"MIGHTY"
		};

		[System.NonSerialized]
		private MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();
	}
}

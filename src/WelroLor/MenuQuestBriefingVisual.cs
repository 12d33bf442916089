using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// What a quest briefing shows: quest name and description, energy cost, the three objective
	/// stars and the previous / next / play buttons. The CanvasGroup on the same object holds the
	/// shown and hidden states.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	public sealed class MenuQuestBriefingVisual : MonoBehaviourExtended
	{
		#region Unity Inspector Fields

		[Header("UI Elements")]
		[SerializeField] private Button m_playButton;
		[SerializeField] private Button m_prevDungeonButton;
		[SerializeField] private Button m_nextDungeonButton;
		[SerializeField] private Text m_questName;
		[SerializeField] private Text m_questDescription;
		[SerializeField] private Text m_energyCost;
		[SerializeField] private MenuStoryQuestObjectives m_objectives;
		[SerializeField] private QuestDifficultyPopup m_questDifficultyPopup;

		#endregion

		private CanvasGroup m_canvasGroup;

		#region Public Properties

		public Button PlayButton { get { return m_playButton; } }
		public Button PrevDungeonButton { get { return m_prevDungeonButton; } }
		public Button NextDungeonButton { get { return m_nextDungeonButton; } }
		public QuestDifficultyPopup QuestDifficultyPopup { get { return m_questDifficultyPopup; } }

		#endregion

		private void Awake()
		{
			m_canvasGroup = GetComponent<CanvasGroup>();
		}

		/// <summary>
		/// The previous button works from the second quest on; the next button only when the next
		/// quest exists and is unlocked. objectivesCompleted holds one flag per objective star.
		/// </summary>
		public void Refresh(CastleData castleData, int questIndex, StoryCastleDifficulty difficulty, List<bool> objectivesCompleted, bool isNextQuestUnlocked)
		{
			QuestData questData = castleData.Quests[questIndex];

			m_questName.text = questData.NameLocalizationId;
			m_questDescription.text = questData.DescriptionLocalizationId;
			m_energyCost.text = questData.GetEnergyCost(difficulty).ToString();

			m_objectives.EnableButtons();
			for (int objectiveIndex = 0; objectiveIndex < objectivesCompleted.Count; ++objectiveIndex)
			{
				m_objectives.RefreshObjectiveButton(objectiveIndex, objectivesCompleted[objectiveIndex]);
			}

			m_prevDungeonButton.interactable = questIndex > 0;
			m_nextDungeonButton.interactable = isNextQuestUnlocked && questIndex + 1 < castleData.Quests.Count;
		}

		public void Show()
		{
			gameObject.SetActive(true);
			m_canvasGroup.alpha = 1.0f;
			m_canvasGroup.interactable = true;
			m_canvasGroup.blocksRaycasts = true;
		}

		/// <summary>
		/// The object stays active so a later Show needs no Awake.
		/// </summary>
		public void Hide()
		{
			m_canvasGroup.alpha = 0.0f;
			m_canvasGroup.interactable = false;
			m_canvasGroup.blocksRaycasts = false;
		}
	}
}

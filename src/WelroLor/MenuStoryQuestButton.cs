/*
 * One entry in the story quest selection list. Initialize stores the menu, castle, quest index and
 * difficulty. Refresh reads unlock, completion and per-objective state from the player profile and
 * passes them to the visual. Selecting the entry, when the tutorial allows it, writes the quest
 * index into the MenuStoryQuest singleton and opens the briefing; otherwise it shows a tutorial
 * message.
 */
using UnityEngine;
using UnityEngine.UI;

using Rendavio;

namespace WelroLor
{
	public sealed class MenuStoryQuestButton : MenuQuestSelectionButton
	{
		#region public methods

		public void Initialize(MenuStoryQuestSelection questSelectionMenu, CastleData castleData, int questIndex, StoryCastleDifficulty difficulty)
		{
			m_questSelectionMenu = questSelectionMenu;
			m_castleData = castleData;
			m_questIndex = questIndex;
			m_difficulty = difficulty;
		}

		public void Refresh(MenuStoryQuestSelection questSelectionMenu, CastleData castleData, int questIndex, StoryCastleDifficulty difficulty)
		{
			Initialize(questSelectionMenu, castleData, questIndex, difficulty);
			Refresh();
		}

		public override void Refresh ()
		{
			base.Refresh();

			// fetch profile infos
			MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;

			string castleId = m_castleData.CastleId;
			// An index beyond the castle's quest list is invalid; the objective array then stays
			// null.
			bool isValid = (m_questIndex < m_castleData.Quests.Count);
			bool isUnlocked = profile.IsStoryQuestUnlocked(castleId, m_difficulty, m_questIndex);
			// A quest counts as new until the profile marks it completed at this difficulty.
			bool isNewQuest = !(profile.IsStoryQuestCompleted(castleId, m_difficulty, m_questIndex));

			bool[] objectiveUnlocked = null;
			if (isValid)
			{
				// The objective count comes from the quest's own objective list.
				int objectiveCount = m_castleData.Quests[m_questIndex].DungeonObjectives.Count;
				objectiveUnlocked = new bool[objectiveCount];
				for (int i = 0; i < objectiveCount; ++i)
				{
					objectiveUnlocked[i] = profile.IsStoryQuestObjectiveUnlocked(castleId, m_difficulty, m_questIndex, i);
				}
			}

			// use data to refresh visual
			m_visual.Refresh(m_questSelectionMenu.Visual, m_questIndex, isValid, isUnlocked, isNewQuest, objectiveUnlocked);
		}

		public override void SelectQuest ()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased(false);
			
			MightyTutorialManager tutorialManager = SingletonMonoBehaviour<MightyTutorialManager>.Instance;
			if (tutorialManager && tutorialManager.IsStoryQuestAuthorized(m_castleData.CastleId, m_questIndex))
			{
				MenuStoryQuest storyQuestMenu = SingletonMonoBehaviour<MenuStoryQuest>.Instance;
				// Must be set before ShowStoryQuestBriefing, which reads m_questIndex.
				storyQuestMenu.m_questIndex = m_questIndex;
				storyQuestMenu.ShowStoryQuestBriefing();

				MightyTutorialTracking.TryTrackCastleQuestSelection();
			}
			else
			{
				MightyTutorialContextualMessage tcm = tutorialManager.TutorialContextualMessage;
				tcm.NextMessage = tutorialManager.TutorialsData.Primary_DungeonSelection.Message_PlayNotCompletedDungeon;
				tcm.Attach();
				tcm.Show(tutorialManager.TutorialsData.Primary_DungeonSelection.MessageDefaultDuration);
			}
		}

		#endregion // public methods

		#region private data members

		private MenuStoryQuestSelection m_questSelectionMenu = null;

		private CastleData m_castleData = null;
		/// <summary>
		/// int.MaxValue and COUNT mark a button that has not been initialized.
		/// </summary>
		private int m_questIndex = int.MaxValue;
		private StoryCastleDifficulty m_difficulty = StoryCastleDifficulty.COUNT;

		#endregion // private data members
	}
}

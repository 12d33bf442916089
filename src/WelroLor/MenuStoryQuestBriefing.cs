/*
 * Story-mode quest briefing panel. Refresh stores the castle, quest index and difficulty and
 * redraws the view with three objective flags and whether the next quest is unlocked. The start
 * button first checks with the menu system, then requests a start using the quest's energy cost
 * for the current difficulty. StartQuest builds the level description the menu system launches.
 * The previous-quest button goes through tutorial authorization first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Rendavio;

namespace WelroLor
{
	public sealed class MenuStoryQuestBriefing : MenuQuestBriefing
	{
		#region private data members

		private CastleData m_castleData = null;
		/// <summary>
		/// COUNT and int.MaxValue mean Refresh has not been called yet.
		/// </summary>
		private StoryCastleDifficulty m_castleDifficulty = StoryCastleDifficulty.COUNT;
		private int m_questIndex = int.MaxValue;

		#endregion // private data members

		#region public methods

		public override void Initialize()
		{
			base.Initialize();

			// Listeners are removed before adding, so repeated Initialize calls (one per briefing
			// opening) don't stack handlers.
			m_visual.PrevDungeonButton.onClick.RemoveAllListeners();
			m_visual.PrevDungeonButton.onClick.AddListener(TrySelectPreviousQuest);
		}

		public void Refresh(CastleData castleData, int questIndex, StoryCastleDifficulty difficulty)
		{
			m_castleData = castleData;
			m_questIndex = questIndex;
			m_castleDifficulty = difficulty;
			
			m_visual.Refresh(m_castleData, m_questIndex, m_castleDifficulty, AreQuestObjectivesCompleted(), IsNextQuestUnlocked());
		}

		#endregion // public methods

		#region protected methods

		protected override void StartButtonPressed ()
		{
			MightyMenuSystem.CanStartStoryQuestError res = SingletonMonoBehaviour<MightyMenuSystem>.Instance.CheckCanStartQuestOrRaiseErrorPopup();
			// Any result other than None stops here; the check itself raises the error popup.
			if (res != MightyMenuSystem.CanStartStoryQuestError.None)
				return;

			QuestData questData = m_castleData.Quests[m_questIndex];
			int energyCost = questData.GetEnergyCost(m_castleDifficulty);
			RequestStartQuestWithEnergy(energyCost);
		}

		protected override void StartQuest()
		{
			MightyTutorialTracking.TryTrackCastleQuestStarted();

			// The quest index is narrowed to a byte for the level description.
			LevelDescriptionData levelDescriptionData = new LevelDescriptionData(m_castleData.CastleId, (byte) m_questIndex, GameModes.Story, HealPotionData.GetPotionData(GameModes.Story, m_castleDifficulty), m_castleDifficulty);
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.StartQuest(levelDescriptionData);
		}

		/// <summary>
		/// Moves the index by offset (for example, -1 from quest 2 gives quest 1) and redraws with
		/// that quest's objectives and next-quest state.
		/// </summary>
		protected override void SelectAdjacentQuest( int offset )
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.HideToolTip();

			m_questIndex += offset;
			m_visual.Refresh(m_castleData, m_questIndex, m_castleDifficulty, AreQuestObjectivesCompleted(), IsNextQuestUnlocked());		
		}

		#endregion // protected methods

		#region private methods

		/// <summary>
		/// Goes back only if the tutorial manager authorizes the previous quest; otherwise it shows
		/// the tutorial's "play not completed dungeon" message for its default duration.
		/// </summary>
		private void TrySelectPreviousQuest()
		{
			MightyTutorialManager tutorialManager = SingletonMonoBehaviour<MightyTutorialManager>.Instance;
			if (tutorialManager && tutorialManager.IsStoryQuestAuthorized(m_castleData.CastleId, m_questIndex - 1))
			{
				SelectPreviousQuest();
			}
			else
			{
				MightyTutorialContextualMessage tcm = tutorialManager.TutorialContextualMessage;
				tcm.NextMessage = tutorialManager.TutorialsData.Primary_DungeonSelection.Message_PlayNotCompletedDungeon;
				tcm.Attach();
				tcm.Show(tutorialManager.TutorialsData.Primary_DungeonSelection.MessageDefaultDuration);
			}
		}

		private List<bool> AreQuestObjectivesCompleted()
		{
			MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			// Always queries three objective slots for the current quest and difficulty.
			int objectiveCount = 3;
			List<bool> objectivesUnlocked = new List<bool>(objectiveCount);

			for (int i = 0; i < objectiveCount; i++)
			{
				objectivesUnlocked.Add(profile.IsStoryQuestObjectiveUnlocked(m_castleData.Guid, m_castleDifficulty, m_questIndex, i));
			}

			return objectivesUnlocked;
		}

		private bool IsNextQuestUnlocked()
		{
			// Checks the following quest, m_questIndex + 1, at the current difficulty.
			return SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsStoryQuestUnlocked(m_castleData.Guid, m_castleDifficulty, m_questIndex + 1);
		}

		#endregion // private methods
	}
}

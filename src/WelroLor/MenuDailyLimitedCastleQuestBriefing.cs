/*
 * Refresh stores the castle and quest index and redraws; this must happen before any start or
 * quest change. The start button stops if the menu system reports an error. Otherwise it asks for
 * the quest's energy cost at NORMAL. StartQuest passes the castle and index to the daily castle
 * menu. Stepping to another quest keeps that menu's selection in step with this briefing.
 */
using System.Collections.Generic;

using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// Briefing for one quest of a daily castle; daily castles are always played in normal
	/// difficulty.
	/// </summary>
	public sealed class MenuDailyLimitedCastleQuestBriefing : MenuQuestBriefing
	{
		private const StoryCastleDifficulty DIFFICULTY = StoryCastleDifficulty.NORMAL;

		private DailyLimitedCastle m_dailyLimitedCastle = null;
		/// <summary>
		/// int.MaxValue until Refresh sets a real index.
		/// </summary>
		private int m_questIndex = int.MaxValue;

		public override void Initialize()
		{
			base.Initialize();

			// Listeners are cleared first, so the button runs SelectPreviousQuest only once and
			// nothing else.
			m_visual.PrevDungeonButton.onClick.RemoveAllListeners();
			m_visual.PrevDungeonButton.onClick.AddListener(SelectPreviousQuest);
		}

		public void Refresh(DailyLimitedCastle dailyLimitedCastle, int questIndex)
		{
			m_dailyLimitedCastle = dailyLimitedCastle;
			m_questIndex = questIndex;

			RefreshVisual();
		}

		protected override void StartButtonPressed()
		{
			MightyMenuSystem.CanStartStoryQuestError res = SingletonMonoBehaviour<MightyMenuSystem>.Instance.CheckCanStartQuestOrRaiseErrorPopup();
			// Any result other than None means the check has already shown its error popup.
			if (res != MightyMenuSystem.CanStartStoryQuestError.None)
				return;

			QuestData questData = m_dailyLimitedCastle.CastleData.Quests[m_questIndex];
			RequestStartQuestWithEnergy(questData.GetEnergyCost(DIFFICULTY));
		}

		protected override void StartQuest()
		{
			// The index is narrowed to a byte for the daily castle menu.
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTimeLimitedEvent.MenuDailyLimitedCastle.StartQuest(m_dailyLimitedCastle, (byte)m_questIndex);
		}

		/// <summary>
		/// The daily castle menu is told the new index too, so both start the same quest.
		/// </summary>
		protected override void SelectAdjacentQuest(int offset)
		{
			MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
			menuSystem.HideToolTip();

			// The offset is applied as given; from quest 2, an offset of -1 selects quest 1.
			m_questIndex += offset;
			menuSystem.MenuTimeLimitedEvent.MenuDailyLimitedCastle.SelectDailyLimitedCastleQuest(m_questIndex);
			RefreshVisual();
		}

		private void RefreshVisual()
		{
			uint questIndex = (uint)m_questIndex;
			int objectiveCount = m_dailyLimitedCastle.GetQuestObjectiveCount(questIndex);
			List<bool> objectivesCompleted = new List<bool>(objectiveCount);
			for (uint objectiveIndex = 0; objectiveIndex < objectiveCount; ++objectiveIndex)
			{
				objectivesCompleted.Add(m_dailyLimitedCastle.IsQuestObjectiveCompleted(questIndex, objectiveIndex));
			}

			// HasQuest is checked first, so IsQuestUnlocked is only asked about a quest that
			// exists.
			bool isNextQuestUnlocked = m_dailyLimitedCastle.HasQuest(questIndex + 1) && m_dailyLimitedCastle.IsQuestUnlocked(questIndex + 1);

			m_visual.Refresh(m_dailyLimitedCastle.CastleData, m_questIndex, DIFFICULTY, objectivesCompleted, isNextQuestUnlocked);
		}
	}
}

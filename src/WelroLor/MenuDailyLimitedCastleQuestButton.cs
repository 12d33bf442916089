using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// One quest of the daily castle chosen in the selection; the button index is the quest
	/// index.
	/// </summary>
	public sealed class MenuDailyLimitedCastleQuestButton : MenuQuestSelectionButton
	{
		private MenuDailyLimitedCastleQuestSelection m_questSelectionMenu;
		private int m_questIndex = int.MaxValue;

		public void Initialize(MenuDailyLimitedCastleQuestSelection questSelectionMenu, int questIndex)
		{
			m_questSelectionMenu = questSelectionMenu;
			m_questIndex = questIndex;
		}

		/// <summary>
		/// A quest the castle does not have hides its button; the next quest is the first one
		/// unlocked but not completed.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();

			DailyLimitedCastle castle = m_questSelectionMenu.DailyLimitedCastle;
			uint questIndex = (uint)m_questIndex;

			bool isValid = castle.HasQuest(questIndex);
			bool isUnlocked = isValid && castle.IsQuestUnlocked(questIndex);
			bool isNewQuest = isUnlocked && !castle.IsQuestCompleted(questIndex);

			bool[] objectiveUnlocked = null;
			if (isValid)
			{
				int objectiveCount = castle.GetQuestObjectiveCount(questIndex);
				objectiveUnlocked = new bool[objectiveCount];
				for (int i = 0; i < objectiveCount; ++i)
				{
					objectiveUnlocked[i] = castle.IsQuestObjectiveCompleted(questIndex, (uint)i);
				}
			}

			m_visual.Refresh(m_questSelectionMenu.Visual, m_questIndex, isValid, isUnlocked, isNewQuest, objectiveUnlocked);
		}

		public override void SelectQuest()
		{
			MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
			menuSystem.SharedAudio.PlayButtonReleased(false);

			// The index is set before showing the briefing, which reads it.
			MenuDailyLimitedCastle menuDailyLimitedCastle = menuSystem.MenuTimeLimitedEvent.MenuDailyLimitedCastle;
			menuDailyLimitedCastle.SelectDailyLimitedCastleQuest(m_questIndex);
			menuDailyLimitedCastle.ShowQuestBriefing();
		}
	}
}

using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// World-space button of one daily castle. It is shown enabled only while its event is active,
	/// and a press selects it in the daily castle menu.
	/// </summary>
	public sealed class MenuDailyLimitedCastleButton : MenuCastle
	{
		private MenuDailyLimitedCastle m_menuDailyLimitedCastle;
		private DailyLimitedCastle m_dailyLimitedCastle;

		public DailyLimitedCastle TimeLimitedEvent { get { return m_dailyLimitedCastle; } }

		/// <summary>
		/// The castle data must be loaded; the button keeps a reference to it for the progress
		/// count.
		/// </summary>
		public void Initialize(MenuDailyLimitedCastle menuDailyLimitedCastle, DailyLimitedCastle dailyLimitedCastle)
		{
			m_menuDailyLimitedCastle = menuDailyLimitedCastle;
			m_dailyLimitedCastle = dailyLimitedCastle;
			Castle = dailyLimitedCastle.CastleData;
		}

		protected override void Start()
		{
			base.Start();

			Refresh();
		}

		/// <summary>
		/// Counts the completed objectives of every quest. Before Start the progress canvas does
		/// not exist yet, so only the visibility is stored and Start refreshes again.
		/// </summary>
		public void Refresh()
		{
			SetVisible(IsUnlocked());

			if (m_progressionText == null)
			{
				return;
			}

			int objectivesCompleted = 0;
			for (uint questIndex = 0; m_dailyLimitedCastle.HasQuest(questIndex); ++questIndex)
			{
				int objectiveCount = m_dailyLimitedCastle.GetQuestObjectiveCount(questIndex);
				for (uint objectiveIndex = 0; objectiveIndex < objectiveCount; ++objectiveIndex)
				{
					if (m_dailyLimitedCastle.IsQuestObjectiveCompleted(questIndex, objectiveIndex))
					{
						++objectivesCompleted;
					}
				}
			}
			Refresh(objectivesCompleted);
		}

		/// <summary>
		/// Greys the castle out as soon as its day ends, and back when it starts again.
		/// </summary>
		public override void ManualUpdate()
		{
			bool isActive = IsUnlocked();
			if (isActive != m_isVisible)
			{
				SetVisible(isActive);
			}
		}

		public override bool IsUnlocked()
		{
			return m_dailyLimitedCastle.IsActive();
		}

		public override void NoticePress()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased(false);

			if (IsUnlocked())
			{
				m_menuDailyLimitedCastle.SelectDailyLimitedCastle(this);
			}
		}
	}
}

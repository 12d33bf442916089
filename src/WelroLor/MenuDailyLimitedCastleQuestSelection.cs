namespace WelroLor
{
	/// <summary>
	/// Quest buttons of the selected daily castle; Initialize points them at a castle before a
	/// refresh.
	/// </summary>
	public sealed class MenuDailyLimitedCastleQuestSelection : MenuQuestSelection<MenuDailyLimitedCastleQuestButton>
	{
		private DailyLimitedCastle m_dailyLimitedCastle;

		public DailyLimitedCastle DailyLimitedCastle { get { return m_dailyLimitedCastle; } }

		public void Initialize(DailyLimitedCastle dailyLimitedCastle)
		{
			m_dailyLimitedCastle = dailyLimitedCastle;
		}

		protected override void InitializeQuestButton(MenuDailyLimitedCastleQuestButton questButton, int questButtonIndex)
		{
			questButton.Initialize(this, questButtonIndex);
		}
	}
}

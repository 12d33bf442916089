namespace WelroLor
{
	/// <summary>
	/// Groups the menus of the time-limited events; the daily castle menu is the only one.
	/// </summary>
	public sealed class MenuTimeLimitedEvent
	{
		private readonly MenuDailyLimitedCastle m_menuDailyLimitedCastle;

		public MenuTimeLimitedEvent(MenuDailyLimitedCastle menuDailyLimitedCastle)
		{
			m_menuDailyLimitedCastle = menuDailyLimitedCastle;
		}

		public MenuDailyLimitedCastle MenuDailyLimitedCastle { get { return m_menuDailyLimitedCastle; } }
	}
}

namespace WelroLor
{
	/// <summary>
	/// Slots of the currency array filled by MightyLevelUpManager.GetLevelUpRewards, which indexes
	/// it by MightyCurrencyType: the values follow that enum and TotalRewards is its size.
	/// </summary>
	public enum LevelReward
	{
		SoftCurrency	= (int)MightyCurrencyType.Soft,
		HardCurrency	= (int)MightyCurrencyType.Hard,
		Experience		= (int)MightyCurrencyType.Experience,
		TotalRewards	= (int)MightyCurrencyType.CurrencyCount,
	}
}

/*
 * Currency kinds are valued 0 to 7, with CurrencyCount at 8 as their count.
 */
namespace WelroLor
{
	public enum MightyCurrencyType
	{
		Soft,
		Hard,
		Shard,
		Experience,
		HardGachaKey,
		EventGachaKey,
        GuildGachaKey,
		RaidTicket,
		CurrencyCount
	}
}

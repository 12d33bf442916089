/*
 * War effort states, from Unavailable at 0 to InCoolDown at 3.
 */
namespace WelroLor
{
	public enum WarEffortState
	{
		Unavailable,
		InProgress,
		InBonusPhase,
		InCoolDown
	}
}

/*
 * Affix event reports expose the event and the player, and one derived contract adds an enemy.
 */
namespace WelroLor
{
	public interface IBaseAffixEventReport
	{
		AffixActivationEvent Event { get; }

		GameCharacter Player { get; }
	}

	public interface IAffixEventReportWithEnemy : IBaseAffixEventReport
	{
		GameCharacter Enemy { get; }
	}
}

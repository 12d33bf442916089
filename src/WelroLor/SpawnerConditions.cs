/*
 * Spawner start and wave-complete conditions; AllTrackedObjectsCompleted is 0, the default value.
 */
namespace WelroLor
{
	public enum SpawnerStartCondition
	{
		None,
		RandomChance,
		GameEventTrigger
	}

	public enum SpawnerWaveCompleteCondition
	{
		AllTrackedObjectsCompleted,
		None
	}
}

using System;

namespace WelroLor
{
	/// <summary>
	/// What a reward source does to each gear it generates, after the generation itself.
	/// </summary>
	[Serializable]
	public class PostGearGenerationProcessParameters
	{
		/// <summary>
		/// The gear comes at its best overall stats level (best rank, fully upgraded, full quality).
		/// </summary>
		public bool UpgradeToBestOverallStatsLevel = false;

		public void Apply(ref Gear gear)
		{
			if (UpgradeToBestOverallStatsLevel)
				GearSystemData.UpgradeGearToBestOverallStatsLevel(ref gear);
		}
	}
}

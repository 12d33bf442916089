/*
 * Objective that advances once per ItemUpgraded notification until it reaches its target count.
 */
using Rendavio;

namespace WelroLor
{
	public class LevelUp_X_Item : SimpleTargetValueObjective
	{
		public LevelUp_X_Item() : base()
		{
		}
		
		public override TrackedProgressionValue GetTrackedValue ()
		{
			return TrackedProgressionValue.ItemUpgraded;
		}
	}
}


/*
 * Objective that advances once per MonsterKilled notification until it reaches its target.
 */
namespace WelroLor
{
	public class Kill_X_Enemies : SimpleTargetValueObjective
	{
		public Kill_X_Enemies() : base()
		{
		}
		
		public override TrackedProgressionValue GetTrackedValue ()
		{
			return TrackedProgressionValue.MonsterKilled;
		}
	}
}

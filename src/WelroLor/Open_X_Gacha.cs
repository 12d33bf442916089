/*
 * Objective that advances once per GatchaOpen notification until it reaches its target.
 */
namespace WelroLor
{
	public class Open_X_Gacha : SimpleTargetValueObjective
	{
		public Open_X_Gacha() : base()
		{
		}
		
		public override TrackedProgressionValue GetTrackedValue ()
		{
			return TrackedProgressionValue.GatchaOpen;
		}

	}
}

/*
 * Objective that advances once per SkillUsed notification until it reaches its target count.
 */
using Rendavio;

namespace WelroLor
{
	public class UseAnySkills_X_Time : SimpleTargetValueObjective
	{
		public UseAnySkills_X_Time() : base()
		{
		}

		public override TrackedProgressionValue GetTrackedValue ()
		{
			return TrackedProgressionValue.SkillUsed;
		}
	}
}

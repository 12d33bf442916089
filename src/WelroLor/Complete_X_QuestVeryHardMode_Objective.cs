/*
 * Quest-completion objective that counts only finished quests played on VERYHARD castle
 * difficulty; every other QuestFinished notification leaves it unchanged.
 */
using Rendavio;

namespace WelroLor{
	public class Complete_X_QuestVeryHardMode_Objective : SimpleTargetValueObjective
		
	{
		public Complete_X_QuestVeryHardMode_Objective() : base()
		{
		}
		
		public override void ProcessEvent(object args)
		{
			// args must be a LevelDescriptionData; null or another type makes this cast throw.
			if (((LevelDescriptionData)args).CastleDifficulty == StoryCastleDifficulty.VERYHARD)
			{
				base.ProcessEvent(args);
			}
		}
		
		/// <summary>
		/// Retrieve the tracking type of this watcher
		/// </summary>
		public override TrackedProgressionValue GetTrackedValue()
		{
			return TrackedProgressionValue.QuestFinished;
		}
	}
}

using Rendavio;

namespace WelroLor{
	//Complete_X_Quest_Objective
	public class Complete_X_Quest_Objective : SimpleTargetValueObjective

	{
		public Complete_X_Quest_Objective() : base()
		{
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

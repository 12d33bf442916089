//Complete_X_DailyQuest


namespace WelroLor
{
	public class Complete_X_DailyQuest : SimpleTargetValueObjective
	{
		public Complete_X_DailyQuest() : base()
		{
		}
		
		/// <summary>
		/// Advances once each time the monitor is notified that a daily quest was completed.
		/// </summary>
		public override TrackedProgressionValue GetTrackedValue ()
		{
			return TrackedProgressionValue.DailyQuestCompleted;
		}

	}
}

/*
 * Objective with a target of 1 that counts only CastleReached notifications whose string argument
 * equals its castle id, labelling progress as reached or not.
 */
namespace WelroLor
{
	public class Reache_Castle_Objective : SimpleTargetValueObjective
	{
		string CastleId = null;
		
		public Reache_Castle_Objective() : base()
		{
			TargetValue = 1;
		}

		public Reache_Castle_Objective(string castleToReach) : this()
		{
			CastleId = castleToReach;
		}

		// Retrieve the tracking type of this watcher
		public override TrackedProgressionValue GetTrackedValue ()
		{
			return TrackedProgressionValue.CastleReached;
		}

		public override void ProcessEvent(object args)
		{
			// args must be a string or null; when CastleId is null, only a null argument matches.
			string passedCastleId = (string)args;
			
			if (passedCastleId == CastleId)
			{
				CurrentValue++;
			}
		}

		public override string GetObjectiveProgressionLabel()
		{
			return IsComplete() ? "Reached" : "Not Reached";	
		}
	}
}

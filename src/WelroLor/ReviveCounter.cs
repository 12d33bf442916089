/*
 * Counts every ReviveUsed notification, whatever its argument, and saves the count in a
 * SimpleValueSavable tagged with its own type so the monitor can recreate it on load.
 */
using Rendavio;

namespace WelroLor
{
	public class ReviveCounter : ProgressionWatcher
	{
		public int NbReviveUsed;
		
		public ReviveCounter():base()
		{
		}

		public override TrackedProgressionValue GetTrackedValue ()
		{
			return TrackedProgressionValue.ReviveUsed;
		}

		// callback when a new event occur for this tracker
		public override void ProcessEvent ( object args )
		{
			NbReviveUsed ++;
		}

		// Savable object implementation
		#region Savable methods
		
		public override SavableData GetSavableObject()
		{
			return new SimpleValueSavable(typeof(ReviveCounter), NbReviveUsed);
		}
		
		public override void SetupFromSavableObject( SavableData source )
		{
			// source must be a SimpleValueSavable; the cast throws otherwise.
			NbReviveUsed = ((SimpleValueSavable)source).Value;
		}

		#endregion
	}
}

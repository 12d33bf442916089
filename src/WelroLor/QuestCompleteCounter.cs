using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// Lifetime count of finished quests. It never completes, unlike the objectives.
	/// </summary>
	public class QuestCompleteCounter : ProgressionWatcher
	{
		public int NbQuestComplete;

		public QuestCompleteCounter() : base()
		{
		}

		// Retrieve the tracking type of this watcher
		public override TrackedProgressionValue GetTrackedValue ()
		{
			return TrackedProgressionValue.QuestFinished;
		}


		// callback when a new event occur for this tracker
		public override void ProcessEvent ( object args )
		{
			// The event arguments are ignored.
			NbQuestComplete++;
		}

		// Savable object implementation
		#region Savable methods
		
		public override SavableData GetSavableObject()
		{
			// The type is stored so the same class can be rebuilt on load.
			return new SimpleValueSavable(typeof(QuestCompleteCounter), NbQuestComplete);
		}
		
		public override void SetupFromSavableObject( SavableData source )
		{
			NbQuestComplete = ((SimpleValueSavable)source).Value;
		}

		#endregion
	}
}

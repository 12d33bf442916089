using System;
using Rendavio;

namespace WelroLor
{
	public abstract class ProgressionObjective : ProgressionWatcher
	{
		/// <summary>
		/// Matched against DailyQuestDescriptor.Guid.
		/// </summary>
		public string QuestGUID;		//will refere to the guid of the DailyQuestDescriptor  that spaw this objective
		[NonSerialized]
		DailyQuestDescriptor m_questDescriptor;
		
		public double StartedTime;		//the time where the mission started
		public bool HasBeenClaimed = false;	//if its already claimed
		
		public abstract bool IsComplete(); 		// tell if the objective is complete
		public abstract string GetObjectiveTitle();   	//return text for the objective name
		public abstract string GetObjectiveProgressionLabel();	//custom progression text for objective. ex : 56 kill / 10 kill. Is "Reached" or "Not Reached" for Reached_Castle quest
		public abstract float GetObjectiveProgression(); //return numerical progression 0 to 1
		
		//Retrieve our dailyQuestDescriptor form the publicMonitor
		public DailyQuestDescriptor Descriptor
		{
			// Resolved lazily and cached. Stays null while the global data does not exist, and is
			// retried on the next access.
			get 
			{
				if (m_questDescriptor == null && SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
				{
					ProgressionMonitor monitor = SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor;
					m_questDescriptor = monitor.GetDailyQuestDescriptor(this);
				}
				return m_questDescriptor;
			}
		}
		
		public bool IsClaimable()
		{
			// Complete but not yet claimed.
			return IsComplete() && !HasBeenClaimed;
		}

		/// <summary>
		/// Subclasses must call this before reading their own fields.
		/// </summary>
		public override void SetupFromSavableObject(SavableData source)
		{
			ObjectifDataSavable objectifSource = (ObjectifDataSavable) source;

			StartedTime = objectifSource.StartedTime;
			QuestGUID = objectifSource.Guid;
			HasBeenClaimed = objectifSource.HasBeenClaimed;
		}
		
	}

	[Serializable]
	public abstract class ObjectifDataSavable : WatcherData
	{
		public double StartedTime;
		public string Guid;
		public bool HasBeenClaimed;

		public ObjectifDataSavable(Type objectType, double startedTime, string guid, bool hasBeenClaimed) : base (objectType)
		{
			StartedTime = startedTime;
			Guid = guid;
			HasBeenClaimed = hasBeenClaimed;
		}
	}
}

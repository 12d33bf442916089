/*
 * Saved form of a SimpleTargetValueObjective: the shared objective fields and watcher type, plus
 * current and target counts; the constructor takes target before current.
 */
using System;
using Rendavio;

namespace WelroLor
{
	[Serializable]
	public class SimpleObjectiveMonitorSavable : ObjectifDataSavable
	{
		public int CurrentValue;
		public int TargetValue;

		public SimpleObjectiveMonitorSavable(Type t, double startedTime, string QuestDescriptorId, bool hasBeenClaimed, int target, int current)
			: base (t, startedTime, QuestDescriptorId, hasBeenClaimed)
		{
			TargetValue = target;
			CurrentValue = current;
		}
	}
}

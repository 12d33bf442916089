/*
 * Counter objective base: each ProcessEvent adds one to CurrentValue, and the objective is
 * complete once CurrentValue reaches TargetValue. Subclasses choose the tracked value and may
 * filter events before calling this one. It saves both counts with its runtime type and restores
 * them after the shared objective fields.
 */
using Rendavio;

namespace WelroLor
{
	public abstract class SimpleTargetValueObjective : ProgressionObjective
	{
		public int CurrentValue = 0;
		public int TargetValue = 0;

		public override void ProcessEvent(object args)
		{
			CurrentValue++;
		}
		
		public override bool IsComplete()
		{
			return CurrentValue >= TargetValue;
		}

		public override float GetObjectiveProgression()
		{
			// Float division: 3 of 10 gives 0.3, while a TargetValue of 0 gives Infinity, or NaN
			// when CurrentValue is also 0.
			return (float)CurrentValue / (float) TargetValue;
		}

		public override string GetObjectiveTitle()
		{
			// The label is a format string whose {0} gets TargetValue, so "Kill {0}" with target
			// 10 gives "Kill 10"; a null Descriptor throws.
			string format = Descriptor.m_questDescriptionLabel;
			return string.Format(format, TargetValue);
		}

		public override string GetObjectiveProgressionLabel()
		{
			return string.Format("{0}/{1}", CurrentValue, TargetValue);
		}

		public override SavableData GetSavableObject()
		{
			return new SimpleObjectiveMonitorSavable(this.GetType(), StartedTime, QuestGUID, HasBeenClaimed, TargetValue, CurrentValue);
		}
		
		public override void SetupFromSavableObject(SavableData source)
		{
			base.SetupFromSavableObject(source);
			SimpleObjectiveMonitorSavable simpleObjectiveMonitorSavable = (SimpleObjectiveMonitorSavable)source;
			CurrentValue = simpleObjectiveMonitorSavable.CurrentValue;
			TargetValue = simpleObjectiveMonitorSavable.TargetValue;
		}
	}
}

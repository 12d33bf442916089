/*
 * Holds one pending callback that fires once: registering replaces any earlier one, and firing
 * clears it before invoking, so the callback itself may register a new one.
 */
using UnityEngine;

namespace WelroLor
{
	public sealed class MightyTutorialWatcherComponent
	{
		private OnTutorialMilestoneReached m_callbackMilestoneReached;

		public void RegisterConsumableCallback(OnTutorialMilestoneReached callback)
		{
			m_callbackMilestoneReached = callback;
		}

		public void OnTutorialMilestoneReached()
		{
			if (m_callbackMilestoneReached != null)
			{
				OnTutorialMilestoneReached callbackMilestoneReached = m_callbackMilestoneReached;
				m_callbackMilestoneReached = null;
				callbackMilestoneReached();
			}
		}
	}
}

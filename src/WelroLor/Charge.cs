/*
 * Launches a charge at the current target and tracks it through IsCharging. OnStart notifies only
 * when the character is not already acting and a target exists, and records this in m_notified.
 * OnUpdate fails without that notice; otherwise it runs until charging stops.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Makes the entity charge its target.")]
	public sealed class Charge : MightyAIAction
    {
		public int m_skillIndex;
		public SharedFloat m_chargeSpeedMultiplier = 1.0f;
		public SharedFloat m_prechargeDuration = 1.0f;
		private bool m_notified;

		public Charge() : base()
		{	
		}

		public override void OnAwake()
		{
			base.OnAwake();
			m_notified = false;
		}

		public override void OnStart()
		{
			if (!m_notified && !m_characterAccessor.IsActing())
			{
				// Returning here leaves m_notified false, so a missing target becomes Failure on
				// the first OnUpdate.
				if (m_characterAccessor.GetTarget() == null)
				{
					return;
				}
				m_commandsReceiver.NotifyCharge(m_skillIndex, m_prechargeDuration.Value, m_chargeSpeedMultiplier.Value);
				m_notified = true;
			}		
		}

		public override TaskStatus OnUpdate()
		{
			if (!m_notified)
			{
				return TaskStatus.Failure;
			}
			return m_characterAccessor.IsCharging() ? TaskStatus.Running : TaskStatus.Success;
		}

		public override void OnEnd()
		{
			m_notified = false;
			// Aborting here keeps a charge from carrying on after an interrupted run of the task
			// has ended.
			if (m_characterAccessor.IsCharging())
			{
				m_commandsReceiver.NotifyAbortAction();
			}
		}
	}
}

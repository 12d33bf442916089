/*
 * Teleport variant whose PerformTeleport requests a prepared teleport, with precharge, loop and
 * cancel threshold, instead of an immediate one. m_skillIndex and m_teleportPosition are inherited
 * from Teleport.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Makes the entity teleport away or closer to its target.")]
	public sealed class PrepareTeleport : Teleport
    {
		public SharedFloat m_prechargeDuration = 1.0f;
		public SharedFloat m_loopDuration = 1.0f;
		public SharedBool m_hasPrechargeAnimation = true;
		public SharedFloat m_damageNeededToCancel = 0.0f;

		public PrepareTeleport() : base()
		{
		}

		protected override void PerformTeleport()
		{
			m_commandsReceiver.NotifyPrepareTeleport(m_skillIndex.Value, m_prechargeDuration.Value, 
				m_loopDuration.Value, m_hasPrechargeAnimation.Value, m_damageNeededToCancel.Value, m_teleportPosition);
		}

		public override void OnEnd()
		{
			// The base cleanup runs first; any action still under way is then aborted so it does
			// not outlive the task.
			base.OnEnd();
			if (m_characterAccessor.IsActing())
			{
				m_commandsReceiver.NotifyAbortAction();
			}
		}
	}
}

/*
 * Starts a preparation phase for an action, with its own precharge duration, loop duration and
 * damage threshold for cancelling. It reports Running until the character stops preparing. As in
 * Attack, m_notified records that the request went out, and OnUpdate fails if it did not.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Make the entity prepare its attack. (used to spawn a decal on the floor)")]
	public sealed class PrepareAction : MightyAIAction
    {
		public SharedFloat m_prechargeDuration = 1.0f;
		public SharedFloat m_loopDuration = 1.0f;
		public PrepareActionType m_actionType;
		public SharedInt m_skillIndex;
		public SharedBool m_hasPrechargeAnimation = true;
		public SharedFloat m_damageNeededToCancel = 0.0f;
		private bool m_notified;

		public PrepareAction() : base()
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
				m_commandsReceiver.NotifyPrepareAction(m_actionType, m_skillIndex.Value, m_prechargeDuration.Value, m_loopDuration.Value, m_hasPrechargeAnimation.Value, m_damageNeededToCancel.Value);
				m_notified = true;
			}	
		}

		public override TaskStatus OnUpdate()
		{
			if (!m_notified)
			{
				return TaskStatus.Failure;
			}
			return m_characterAccessor.IsPreparingSkill() ? TaskStatus.Running : TaskStatus.Success;
		}

		public override void OnEnd()
		{
			m_notified = false;
			// This checks IsActing rather than IsPreparingSkill, so any action still running when
			// the task ends, for example after an interruption, is aborted as well.
			if (m_characterAccessor.IsActing())
			{
				m_commandsReceiver.NotifyAbortAction();
			}
		}
	}
}

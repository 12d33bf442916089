/*
 * Starts an attack through the commands receiver once per task run, then reports Running until the
 * character stops acting. OnStart sends at most one attack request and records it in m_notified.
 * OnUpdate turns that flag into a status, and OnEnd clears it for the next run.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Make the entity attack.")]
	public sealed class Attack : MightyAIAction
    {
		public SharedBool m_useSkillIndex = false;
		public SharedInt m_skillIndex = 0;
		private bool m_notified;

		public Attack() : base()
		{	
		}

		public override void OnAwake()
		{
			base.OnAwake();
			m_notified = false;
		}

		public override void OnStart()
		{
			// If the character is already acting, this is skipped and m_notified stays false, so
			// OnUpdate fails.
			if (!m_notified && !m_characterAccessor.IsActing())
			{
				if (m_useSkillIndex.Value)
				{
					m_commandsReceiver.NotifyAttack(m_skillIndex.Value);
				}
				else
				{
					m_commandsReceiver.NotifyAttack();
				}
				m_notified = true;
			}
		}

		public override TaskStatus OnUpdate()
		{
			if (!m_notified)
			{
				return TaskStatus.Failure;
			}
			return m_characterAccessor.IsActing() ? TaskStatus.Running : TaskStatus.Success;
		}

		public override void OnEnd()
		{
			m_notified = false;
		}
	}
}

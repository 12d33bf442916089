/*
 * Asks the character to cast the skill at m_skillIndex on each start, then reports Running while
 * the character is acting and Success once it stops. Unlike Attack, there is no acting guard, so
 * the request is sent even mid-action.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Make the entity cast a skill.")]
	public sealed class CastSkill : MightyAIAction
    {
        public SharedInt m_skillIndex;
		public SharedBool m_alwaysCast = false;

		public CastSkill() : base()
		{
		}

		public override void OnStart()
		{
			m_commandsReceiver.NotifySkill(m_skillIndex.Value, m_alwaysCast.Value);
		}

        public override TaskStatus OnUpdate()
        {
            return m_characterAccessor.IsActing() ? TaskStatus.Running : TaskStatus.Success;
        }
	}
}

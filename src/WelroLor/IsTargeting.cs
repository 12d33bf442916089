/*
 * Checks what kind of entity the current target is relative to the owner, using the side cached in
 * OnAwake. With no target, every type fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;
using UnityEngine;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Is the entity targeting an entity of the following TargetType?")]
	public sealed class IsTargeting : MightyAIConditional
	{
		public TargetTypes m_targetType;
		private TargetableSide m_side;

		public IsTargeting() : base()
		{
		}

		public override void OnAwake()
		{
			base.OnAwake();
			m_side = m_characterAccessor.GetTargetable().Side;
		}

		public override TaskStatus OnUpdate()
		{
			Targetable target = m_characterAccessor.GetTarget();
			if (target)
			{
				bool isTargeting = false;
				switch(m_targetType)
				{
					// Inside this branch a target always exists, so None and Target both succeed
					// whenever anything is targeted.
					case TargetTypes.None:
					isTargeting = target != null;
					break;

					case TargetTypes.Self:
					isTargeting = target == m_characterAccessor.GetTargetable();
					break;

					case TargetTypes.Ally:
					// Sides are compared directly, so any target on the owner's side, including
					// the owner itself, counts as an ally.
					isTargeting = m_side == target.Side;
					break;

					case TargetTypes.Enemy:
					isTargeting = m_side != target.Side;
					break;

					case TargetTypes.Target:
					isTargeting = target != null;
					break;
				}
				return isTargeting ? TaskStatus.Success : TaskStatus.Failure;
			}
			return TaskStatus.Failure;
		}
	}
}

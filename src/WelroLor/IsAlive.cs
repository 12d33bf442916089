/*
 * Succeeds while the character accessor reports the entity alive and fails otherwise, so it can
 * guard branches that need a living entity.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Is the entity alive?")]
	public sealed class IsAlive : MightyAIConditional
    {
		public IsAlive() : base()
		{
		}

		public override TaskStatus OnUpdate()
		{
			return m_characterAccessor.IsAlive() ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
}

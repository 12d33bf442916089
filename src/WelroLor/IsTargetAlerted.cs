/*
 * Succeeds when the current target is alerted, read from the GameCharacter component on the
 * target. Fails when there is no target or the target is not alerted, so behaviour can branch on
 * whether the target is aware.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Check if the targeted entity is alerted.")]
	public class IsTargetAlerted : MightyAIConditional
	{
        public IsTargetAlerted() : base()
        {
        }

        public override TaskStatus OnUpdate()
        {
            var target = m_characterAccessor.GetTarget();
            if (target == null)
            {
                return TaskStatus.Failure;
            }

            var targetChara = target.GetComponent<GameCharacter>();
            return targetChara.IsAlerted ? TaskStatus.Success : TaskStatus.Failure;
        }
	}
}

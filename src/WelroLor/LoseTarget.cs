/*
 * Clears the entity's target by sending a null Targetable to the commands receiver and succeeds
 * immediately.
 */
using UnityEngine;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Set the target to null.")]
	public sealed class LoseTarget : MightyAIAction
	{
        public LoseTarget() : base()
		{
		}

        public override TaskStatus OnUpdate()
        {
            // The typed local gives the null argument the Targetable type.
            Targetable target = null;
            m_commandsReceiver.NotifySetTarget(target);
            return TaskStatus.Success;
        }
	}
}

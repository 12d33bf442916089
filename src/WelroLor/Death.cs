/*
 * Tells the character to die, with or without the death animation as set by m_playDeathAnimation,
 * and succeeds at once. The notice is sent in OnUpdate, so each OnUpdate call repeats it.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
    [TaskCategory("Mighty")]
    [TaskDescription("Cause the entity to die.")]
    public sealed class Death : MightyAIAction
    {
        public SharedBool m_playDeathAnimation = true;
        
        public Death() : base()
        {	
        }

        public override TaskStatus OnUpdate()
        {
            m_commandsReceiver.NotifyDeath(m_playDeathAnimation.Value);
            return TaskStatus.Success;
        }
    }
}

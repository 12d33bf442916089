/*
 * Behavior tree action that picks a target side from the entity's own side and m_targetType, and
 * asks MightyTargetManager for a target scored by squared distance. A found target is handed to
 * the commands receiver. The task fails for None or Self, or when no target comes back.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskCategory("Mighty")]
    [TaskDescription("Target the closest targetable entity of this TargetType.")]
    public sealed class Target : MightyAIAction
    {
        public TargetTypes m_targetType;

        // custom components
        private Targetable m_self;
        private TargetableSide m_currentSide;
        private TargetRule m_rule;
        
        public override void OnAwake()
        {
            base.OnAwake();

            m_self = m_characterAccessor.GetTargetable();
            // The side is read once on awake; later side changes are not seen.
            m_currentSide = m_self.Side;

            m_rule =  new TargetRule(GetBestTarget);
        }

        public override TaskStatus OnUpdate()
        {
            TargetableSide targetSide = TargetableSide.None;

            switch(m_targetType)
            {
                case TargetTypes.None:
                case TargetTypes.Self:
                    return TaskStatus.Failure;

                case TargetTypes.Ally:
                    // Monsters look for monsters as allies; any other side looks for humans.
                    targetSide = m_currentSide == TargetableSide.Monster ? TargetableSide.Monster : TargetableSide.Human;
                    break;

                case TargetTypes.Enemy:
                    // Enemy is the reverse: monsters look for humans, and any other side looks for
                    // monsters.
                    targetSide = m_currentSide == TargetableSide.Monster ? TargetableSide.Human : TargetableSide.Monster;
                    break;
            }

            Targetable target = MightyTargetManager.GetTarget(transform, targetSide, m_rule);

            if(null == target)
            {
                return TaskStatus.Failure;
            }
            else
            {
                m_commandsReceiver.NotifySetTarget(target);
                return TaskStatus.Success;
            }
        }

        /// <summary>
        /// Scores a candidate for the rule: -1 for the entity itself, otherwise the squared
        /// distance, which avoids a square root; e.g. offsets of 3 and 4 on two axes give 25.
        /// </summary>
        private float GetBestTarget(Transform origin, Targetable target)
        {
            if(target == origin || target == m_self)
            {
                return -1;
            }
            // the closest targetable
            return (origin.position - target.transform.position).sqrMagnitude;
        }

    }
}

/*
 * Behavior tree action that turns the entity toward its target. With a positive m_speed, it blends
 * from the starting forward direction toward the target over several frames and sends a turn
 * command each update. With zero or less, it requests an instant turn to the target. OnEnd always
 * sends a stop-movement command.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Rendavio;

namespace WelroLor
{
    [TaskDescription("Make the entity rotate to face its target.")]
    [TaskCategory("Mighty")]
    public sealed class TurnToTarget : MightyAIAction
    {
        public SharedFloat m_speed = 0f;


        private Vector3 m_baseDir;
        private Vector3 m_sentryDir;
        private float m_blend;

        public override void OnStart()
        {
            // Captured once per run as the start of the blend.
            m_baseDir = gameObject.transform.forward;
            m_blend = 0;
        }

        public override TaskStatus OnUpdate()
        {
            Targetable target = m_characterAccessor.GetTarget();

            // Cancel the task na target is lost
            if (target == null)
            {
                return TaskStatus.Failure;
            }

            // With speed, turn to target over x frames
            if(m_speed.Value > 0)
            {
                // E.g. speed 2 with a game delta of 0.1 adds 0.2 per update and reaches 1 after
                // five updates.
                m_blend = Mathf.Clamp01(m_blend + TimeManager.GameDeltaTime * m_speed.Value);
                
                // Dir to target
                Vector3 dirToTarget = target.transform.position - gameObject.transform.position;

                // Send the order
                Vector3 dir = Vector3.Lerp(m_baseDir, dirToTarget, m_blend);
                // The blend mixes a unit forward vector with the unnormalized offset to the
                // target, so the result is normalized before sending.
                m_commandsReceiver.NotifyTurn(dir.normalized);

                return m_blend < 1f ? TaskStatus.Running : TaskStatus.Success;
            }
            // Instant rotation
            else
            {
                m_commandsReceiver.NotifyTurnToTarget(target);
                return TaskStatus.Success;
            }
        }

        public override void OnEnd()
        {
            m_commandsReceiver.NotifyStopMovement();
        }
    }
}

/*
 * Behavior tree action that computes a destination relative to the current target on start and, if
 * one is found, sends a single teleport command for the skill at m_skillIndex. Depending on
 * m_teleportType, it moves toward the target while keeping m_minDistance, straight away by
 * m_maxDistance, or to a random point around the target. The end of a navmesh path from the agent
 * then replaces that point. OnUpdate reports Failure if no command was sent, Running while the
 * character acts, then Success. OnEnd clears the sent flag for the next run.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using System;
using System.Linq;

namespace WelroLor
{
    [TaskCategory("Mighty")]
    [TaskDescription("Makes the entity teleport away or closer to its target.")]
    public class Teleport : MightyAIAction
    {
        public enum TeleportType
        {
            CloserToTarget,
            AwayFromTarget,
            AroundTarget
        }

        public TeleportType m_teleportType;
        public SharedInt m_skillIndex = 0;

        [Tooltip("Minimun distance after teleportation between target & caster (only used for TeleportType.CloserToTarget)")]
        public SharedFloat m_minDistance = 2f;

        [Tooltip("Maximum distance covered during teleportation")]
        public SharedFloat m_maxDistance = 2f;

        // Computation
        private NavMeshAgent m_navMeshAgent;

        // Job params
        protected Vector3 m_teleportPosition = Vector3.zero;

        // Job status
        private bool m_canTeleport = false;
        /// <summary>
        /// Guards against sending the teleport twice within one run; cleared in OnEnd.
        /// </summary>
        private bool m_commandSent = false;

        // Path buffers
        private NavMeshPath m_path = new NavMeshPath();
        /// <summary>
        /// Reused buffer for path corners, which avoids an allocation per search; it holds at most
        /// 10.
        /// </summary>
        private Vector3[] m_corners = new Vector3[10];
        private System.Random m_RNG = new System.Random();
        public override void OnAwake()
        {
            base.OnAwake();
            m_navMeshAgent = GetComponent<NavMeshAgent>();
        }
        public override void OnStart()
        {
            // No teleport is tried while the character is already acting, which makes OnUpdate
            // fail.
            if (!m_commandSent && !m_characterAccessor.IsActing())
            {
                m_canTeleport = GetTeleportPosition(ref m_teleportPosition);

                if (m_canTeleport)
                {
                    PerformTeleport();
                    m_commandSent = true;
                }
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (!m_canTeleport || !m_commandSent)
            {
                return TaskStatus.Failure;
            }
            else if (m_characterAccessor.IsActing())
            {
                // Keeps running while the character acts after the command.
                return TaskStatus.Running;
            }
            else
            {
                return TaskStatus.Success;
            }

        }

        public override void OnEnd()
        {
            m_commandSent = false;
        }

        /// <summary>
        /// Subclasses can override this to send a different command with the computed
        /// m_teleportPosition.
        /// </summary>
        protected virtual void PerformTeleport()
        {
            m_commandsReceiver.NotifyTeleport(m_skillIndex.Value, m_teleportPosition);
        }

        /// <summary>
        /// Returns true if a valid position is found
        /// </summary>
        protected bool GetTeleportPosition(ref Vector3 teleportPosition)
        {
            Targetable target = m_characterAccessor.GetTarget();

            if(target == null)
            {
                return false;
            }

            Vector3 casterPosition = this.transform.position;
            Vector3 targetPosition = target.transform.position;

            switch (m_teleportType)
            {
                case TeleportType.CloserToTarget:
                {
                    float actualTargetDistance = (casterPosition - targetPosition).magnitude;

                    // Make sur the caster doesnt go further away than max distance
                    float maxTeleportDistance = Mathf.Min(m_maxDistance.Value, actualTargetDistance - m_minDistance.Value);

                    // If no movement (too small to be an actual move) aborts
                    if (maxTeleportDistance <= 0.1f)
                    {
                        return false;
                    }

                    Vector3 dirToTarget = (targetPosition - casterPosition).normalized;
                    teleportPosition = casterPosition + (dirToTarget * maxTeleportDistance);
                    break;
                }
                case TeleportType.AwayFromTarget:
                {
                    Vector3 dirToMove = (casterPosition - targetPosition).normalized;
                    // Moves the full m_maxDistance directly away from the target; m_minDistance is
                    // not used here.
                    teleportPosition = casterPosition + (dirToMove * m_maxDistance.Value);
                    break;
                }
                case TeleportType.AroundTarget:
                {
                    float rand = (float)m_RNG.NextDouble() * 360;
                    // Uses a random angle in [0, 360) and a radius between min and max; e.g. min
                    // 2, max 4 and a draw of 0.5 give a radius of 3.
                    float range = (float)m_RNG.NextDouble() * (m_maxDistance.Value - m_minDistance.Value) + m_minDistance.Value;
                    Vector3 offset = Quaternion.AngleAxis(rand, Vector3.up) * (Vector3.right * range);
                    teleportPosition = targetPosition + offset;
                    break;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException("Couldn't find a behaviour for TeleportType : " + m_teleportType.ToString());
                }
            }

            // Compute path to destination
            m_navMeshAgent.CalculatePath(teleportPosition, m_path);
            int nbCorners = m_path.GetCornersNonAlloc(m_corners);

            // If we found at least 1 path corner, the destionation is a successful corner (path is cornerStart => corners => cornerEnd)
            if (nbCorners >= 1)
            {
                // The last corner is the path's end, so the teleport lands where the path ends
                // rather than at the raw requested point.
                teleportPosition = m_corners[nbCorners - 1];
                return true;
            }
            else
            {
                // No corners means no path was found, so there is no teleport.
                return false;
            }
        }
        
    }
}

using UnityEngine;
using UnityEngine.AI;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

using Rendavio;

using System;

namespace WelroLor
{
    /// <summary>
    /// Strafes around the target, always moving perpendicular to it, with the direction chosen at
    /// random at each start and the speed ramping up every tick.
    /// </summary>
    [TaskDescription("Makes the entity turn around its target in a random dir.")]
    [TaskCategory("Mighty")]
    public sealed class TurnAroundTarget : MightyAIAction
    {
        private float m_speed;

        private NavMeshAgent m_navMeshAgent;

        private int m_turnDir = 0;

        public SharedFloat m_moveSpeed = 1.0f;
        public SharedFloat m_acceleration = 1.0f;

        public SharedBool m_useRayCasts = false;

        private NavMeshPath m_path = new NavMeshPath();
        /// <summary>
        /// Only the first two corners are needed: the start and the next waypoint.
        /// </summary>
        private Vector3[] m_corners = new Vector3[2];

        // Used to check if target is in a corner, so we can stop following it and attack it.
        private Vector3[] m_dirs;
        private int m_nbRayCasts = 8;
        private float m_rayCastDist = 3;
        private RaycastHit[] m_hits;
        private int m_layer;

        public override void OnAwake()
        {
            base.OnAwake();
            m_navMeshAgent = GetComponent<NavMeshAgent>();

            // Bit mask for the two environment layers used by the corner raycasts.
            m_layer = 1 << MightyGlobals.GetEnvironmentCollisionLayer() | 1 << MightyGlobals.GetEnvironmentMinusProjectileCollisionLayer();

            m_dirs = new Vector3[m_nbRayCasts];
            m_hits = new RaycastHit[m_nbRayCasts];

            // Builds 8 horizontal unit directions spaced 45 degrees apart, starting along +X.
            Vector3 dirDelta = new Vector3(1.0f, 0.0f, 0.0f);
            Quaternion rotation = Quaternion.AngleAxis(360f / m_nbRayCasts, Vector3.up);

            for (int i = 0; i < m_nbRayCasts; i++)
            {
                m_dirs[i] = dirDelta;
                dirDelta = rotation * dirDelta;
            }
        }

        public override void OnStart()
        {
            // The speed restarts at zero on every run, so movement always ramps up from
            // standstill.
            m_speed = 0;

            // -1 => minus turn direction
            m_turnDir = UnityEngine.Random.value > 0.5f ? 1 : -1;
        }

        public override TaskStatus OnUpdate()
        {
            Targetable target = m_characterAccessor.GetTarget();

            // Cancel if there is no target or if the entity is already in its attacking state
            if (target == null || m_characterAccessor.IsActing())
            {
                return TaskStatus.Failure;
            }

            Vector3 selfPos = transform.position;
            Vector3 targetPos = target.transform.position;

            // Target is in a corner -> its actually easier to kill it there and we avoid bugs like goin through the wall
            if (m_useRayCasts.Value && TargetIsInCorner(targetPos))
            {
                return TaskStatus.Failure;
            }

            // Dir to evade target
            Vector3 newDir = (targetPos - selfPos).normalized;

            // swap x & z to get the perpendicular dir
            newDir = new Vector3(newDir.z * m_turnDir, 0.0f, newDir.x * -m_turnDir); // *-turn dir to reverse dir

            // The goal is one unit ahead; it is used only to find the next nav-mesh waypoint.
            Vector3 destination = selfPos + newDir.normalized;

            // Compute path to destination
            m_navMeshAgent.CalculatePath(destination, m_path);
            int nbCorners = m_path.GetCornersNonAlloc(m_corners);

            // If the path is made of less than 2 corners, the dir isn't bkay
            if (nbCorners >= 2)
            {
                Vector3 currentDest = m_corners[1];
                newDir = (currentDest - selfPos).normalized;

                // Acceleration is added once per tick with no delta time, so the ramp depends on
                // frame rate; the speed is capped at m_moveSpeed.
                m_speed = Mathf.Clamp(m_speed + m_acceleration.Value, 0, m_moveSpeed.Value);
                m_commandsReceiver.NotifyMove(newDir, m_speed);
                return TaskStatus.Running;
            }
            else
            {
                return TaskStatus.Failure;
            }

        }

        private bool TargetIsInCorner(Vector3 targetPos)
        {
            int nbOfWalls = 0;

            for (int i = 0; i < m_dirs.Length; i++)
            {
                // A single wall within m_rayCastDist in any direction counts as a corner, so the
                // loop stops at the first hit.
                if (Physics.Raycast(targetPos, m_dirs[i], out m_hits[i], m_rayCastDist, m_layer))
                {
                    ++nbOfWalls;
                    break;
                }
            }

            return nbOfWalls > 0;
        }

        public override void OnEnd()
        {
            m_commandsReceiver.NotifyStopMovement();
        }
    }
}

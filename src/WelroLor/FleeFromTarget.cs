/*
 * Moves the entity away from its target along the navmesh until it is far enough, turning to face
 * the target when no path exists. ComputeFleeingPoint picks a direction by raycasting around the
 * entity every m_rayCastFreq seconds, or sooner if the chosen direction becomes blocked. OnUpdate
 * paths one unit along that direction and moves toward the first waypoint. m_currentIndex and
 * m_weights carry the choice and the per-direction penalties between updates.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Rendavio;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Makes the entity flees its target, if no path is found it will automatically turn to face its target.")]
	public sealed class FleeFromTarget : MightyAIAction
	{
		public SharedFloat m_minDistance;
		public SharedFloat m_multiplier = 1.0f;

		private NavMeshAgent m_navMeshAgent;
		private NavMeshPath m_path = new NavMeshPath();
		private Vector3[] m_corners = new Vector3[2];
		private Vector3[] m_dirs;
		private RaycastHit[] m_hits;
		private float[] m_weights;
		private int m_layer;

		private int m_nbRayCasts = 8;
		private float m_rayCastDist = 5.0f;
		private float m_rayCastFreq = 2.0f;
		private float m_rayCastMinDist = 2.0f;
		private float m_rayCastWeightInc = 0.01f;

		private float m_timer;

		private int m_currentIndex;

		public FleeFromTarget() : base()
		{

		}

		public override void OnAwake()
		{
			base.OnAwake();
			m_navMeshAgent = GetComponent<NavMeshAgent>();
			m_layer = (1 << MightyGlobals.GetEnvironmentCollisionLayer() | (1 << MightyGlobals.GetEnvironmentMinusProjectileCollisionLayer()));
			m_dirs = new Vector3[m_nbRayCasts];
			m_hits = new RaycastHit[m_nbRayCasts];
			m_weights = new float[8];
			// Builds eight unit directions in the horizontal plane, 45 degrees apart and starting
			// along +X, all at full weight.
			Vector3 dir = new Vector3(1.0f, 0.0f, 0.0f);
			var q = Quaternion.AngleAxis(360.0f / m_nbRayCasts, Vector3.up);
			for(int i = 0; i < m_nbRayCasts; ++i)
			{
				m_dirs[i] = dir;
				dir = q * dir;
				m_weights[i] = 1.0f;
			}
		}

		public override void OnStart()
		{
			m_timer = 0.0f;
		}

		public override TaskStatus OnUpdate()
		{
			Targetable currentTarget = m_characterAccessor.GetTarget();
			if (currentTarget == null)
			{
				return TaskStatus.Failure;
			}
			var pos = transform.position;
			var targetPos = currentTarget.transform.position;

			var dir = -(targetPos - pos);
			var pt = m_dirs[m_currentIndex];
			if (m_timer <= 0.0f)
			{
				pt = ComputeFleeingPoint(pos, targetPos);
				m_timer = m_rayCastFreq;
			}
			else
			{
				if (Physics.Raycast(pos, m_dirs[m_currentIndex], m_rayCastDist, m_layer))
				{
					// Subtracting the frame time below makes the zeroed timer negative, so the
					// next update recomputes the direction.
					m_timer = 0.0f;
				}
				m_timer -= TimeManager.GameDeltaTime;
			}

			m_navMeshAgent.CalculatePath(pos + pt, m_path);
			int count = m_path.GetCornersNonAlloc(m_corners);

			// dir runs from the target to the entity, so its length is the distance between their
			// centres.
			if (dir.magnitude >=  (m_minDistance.Value * m_multiplier.Value))
			{
				return TaskStatus.Success;
			}
			else if (count >= 2)
			{
				var movePos = m_corners[1];
				dir = (movePos - pos).normalized;
				m_commandsReceiver.NotifyMove(dir, 1.0f);
				return TaskStatus.Running;
			}
			
			// Fewer than two corners means there is no usable path, so the entity turns to face
			// the target and the task still succeeds.
			m_commandsReceiver.NotifyTurnToTarget(currentTarget);
			return TaskStatus.Success;
		}

		/// <summary>
		/// A blocked ray sets its weight to 0, and each clear cast adds 0.01 back, so a blocked
		/// direction needs 100 clear casts to regain full weight. Each end point, hit or
		/// full-length, that lies at least m_rayCastMinDist away scores its distance from the
		/// target times its weight. For example, a point 12 away at weight 0.02 scores 0.24 and
		/// loses to a point 6 away at weight 1. Returns zero if no direction qualifies.
		/// </summary>
		private Vector3 ComputeFleeingPoint(Vector3 origin, Vector3 target)
		{
			float maxDist = 0.0f;
			Vector3 bestDir = Vector3.zero; 
			
			// Cast rays around the AI to select a direction furthest from the target and with enough space to move in.
			for (int j = 0; j < m_nbRayCasts; ++j)
			{
				Vector3 p;
				if (Physics.Raycast(origin, m_dirs[j], out m_hits[j], m_rayCastDist, m_layer))
				{
					p = m_hits[j].point;
					m_weights[j] = 0.0f;
				}
				else
				{
					p = origin + (m_dirs[j] * m_rayCastDist);
					m_weights[j] = Mathf.Clamp(m_weights[j] + m_rayCastWeightInc, 0.0f, 1.0f);
				}

				Debug.DrawRay(origin, m_dirs[j] * m_rayCastDist * m_weights[j], Color.green);

				if (Vector3.Distance(p, origin) >= m_rayCastMinDist)
				{
					float dist = Vector3.Distance(p, target) * m_weights[j];

					if (dist > maxDist)
					{
						maxDist = dist;
						bestDir = m_dirs[j];
						m_currentIndex = j;
					}
				}
			}
			return bestDir;
		}

		public override void OnEnd()
		{
			m_commandsReceiver.NotifyStopMovement();
		}
	}
}

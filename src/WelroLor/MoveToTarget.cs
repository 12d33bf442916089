/*
 * Steers the entity along a navmesh path toward its target until the edge-to-edge gap reaches the
 * stop distance, slowing as it gets close. Each OnUpdate recomputes the gap, a speed intensity and
 * a fresh path, then sends a move toward the first waypoint. OnEnd stops movement.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Makes the entity move to its target.")]
	public sealed class MoveToTarget : MightyAIAction
    {
		public SharedFloat m_minDistance;
		public SharedFloat m_multiplier = 1.0f;
		public SharedBool m_brakeWhenClose = true;
		public SharedBool m_useNewBrakeSystem = false;
		public SharedFloat m_brakeIntensity = 5.0f;
		public SharedFloat m_brakeDistance = 3.0f;

		private NavMeshAgent m_navMeshAgent;
		private NavMeshPath m_path = new NavMeshPath();
		private Vector3[] m_corners = new Vector3[2];
		private float m_radius;

		public MoveToTarget() : base()
		{	
		}

		public override void OnAwake()
		{
			base.OnAwake();
			m_navMeshAgent = GetComponent<NavMeshAgent>();
			m_radius = m_characterAccessor.GetTargetable().Radius;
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
			Vector3 dir = (targetPos - pos).normalized;
			// The gap is the centre distance minus both radii.
			float dist =  (targetPos - pos).magnitude - currentTarget.Radius - m_radius;
			if ((dist) <= (m_minDistance.Value * m_multiplier.Value))
			{
				return TaskStatus.Success;
			}
			float intensity = 1.0f;

			if (m_brakeWhenClose.Value)
			{
				if (m_useNewBrakeSystem.Value)
				{
					// Maps the gap linearly onto 0 to 1 between the minimum distance and
					// m_brakeDistance; with minimum 1, brake distance 3 and a gap of 2, the
					// intensity is 0.5. This uses m_minDistance without the multiplier.
					intensity = Mathf.Clamp01((dist - m_minDistance.Value) / (m_brakeDistance.Value - m_minDistance.Value));
				}
				else
				{
					// Intensity drops once the gap is below m_brakeIntensity; a gap of 2.5 with a
					// value of 5 gives 0.5.
					intensity = Mathf.Clamp01(dist / m_brakeIntensity.Value);
				}
			}

			m_navMeshAgent.CalculatePath(targetPos, m_path);
			int count = m_path.GetCornersNonAlloc(m_corners);

			if (count >= 2)
			{
				var movePos = m_corners[1];
				dir = (movePos - pos).normalized;
				m_commandsReceiver.NotifyMove(dir, intensity);
				return TaskStatus.Running;
			}
			// Without a path of at least two corners the target cannot be reached, so the task
			// fails.
			return TaskStatus.Failure;
		}

		public override void OnEnd()
		{
			m_commandsReceiver.NotifyStopMovement();
		}
	}
}

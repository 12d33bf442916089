/*
 * Succeeds when the entity faces its current target within a cosine threshold, and fails when
 * there is no target.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Is the entity facing its target?")]
	public sealed class IsFacingTarget : MightyAIConditional
	{
		public float m_dotThreshold = 1.0f;

		public IsFacingTarget() : base()
		{
		}

		public override TaskStatus OnUpdate()
		{
			Targetable current = m_characterAccessor.GetTarget();
			if (current)
			{
				// Both vectors are reversed (target-to-entity and backward), which leaves the dot
				// product unchanged. The product ranges from -1 to 1, so the default threshold of
				// 1.0 passes only exact alignment, while 0.7 allows about 45 degrees.
				Vector3 fromEntityToTarget = (transform.position - current.transform.position).normalized;
				Vector3 entityForward = -transform.forward;
				float dot = Vector3.Dot(fromEntityToTarget, entityForward);
				return (dot >= m_dotThreshold) ? TaskStatus.Success : TaskStatus.Failure;
			}
			return TaskStatus.Failure;
		}
	}
}

/*
 * Checks whether an entity of the chosen kind is within detection range, measured as the gap
 * between the two bodies rather than between their centres. OnAwake caches the owner's side and
 * radius and wraps GetClosestEntity in a TargetRule. OnUpdate either tests the current target with
 * that function directly or maps the target type to a side and passes side and rule to
 * MightyTargetManager.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Is the entity detecting an entity of this TargetType and in this range?")]
	public sealed class Detect : MightyAIConditional
	{
		public TargetTypes m_targetType;
		public SharedFloat m_detectRange;
		public SharedFloat m_multiplier = 1.0f;
		private TargetableSide m_side = TargetableSide.All;

		private TargetRule m_rule;
		private float m_radius;

		public Detect() : base()
		{
		}

		public override void OnAwake()
		{
			base.OnAwake();
			m_rule = new TargetRule(GetClosestEntity);
			var targetable = m_characterAccessor.GetTargetable();
			m_side = targetable.Side;
			m_radius = targetable.Radius;
		}

		public override TaskStatus OnUpdate()
		{
			if (m_targetType == TargetTypes.Target)
			{
				Targetable currentTarget = m_characterAccessor.GetTarget();
				if (currentTarget != null)
				{
					// A result of -1 means out of range; any value of 0 or more, including
					// touching, counts as detected.
					return GetClosestEntity(gameObject.transform, currentTarget) >= 0.0f ? TaskStatus.Success : TaskStatus.Failure;
				}
				return TaskStatus.Failure;
			}

			var side = TargetableSide.None;
			switch (m_targetType)
			{
				case TargetTypes.None:
					return TaskStatus.Failure;

				case TargetTypes.Self:
					return TaskStatus.Success;

				case TargetTypes.Ally:
					// Allies share the owner's side, so a Monster looks for Monsters and any other
					// side looks for Humans; the Enemy case below swaps these.
					side = (m_side == TargetableSide.Monster) ? TargetableSide.Monster : TargetableSide.Human;
					break;

				case TargetTypes.Enemy:
					side = (m_side == TargetableSide.Monster) ? TargetableSide.Human : TargetableSide.Monster;
					break;

				default:
					break;
			}

			Targetable closestTarget = MightyTargetManager.GetTarget(transform, side, m_rule);
			return closestTarget != null ? TaskStatus.Success : TaskStatus.Failure;
		}

		/// <summary>
		/// Returns the edge-to-edge distance, clamped at 0, when it is within m_detectRange times
		/// m_multiplier, and -1 otherwise. Example: centres 10 apart with radii 1 and 0.5 give 8.5.
		/// With range 8 and multiplier 1 the result is -1; with multiplier 1.5 (limit 12) it is
		/// 8.5.
		/// </summary>
		private float GetClosestEntity(Transform origin, Targetable target)
		{
			float dist = 0.0f;
			dist = (origin.position - target.transform.position).magnitude - m_radius - target.Radius;
			dist = Mathf.Max(0.0f, dist);
			return dist <= (m_detectRange.Value * m_multiplier.Value) ? dist : -1.0f;
		}
	}
}

/*
 * Behavior tree action that targets the character of the requested side that was hit most
 * recently. It scores candidates by time since their last hit and pushes those beyond
 * m_minDistance to float.MaxValue. It fails for None or Self, when nothing is found, or when the
 * result has a hit timestamp of 0.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Makes the entity target the latest hit character of the specified type (ally / ennemy).")]
	public class TargetLastHitCharacter : MightyAIAction
	{
		public TargetTypes m_targetType;
		public SharedFloat m_minDistance;

		// custom components
		private TargetableSide m_currentSide;
		private TargetRule m_rule;
		
		public override void OnAwake()
		{
			base.OnAwake();

			// The side comes from the GameCharacter's target component and is read once on awake.
			m_currentSide = gameObject.GetComponent<GameCharacter>().TargetComponent.CharacterSide;
			m_rule = new TargetRule(GetLastHitTargetable);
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
					targetSide = m_currentSide == TargetableSide.Monster ? TargetableSide.Monster : TargetableSide.Human;
					break;

				case TargetTypes.Enemy:
					targetSide = m_currentSide == TargetableSide.Monster ? TargetableSide.Human : TargetableSide.Monster;
					break;
			}

			Targetable target = MightyTargetManager.GetTarget(transform, targetSide, m_rule);

			// A timestamp of 0 counts as never hit.
			if (null == target || target.GetHitTimeStamp() == 0)
			{
				return TaskStatus.Failure;
			}
			else
			{
				m_commandsReceiver.NotifySetTarget(target);

				return TaskStatus.Success;
			}
		}

		// Lowest is best
		private float GetLastHitTargetable(Transform origin, Targetable target)
		{ 
			float hitTimestamp = target.GetHitTimeStamp();
			// E.g. Time.time 10 and a hit at 7 give 3, which beats a hit at 4 that gives 6.
			float timeDiff = Time.time - hitTimestamp;
			// Squared distance is compared with the squared m_minDistance below: a value of 5
			// keeps candidates up to 25 squared units away.
			float distSqr = (origin.position - target.transform.position).sqrMagnitude;

			// Skip target out of range
			if(distSqr > Mathf.Pow(m_minDistance.Value, 2))
			{
				return float.MaxValue;
			}

			// return time since last hit
			return timeDiff;
		}
	}
}

/*
 * Turns the entity from its current facing toward a random horizontal direction over time, then
 * succeeds. OnStart picks X and Z components in -1 to 1, normalizes them and resets the blend.
 * OnUpdate advances the blend and sends a move of intensity 0.01 along the interpolated direction.
 */
using UnityEngine;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Rendavio;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Makes the entity turn in a random dir.")]
	public sealed class Sentry : MightyAIAction
	{
		public float m_speed = 1.0f;
		private Vector3 m_baseDir;
		private Vector3 m_sentryDir;
		private float m_blend;

		public Sentry() : base()
		{
		}

		public override void OnStart()
		{
			m_baseDir = gameObject.transform.forward;
			m_sentryDir = new Vector3(2.0f * Random.value - 1.0f, 0.0f, 2.0f * Random.value - 1.0f);
			m_sentryDir.Normalize();
			m_blend = 0.0f;
		}

		public override TaskStatus OnUpdate()
		{
			// The blend grows by frame time times m_speed, so with m_speed 1 the turn takes one
			// second of game time and with 2 it takes half a second.
			m_blend = Mathf.Clamp01(m_blend + (TimeManager.GameDeltaTime * m_speed));
			var dir = Vector3.Lerp(m_baseDir, m_sentryDir, m_blend);
			m_commandsReceiver.NotifyMove(dir.normalized, 0.01f);
			return m_blend < 1.0f ? TaskStatus.Running : TaskStatus.Success;
		}

		public override void OnEnd()
		{
			m_commandsReceiver.NotifyStopMovement();
		}
	}
}

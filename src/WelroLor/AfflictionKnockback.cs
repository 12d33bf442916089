/*
 * Pushes the afflicted character straight away from the source character on the ground plane.
 * Start fixes a horizontal direction and obtains an initial velocity and acceleration for the
 * configured distance and duration from ExtendedMath.ComputeAccV0. Update then moves the character
 * at the current velocity, adds acceleration times game delta time and reapplies the fetters. Once
 * the velocity reaches zero or below, Update calls Stop.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public sealed class AfflictionKnockback : SimpleAffliction<AfflictionKnockbackEffectData>
    {
        private Vector3 m_Direction;

        private float m_Acceleration;
        private float m_Velocity;

        private float m_Timer;

        public AfflictionKnockback(AfflictionData afflictionData, AfflictionKnockbackEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData) 
        {
        }

        public override float GetProgress()
        {
            return Mathf.Min(m_Timer, m_AfflictionEffectData.m_Duration) / m_AfflictionEffectData.m_Duration;
        }

        public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, AfflictionDataModifiers afflictionDataModifiers)
        {
            // Without a source character resolved from sourceId there is no push origin, so
            // nothing starts and the stack count is untouched.
            GameCharacter source = WelroLorEntitiesManager.Instance.GetCharacter(sourceId);
            if (source == null)
            {
                return;
            }

            base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, afflictionDataModifiers);
            SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);

            Vector3 characterPositon = character.transform.position;
            Vector3 sourcePosition = source.transform.position;
            
            // Y is zeroed to keep the push horizontal; if both positions coincide, the normalized
            // vector is zero and the character does not move.
            m_Direction = new Vector3(characterPositon.x - sourcePosition.x,
                                      0.0f,
                                      characterPositon.z - sourcePosition.z);
            m_Direction = m_Direction.normalized;

            // Uses the unscaled distance and duration, so afflictionDataModifiers does not stretch
            // a knockback.
            ExtendedMath.ComputeAccV0(m_AfflictionEffectData.m_Distance, m_AfflictionEffectData.m_Duration, ref m_Acceleration, ref m_Velocity);
            ++m_StackCount;

            // timer update
            m_Timer = 0.0f;
        }

        public override void Update(GameCharacter character)
        {
            // The end condition is the velocity, not m_Timer; the timer only feeds GetProgress.
            if (m_Velocity <= 0.0f)
            {
                Stop(character);
                return;
            }

            SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);

            // move
            character.MovementComponent.RawMove(m_Direction, m_Velocity);

            // update value
            m_Velocity += m_Acceleration * TimeManager.GameDeltaTime;

            // timer update
            m_Timer += TimeManager.GameDeltaTime;

            base.Update(character);
        }

        public override void Stop(GameCharacter character)
        {
            --m_StackCount;
            base.Stop(character);
        }
    }
}

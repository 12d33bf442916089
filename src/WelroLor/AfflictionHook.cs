using Rendavio;
using UnityEngine;


namespace WelroLor
{
    /// <summary>
    /// Pulls the target in the ground plane toward the point where the source action landed,
    /// decelerating until it stops.
    /// </summary>
    public sealed class AfflictionHook : SimpleAffliction<AfflictionHookEffectData>
    {
        private Vector3 m_Source;
        private Vector3 m_Direction;

        private float m_Acceleration;
        private float m_Velocity;

        private float m_Timer;

        public AfflictionHook(AfflictionData afflictionData, AfflictionHookEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData)
        {
        }

        /// <summary>
        /// An normalized float value representing the elapsed time of an application on a character.
        /// </summary>
        /// <returns>A normalized float value representing the elapsed time of an application on a character.
        /// It is generally used for UI purpose.</returns>
        public override float GetProgress()
        {
            return Mathf.Min(m_Timer, m_AfflictionEffectData.m_Duration) / m_AfflictionEffectData.m_Duration;
        }

        public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, AfflictionDataModifiers afflictionDataModifiers)
        {
            // Without a live source there are no radii to keep clear, so the hook is ignored and
            // no state changes.
            GameCharacter source = WelroLorEntitiesManager.Instance.GetCharacter(sourceId);
            if (source == null)
            {
                return;
            }

            base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, afflictionDataModifiers);

            // The pull target is the action's position, fixed at start, not the source's later
            // position.
            m_Source = sourceActionFormReport.Position;
            SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);

            float sourceRadius = source.MovementComponent.GetRadius();
            float characterRadius = character.MovementComponent.GetRadius();
            Vector3 targetToSourceDirectionRaw = ComputeTargetToSourceDistanceRaw(character);

            float targetToSourceDistance = ComputeTargetToSourceDistance(targetToSourceDirectionRaw);
            m_Direction = ComputeDirection(character);

            // prevent overlapping
            float effectDistance = targetToSourceDistance - sourceRadius - characterRadius - m_AfflictionEffectData.m_DistanceSafe;

            // 0.0f prevent the character to move away from its current position by mistake
            // m_Distance caps the distance the character is pulled
            float distance = Mathf.Min(Mathf.Max(0.0f, effectDistance), m_AfflictionEffectData.m_Distance);

            // Sets a start speed and negative acceleration that cover the distance within the
            // duration; a zero distance gives zero speed, ending the hook next update.
            ExtendedMath.ComputeAccV0(distance, m_AfflictionEffectData.m_Duration, ref m_Acceleration, ref m_Velocity);
            ++m_StackCount;

            // timer update
            m_Timer = 0.0f;
        }

        public override void Update(GameCharacter character)
        {
            // Movement ends once deceleration drives the speed to zero or below, not when the
            // timer runs out.
            if (m_Velocity <= 0.0f)
            {
                Stop(character);
                return;
            }

            SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);

            // recompute value
            m_Direction = ComputeDirection(character);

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

        private Vector3 ComputeDirection(GameCharacter character)
        {
            Vector3 targetToSourceDirectionRaw = ComputeTargetToSourceDistanceRaw(character);
            return ComputeDirection(targetToSourceDirectionRaw);
        }

        /// <param name="targetToSourceDirectionRaw">space delta between target position and source position</param>
        /// <returns>proper direction to the source point from the target</returns>
        private Vector3 ComputeDirection(Vector3 targetToSourceDirectionRaw)
        {
            return targetToSourceDirectionRaw.normalized;
        }

        /// <param name="character">the hooked character</param>
        /// <returns>The distance between the source with the character</returns>
        private float ComputeTargetToSourceDistance(GameCharacter character)
        {
            Vector3 targetToSourceDirectionRaw = ComputeTargetToSourceDistanceRaw(character);
            return ComputeTargetToSourceDistance(targetToSourceDirectionRaw);
        }

        /// <param name="targetToSourceDirectionRaw">space delta between caster position and source position</param>
        /// <returns>The distance between the two points</returns>
        private float ComputeTargetToSourceDistance(Vector3 targetToSourceDirectionRaw)
        {
            return targetToSourceDirectionRaw.magnitude;
        }

        /// <param name="character">the hooked character</param>
        /// <returns>Space in world units between the source position and the target</returns>
        private Vector3 ComputeTargetToSourceDistanceRaw(GameCharacter character)
        {
            Vector3 sourcePosition = m_Source;
            Vector3 targetPosition = character.transform.position;

            // Height is dropped so the pull stays horizontal.
            Vector3 directionRaw = new Vector3(sourcePosition.x - targetPosition.x,
                                               0.0f,
                                               sourcePosition.z - targetPosition.z);
            return directionRaw;
        }
    }
}

using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class AfflictionStun : SimpleAffliction<AfflictionStunEffectData>
    {
        // state management
        private float m_Timer;

        public AfflictionStun(AfflictionData afflictionData, AfflictionStunEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData)
        {
        }

        /// <summary>
        /// An normalized float value representing the elapsed time of an application on a character.
        /// </summary>
        /// <returns>A normalized float value representing the elapsed time of an application on a character.
        /// It is generally used for UI purpose.</returns>
        public override float GetProgress()
        {
            // Rises from 0 to 1 as the timer counts down from its modified duration.
            return 1.0f - Mathf.Max(m_Timer, 0.0f) / m_AfflictionEffectData.m_Duration;
        }
        
        public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, AfflictionDataModifiers afflictionDataModifiers)
        {
            base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, afflictionDataModifiers);
            // The duration modifier scales how long the stun lasts.
            m_Timer = m_AfflictionEffectData.m_Duration * afflictionDataModifiers.Duration;
            
            SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);
            ++m_StackCount;
        }

        public override void Update(GameCharacter character)
        {
            if (m_Timer <= 0.0f)
            {
                Stop(character);
                return;
            }

            // Reapplied every frame to keep the fetter held.
            SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);

            m_Timer -= TimeManager.GameDeltaTime;

            base.Update(character);
        }

        public override void Stop(GameCharacter character)
        {
            --m_StackCount;
            base.Stop(character);
        }
    }
}

using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class AfflictionSilence : SimpleAffliction<AfflictionSilenceEffectData>
    {
        // state management
        private float m_Timer;

        public AfflictionSilence(AfflictionData afflictionData, AfflictionSilenceEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData)
        {
        }

        /// <summary>
        /// An normalized float value representing the elapsed time of an application on a character.
        /// </summary>
        /// <returns>A normalized float value representing the elapsed time of an application on a character.
        /// It is generally used for UI purpose.</returns>
        public override float GetProgress()
        {
            // Counts up from 0 to 1 as the countdown runs; it uses the unmodified duration.
            return 1.0f - Mathf.Max(m_Timer, 0.0f) / m_AfflictionEffectData.m_Duration;
        }

        public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, AfflictionDataModifiers afflictionDataModifiers)
        {
            base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, afflictionDataModifiers);

            // Scaled by the duration modifier.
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

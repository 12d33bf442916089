using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class AfflictionImmobilize : SimpleAffliction<AfflictionImmobilizeEffectData>
    {
        // state management
        private float m_Timer;

        public AfflictionImmobilize(AfflictionData afflictionData, AfflictionImmobilizeEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData)
        {
        }

        /// <summary>
        /// An normalized float value representing the elapsed time of an application on a character.
        /// </summary>
        /// <returns>A normalized float value representing the elapsed time of an application on a character.
        /// It is generally used for UI purpose.</returns>
        public override float GetProgress()
        {
            // Timer counts down, so progress rises from 0 to 1; it uses the unmodified duration,
            // so a modifier above 1 reads below 0 at first.
            return 1.0f - Mathf.Max(m_Timer, 0.0f) / m_AfflictionEffectData.m_Duration;
        }

        public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, AfflictionDataModifiers afflictionDataModifiers)
        {
            base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, afflictionDataModifiers);

            // The duration modifier scales how long it lasts.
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

            // Reapplied every frame so the fetter stays set while other systems may clear it.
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

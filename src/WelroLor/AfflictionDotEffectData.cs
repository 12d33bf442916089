/*
 * Configuration asset for a damage-over-time affliction. Damage is either a fixed amount or a
 * multiplier on a stats roll, spread over m_TickCount ticks, and it builds an AfflictionDot.
 */
using UnityEngine;

namespace WelroLor
{
    public sealed class AfflictionDotEffectData : AfflictionEffectData
    {
        public DamageParametersType m_DamageParametersType = DamageParametersType.Stats;

        public float m_Damage = 1f;

        public int m_TickCount = 2;

        public override AfflictionType GetAfflictionType()
        {
            return AfflictionType.Dot;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData)
        {
            return new AfflictionDot(afflictionData, this);
        }
    }
}

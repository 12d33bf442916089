/*
 * Configuration asset for a knockback. It holds the fetters applied during the push, with bit 0
 * set by default, and the push distance, and builds an AfflictionKnockback.
 */
using UnityEngine;

namespace WelroLor
{
    public sealed class AfflictionKnockbackEffectData : AfflictionEffectData
    {
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent((byte)1 << 0); // movement fetter

        public float m_Distance = 1f;

        public override AfflictionType GetAfflictionType()
        {
            return AfflictionType.Knockback;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData)
        {
            return new AfflictionKnockback(afflictionData, this);
        }
    }
}

/*
 * Configuration asset for a stun affliction. It holds the fetters applied while the stun lasts,
 * bit 0 by default, and builds an AfflictionStun bound to this asset.
 */
using UnityEngine;

namespace WelroLor
{
    public sealed class AfflictionStunEffectData : AfflictionEffectData
    {
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent((byte)1 << 0);

        public override AfflictionType GetAfflictionType()
        {
            return AfflictionType.Stun;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData)
        {
            return new AfflictionStun(afflictionData, this);
        }
    }
}

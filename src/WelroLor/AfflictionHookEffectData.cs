/*
 * Configuration asset for a hook that pulls the target toward the source. It holds the fetters
 * applied during the pull, the maximum pull distance and a clearance kept from the source, and
 * builds an AfflictionHook.
 */
using UnityEngine;

namespace WelroLor
{
    public sealed class AfflictionHookEffectData : AfflictionEffectData
    {
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent((byte)1 << 0);

        public float m_Distance = 1f;

        public float m_DistanceSafe = 1f;

        public override AfflictionType GetAfflictionType()
        {
            return AfflictionType.Hook;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData)
        {
            return new AfflictionHook(afflictionData, this);
        }
    }
}

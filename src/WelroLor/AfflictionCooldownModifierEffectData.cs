/*
 * Configuration asset for a cooldown-modifier affliction. It holds the fetters to apply and a
 * value read either as relative or as absolute according to m_IsValueRelative, and it builds an
 * AfflictionCooldownModifier bound to itself.
 */
using UnityEngine;

namespace WelroLor
{
    public sealed class AfflictionCooldownModifierEffectData : AfflictionEffectData
    {
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent((byte)0);

        /// <summary>
        /// In the default relative mode, -1 stands for a factor of 0 under the (factor - 1)
        /// convention below.
        /// </summary>
        public float m_Value = -1f;

        // true: represent (factor - 1.0f) from current cooldown
        // false: represent target value
        public bool m_IsValueRelative = true;

        public override AfflictionType GetAfflictionType()
        {
            return AfflictionType.CooldownModifier;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData)
        {
            return new AfflictionCooldownModifier(afflictionData, this);
        }
    }
}

/*
 * Heals every current target by the effect's value scaled by PowerRatio; nothing is pooled or
 * reset.
 */
using UnityEngine;

namespace WelroLor {
    public class HealEffectLogic : ActionEffectLogic {
        public HealEffectLogic(HealEffect effect) : base(effect) {
        }

        public override void Initialize(IMightyActionSource source) {
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
            HealEffect healEffect = (HealEffect)m_effect;
            int effectTargetsCount = m_effectTargets.Count;

            // Example: m_HealParametersValue 20 with PowerRatio 1.5 gives 30. The Relative branch,
            // the Fixed branch and any other type all pass this same amount to Targetable.Heal,
            // one call per target.
            float healAmount = healEffect.m_HealParametersValue * healEffect.PowerRatio;
            switch(healEffect.m_HealParametersType) {
                case HealParametersType.Relative:
                    for(int i = 0; i < effectTargetsCount; i++) {
                        Targetable target = m_effectTargets[i];
                        target.Heal(healAmount);
                    }
                    break;
                    
                case HealParametersType.Fixed:
                default:
                    for(int i = 0; i < effectTargetsCount; i++) {
                        Targetable target = m_effectTargets[i];
                        target.Heal(healAmount);
                    }
                    break;
            }
        }

        public override void Reset() {
        }
    }
}

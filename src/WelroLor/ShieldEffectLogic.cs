/*
 * Keeps one target shielded at a time. Applying shields a target, stores the source id and
 * registers a stop callback with the caster. The target receives a callback that only clears the
 * stored target. Stopping through the caster callback removes the shield with the id it was cast
 * with, then forgets the target.
 */
using UnityEngine;

namespace WelroLor {
    public class ShieldEffectLogic : ActionEffectLogic {
        private Targetable m_currentShieldedTarget;
        private StopShield m_stopShieldDelegate;
        private UnregisterShieldTargetable m_unregisterShieldDelegate;
        private ushort m_sourceId;

        public ShieldEffectLogic(ShieldEffect effect) : base(effect) {
            // Both delegates are built once and reused for every cast.
            m_stopShieldDelegate = new StopShield(this.StopShield);
            m_unregisterShieldDelegate = new UnregisterShieldTargetable(UnregisterTargetable);
        }

        public override void Initialize(IMightyActionSource source) {
            CreateSpawnedPrefabPools();
        }

        private void CreateSpawnedPrefabPools() {
            ShieldEffect shieldEffect = (ShieldEffect)m_effect;
            if(shieldEffect.m_shieldData == null || shieldEffect.m_shieldData.m_EffectsData == null) {
                return;
            }

            for(int i = 0; i < shieldEffect.m_shieldData.m_EffectsData.Count; i++) {
                PoolableChainedComposedVfx chainedComposedVfx = shieldEffect.m_shieldData.m_EffectsData[i].m_Vfx;
                if (null != chainedComposedVfx) {
                    chainedComposedVfx.CreatePools(Rendavio.PoolEmptyStrategy.Extend_Double, 10);
                }
            }
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
            // With several targets, each one replaces the previous: for [A, B] with none shielded,
            // A is shielded, then stopped, then B is shielded.
            for(int i = 0, effectTargetsCount = m_effectTargets.Count; i < effectTargetsCount; i++) {
                Targetable target = m_effectTargets[i];
                // A target that is already shielded ends the whole method, so later targets in the
                // list are skipped.
                if(m_currentShieldedTarget == target) {
                    return;
                }
                // The previous target's shield is stopped, with the source id it was cast with,
                // before it moves to the new target.
                if(m_currentShieldedTarget) {
                    this.StopShield();
                }
                m_sourceId = sourceId;
                ShieldEffect shieldEffect = (ShieldEffect)m_effect;
                target.Shield(shieldEffect.m_shieldData, sourceId, m_unregisterShieldDelegate);
                GameCharacter character = WelroLorEntitiesManager.Instance.GetCharacter(sourceId);
                character.OnCastShield(m_stopShieldDelegate);
                m_currentShieldedTarget = target;
            }
        }

        public override void Reset() {
        }

        private void StopShield() {
            if(m_currentShieldedTarget) {
                ShieldEffect shieldEffect = (ShieldEffect)m_effect;
                m_currentShieldedTarget.StopShield(shieldEffect.m_shieldData, m_sourceId);
                UnregisterTargetable();
            }
        }

        private void UnregisterTargetable() {
            // Only drops the reference; the shield itself is not stopped here.
            m_currentShieldedTarget = null;
        }
    }
}

/*
 * Applies a buff to each target and, for channeled forms, takes it back on abort. Initialize pools
 * every buff VFX. ApplyActionEffectToTargets builds a fresh BuffData per target from the effect,
 * scaled by PowerRatio and DurationRatio. Abort removes the same scaled data using the source's
 * character id.
 */
using UnityEngine;
using System;


using Rendavio;

namespace WelroLor {
	public class BuffEffectLogic : ActionEffectLogic {
		public BuffEffectLogic(BuffEffect effect) : base(effect) {
		}

        public override void Initialize(IMightyActionSource source) {
            CreateSpawnedPrefabPools();
        }

        private void CreateSpawnedPrefabPools(){
            BuffEffect buffEffect = (BuffEffect)m_effect;

            // One entry without a prefab throws, which stops pooling for the remaining entries.
            foreach (BuffVfxData vfxData in buffEffect.m_buffVfxArray) {
                if (null == vfxData.m_fxObject) {
                    throw new ArgumentNullException("VfxPrefab", "invalid BuffVfxData");
                }
                WelroLorPoolManager._CreatePoolIfNeeded(vfxData.m_fxObject, 
                                                          null, 
                                                          PoolEmptyStrategy.Extend_Double, 
                                                          10);
            }
        }

		public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
			BuffEffect buffEffect = (BuffEffect)m_effect;
			for (int i = 0, effectTargetsCount = m_effectTargets.Count; i < effectTargetsCount; i++) {
				Targetable target = m_effectTargets[i];
				// Effect data is multiplied by PowerRatio and duration by DurationRatio, and a
				// ratio of 0 makes the buff infinite. Example: m_duration 5 with DurationRatio 2
				// gives a 10-second buff; with 0 it gives an infinite one of duration 0.
				target.Buff(new BuffData(m_actionGuid,
                                         buffEffect.m_buffEffectsData * buffEffect.PowerRatio, 
                                         buffEffect.m_duration * buffEffect.DurationRatio, 
                                         buffEffect.m_buffVfxArray,
                                         sourceId,
                                         buffEffect.m_unstackable,
                                         buffEffect.DurationRatio == 0.0f ? BuffDurationType.Infinite : BuffDurationType.Seconds,
                                         buffEffect.m_isSilent,
                                         buffEffect.m_customBuffType));
			}
		}

		public override void Reset() {
		}

        public override void Abort(IMightyActionSource source, ActionFormReport sourceActionFormReport) {
            // Non-channeled buffs keep running after an abort.
            if (!sourceActionFormReport.IsChanneled) {
                return;
            }

            BuffEffect buffEffect = (BuffEffect)m_effect;
            for (int i = 0, effectTargetsCount = m_effectTargets.Count; i < effectTargetsCount; i++) {
                Targetable target = m_effectTargets[i];
                // StopBuff gets the data scaled by the current PowerRatio, which matches what Buff
                // received only if the ratio has not changed since.
                target.StopBuff(buffEffect.m_buffEffectsData * buffEffect.PowerRatio, source.GetCharacterId());
            }
        }
	}
}

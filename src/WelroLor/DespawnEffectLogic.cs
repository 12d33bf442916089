/*
 * Despawns every target in the effect's current target list when applied; there is nothing to
 * pool, so Initialize and Reset do nothing.
 */
using UnityEngine;

namespace WelroLor {
	public class DespawnEffectLogic : ActionEffectLogic {
		public DespawnEffectLogic(DespawnEffect effect) : base(effect) {
		}

        public override void Initialize(IMightyActionSource source) {
        }

		public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
			for (int i = 0, effectTargetsCount = m_effectTargets.Count; i < effectTargetsCount; i++) {
				Targetable target = m_effectTargets[i];
				target.Despawn();
			}
		}

		public override void Reset() {
		}
	}
}

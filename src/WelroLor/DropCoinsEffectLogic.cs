/*
 * Makes each current target drop coins when the effect is applied; the source stats, id and form
 * report are not used, and there is nothing to pool or reset.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor {
	public class DropCoinsEffectLogic : ActionEffectLogic {
		public DropCoinsEffectLogic(DropCoinsEffect effect) : base(effect) {
		}

		public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
			for (int i = 0, effectTargetsCount = m_effectTargets.Count; i < effectTargetsCount; i++) {
				Targetable target = m_effectTargets[i];
				target.DropCoins();
			}
		}

		public override void Initialize(IMightyActionSource source) {
		}

		public override void Reset() {
		}
	}
}

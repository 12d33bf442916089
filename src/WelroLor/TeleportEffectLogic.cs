/*
 * Moves every current target to one stored position when applied. TeleportPosition must be set
 * beforehand. It starts at the origin and is not changed by applying, so all targets end up on the
 * same point.
 */
using UnityEngine;

namespace WelroLor {
    public class TeleportEffectLogic : ActionEffectLogic {
        private Vector3 m_teleportPosition = new Vector3();

        public TeleportEffectLogic(TeleportEffect effect) : base(effect) {
        }

        public Vector3 TeleportPosition {
            get {
                return m_teleportPosition;
            } set {
                m_teleportPosition = value;
            }
        }

        public override void Initialize(IMightyActionSource source) {
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
            for(int i = 0, effectTargetsCount = m_effectTargets.Count; i < effectTargetsCount; i++) {
                Targetable target = m_effectTargets[i];
                target.transform.position = m_teleportPosition;
            }
        }

        public override void Reset() {
        }
    }
}

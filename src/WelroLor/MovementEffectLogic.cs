/*
 * Starts a movement alteration on each target with the effect's scaled data and, for channeled
 * forms, stops it again on abort. Initialize pools the VFX element prefab when the effect has a
 * VFX with its mandatory data.
 */
namespace WelroLor {
    public class MovementEffectLogic : ActionEffectLogic {
        public MovementEffectLogic(MovementEffect effect) : base(effect) {
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
            MovementEffect movementEffect = (MovementEffect)m_effect;
            for (int i = 0, effectTargetsCount = m_effectTargets.Count; i < effectTargetsCount; i++) {
                Targetable target = m_effectTargets[i];
                // GetAlteredEffectData makes a new copy for each target, scaled by the current
                // ratios.
                target.StartMovementAlteration(movementEffect.GetAlteredEffectData(), sourceId);
            }
        }

        public override void Initialize(IMightyActionSource source) {
            CreateSpawnedPrefabPools();
        }

        public void CreateSpawnedPrefabPools() {
            MovementEffect movementEffect = (MovementEffect)m_effect;

            PoolableComposedVfx poolableComposedVfx = movementEffect.m_MovementEffectData.Vfx;

            if (poolableComposedVfx != null && poolableComposedVfx.HasMandatoryData()) {
                WelroLorPoolManager._CreatePoolIfNeeded(poolableComposedVfx.VfxPoolElementPrefab, 
                                                          null,
                                                          Rendavio.PoolEmptyStrategy.Extend_Double,
                                                          10);
            }
        }

        public override void Reset() {
        }

        public override void Abort(IMightyActionSource source, ActionFormReport sourceActionFormReport) {
            // A non-channeled alteration keeps running after an abort.
            if (!sourceActionFormReport.IsChanneled) {
                return;
            }

            MovementEffect movementEffect = (MovementEffect)m_effect;
            for (int i = 0, effectTargetsCount = m_effectTargets.Count; i < effectTargetsCount; i++) {
                Targetable target = m_effectTargets[i];
                // The data is recomputed here, so it equals what was applied only if PowerRatio
                // and DurationRatio have not changed in between. The id comes from the source
                // rather than from the sourceId used when applying.
                target.OnStopMovementAlterationDelegate(movementEffect.GetAlteredEffectData(), source.GetCharacterId());
            }
        }
    }
}

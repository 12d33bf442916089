/*
 * Attack effect that also afflicts every target. PrepareWithSource looks up the source character
 * and caches its modifiers for the effect's affliction type. ApplyActionEffectToTargets then deals
 * the attack damage through the base class and afflicts each target with those cached modifiers.
 * PrepareWithSource therefore has to run for a source before its targets are hit.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor {
    public class AfflictEffectLogic : AttackEffectLogic {
        private AfflictionDataModifiers m_afflictionDataModifiers;

        public AfflictEffectLogic(AfflictEffect effect) : base(effect) {
        }

        public override void Initialize(IMightyActionSource source) {
            base.Initialize(source);
        }

        public override void PrepareWithSource(IMightyActionSource source) {
            base.PrepareWithSource(source);
            GameCharacter gameCharacter = WelroLorEntitiesManager.Instance.GetCharacter(source.GetCharacterId());
            if(null == gameCharacter) {
                throw new System.Exception("no character source");
            }
            AfflictEffect afflictEffect = (AfflictEffect)m_effect;
            if(null == afflictEffect.m_AfflictionData) {
                throw new System.Exception("no AfflictionData on m_effect");
            }

            // When the character or the affliction data is missing, the throws above leave the
            // previously cached modifiers in place.
            m_afflictionDataModifiers = gameCharacter.GetAfflictionDataModifiers(afflictEffect.m_AfflictionData.GetAfflictionType());
        }

        /// <summary>
        /// Runs from the base Initialize. It adds a pool of 10, doubling when empty, for each
        /// affliction effect entry that has a VFX prefab.
        /// </summary>
        protected override void CreateSpawnedPrefabPools() {
            base.CreateSpawnedPrefabPools();
            AfflictEffect afflictionEffect = (AfflictEffect)m_effect;
            foreach(AfflictionEffectData effectData in afflictionEffect.m_AfflictionData.m_EffectsData) {
                if(effectData.m_VfxPrefab) {
                    WelroLorPoolManager._CreatePoolIfNeeded(effectData.m_VfxPrefab, null, PoolEmptyStrategy.Extend_Double, 10);
                }
            }
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
            base.ApplyActionEffectToTargets(sourceStats, sourceId, sourceActionFormReport);
            AfflictEffect afflictionEffect = (AfflictEffect)m_effect;
            // Runs after the base damage pass, over the same target list.
            for (int i = 0, effectTargetsCount = m_effectTargets.Count; i < effectTargetsCount; i++) {
                Targetable target = m_effectTargets[i];
                target.Afflict(afflictionEffect.m_AfflictionData, 
                                m_afflictionDataModifiers, 
                                sourceStats, 
                                sourceActionFormReport,
                                m_actionTrackingMarkers,
                                sourceId);
            }
        }

        public override void Reset() {
        }
    }
}

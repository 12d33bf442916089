/*
 * Applies an ActionAlterationEffect to every collected target by starting the alteration with
 * freshly scaled data, and stops it again when a channeled action is aborted. Initialize makes
 * sure the effect's Vfx prefab has a pool ready.
 */
using UnityEngine;
using Rendavio;
using Mighty.Tools;

namespace WelroLor
{ 
    public class ActionAlterationEffectLogic : ActionEffectLogic
    {
        public ActionAlterationEffectLogic(ActionAlterationEffect effect)
            : base(effect)
        { 
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            ActionAlterationEffect actionAlterationEffect = (ActionAlterationEffect)m_effect;

            for (int j = m_effectTargets.Count, i = 0; i < j; i++)
            {
                Targetable target = m_effectTargets[i];

                // Scaled data is recomputed for each target from the asset's current ratios.
                target.StartActionAlteration(actionAlterationEffect.GetAlteredEffectData(), sourceId);
            }
            GameCharacter characterSource = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(sourceId);
            // The implicit bool check skips the rage record when the entities manager returns no
            // character for sourceId.
            if(characterSource)
            {
                characterSource.RecordRageSkill();
            }
        }

        public override void Initialize(IMightyActionSource source)
        {
            CreateSpawnedPrefabPools();
        }

        public void CreateSpawnedPrefabPools()
        {
            ActionAlterationEffect actionAlterationEffect = (ActionAlterationEffect)m_effect;
            PoolableComposedVfx vfx = actionAlterationEffect.m_ActionAlterationEffectData.Vfx;
            // A pool is made only when there is a Vfx and it reports its mandatory data.
            if (vfx != null && vfx.HasMandatoryData())
            {

                WelroLorPoolManager._CreatePoolIfNeeded(vfx.VfxPoolElementPrefab, null, PoolEmptyStrategy.Extend_Double, 10);
            }
        }

        public override void Reset()
        {
        }

        public override void Abort(IMightyActionSource source, ActionFormReport sourceActionFormReport)
        {
            // Non-channeled actions keep their alteration on abort; only channeled ones are
            // stopped.
            if (sourceActionFormReport.IsChanneled == false)
                return;

            ActionAlterationEffect actionAlterationEffect = (ActionAlterationEffect)m_effect;

            for (int j = m_effectTargets.Count, i = 0; i < j; i++)
            {
                Targetable target = m_effectTargets[i];

                // Stopping uses data recomputed the same way as when starting, with the character
                // id taken from source instead of a passed ushort.
                target.StopActionAlteration(actionAlterationEffect.GetAlteredEffectData(), source.GetCharacterId());
            }
        }
    }
}

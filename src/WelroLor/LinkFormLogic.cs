/*
 * Form that links the source to a single target. StartForm narrows the effect's targets to the one
 * chosen by the base class and records its position in the form report. It then starts a pooled
 * Link that carries the effect. Abort stops that link and forgets it.
 */
using UnityEngine;

using Rendavio;

namespace WelroLor {
    public class LinkFormLogic : TargetFormLogic {
        private Link m_link = null;

        public LinkFormLogic(LinkForm form) : base(form) {
        }

        public override void CreateSpawnedPrefabPools() {
            LinkForm linkForm = (LinkForm)m_form;
            LinkData linkData = linkForm.m_data;
            // The link prefab is always pooled; the caster and target VFX are pooled only when
            // assigned.
            WelroLorPoolManager._CreatePoolIfNeeded(linkData.m_linkPrefab, null, PoolEmptyStrategy.Extend_Double, 10);
            if(linkData.m_casterVfx) {
                WelroLorPoolManager._CreatePoolIfNeeded(linkData.m_casterVfx, null, PoolEmptyStrategy.Extend_Double, 10);
            }
            if(linkData.m_targetVfx) {
                WelroLorPoolManager._CreatePoolIfNeeded(linkData.m_targetVfx, null, PoolEmptyStrategy.Extend_Double, 10);
            }
        }

        /// <summary>
        /// Only calls the empty StopDecal; a running link is left alone until Abort.
        /// </summary>
        public override void Reset() {
            StopDecal();
        }

        public override void StartDecal(IMightyActionSource src, float animationDuration) {
        }

        public override void StopDecal() {
        }

        public override void StartForm(IMightyActionSource src, ActionEffectLogic effect) {
            Targetable target = GetTarget(src);
            m_sourceActionFormReport.Position = target.transform.position;
            effect.ClearTargets();
            effect.AddTarget(target);
            LinkForm linkForm = (LinkForm)m_form;
            m_link = WelroLorPoolManager.GetFreeElement<Link>(linkForm.m_data.m_linkPrefab);
            m_link.StartLink(effect, src.GetCurrentStats(), src.GetTargetable(), target, src.GetCharacterId(), linkForm.m_channeled, linkForm.m_data);
        }

        public override void Abort(IMightyActionSource src, ActionEffectLogic effect) {
            StopDecal();
            // This check makes a second Abort, or one before any StartForm, do nothing.
            if(m_link) {
                m_link.AbortLink(src);
                m_link = null;
            }
        }
    }
}

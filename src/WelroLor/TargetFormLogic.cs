/*
 * Applies an action effect once to a single resolved target with no spawned objects, so pools,
 * decals and Reset do nothing. StartForm and Abort both resolve the target through GetTarget, then
 * point the effect at it alone.
 */
using UnityEngine;

namespace WelroLor
{
	public class TargetFormLogic : ActionFormLogic
	{
        protected ActionFormReport m_sourceActionFormReport = new ActionFormReport();

        public TargetFormLogic( TargetForm form ) : base(form)
        {
        }

        public override void CreateSpawnedPrefabPools()
        {
        }

        public override void StartForm(IMightyActionSource src, ActionEffectLogic effect)
        {
            Targetable target = GetTarget(src);
            if ( null == target )
            {
				((ICharacterCommandsCallbacks)src).AbortAction();
				return;
            }
            // The report carries the target's position for the effect.
            m_sourceActionFormReport.Position = target.transform.position;
            effect.ClearTargets();
            effect.AddTarget(target);
            effect.ApplyActionEffectToTargets(src.GetCurrentStats(), src.GetCharacterId(), m_sourceActionFormReport );
		}

        public override void StartDecal(IMightyActionSource src, float animationDuration)
        {
        }
        public override void StopDecal()
        {
        }

		public override void Reset() 
		{
		}

		public override void Abort( IMightyActionSource src, ActionEffectLogic effect )
		{
            // The report records whether the form was channeled before the effect is aborted.
            m_sourceActionFormReport.IsChanneled = m_form.m_channeled;

            Targetable target = GetTarget(src);
            if (null == target)
            {
                return;
            }

            effect.ClearTargets();
            effect.AddTarget( target );
            effect.Abort(src, m_sourceActionFormReport);
		}

        protected Targetable GetTarget(IMightyActionSource source)
        {
            TargetForm form = m_form as TargetForm;
            // A specific target wins over any lookup; after that, a source id of zero or an
            // unknown character yields null.
            if (null != form.SpecificTarget)
            {
                return form.SpecificTarget;
            }

            Targetable target = null;
            ushort sourceId = source.GetCharacterId();
            if (sourceId == 0)
            {
                return target;
            }

            GameCharacter characterComponent = WelroLorEntitiesManager.Instance.GetCharacter(sourceId);
            if (characterComponent == null)
            {
                return target;
            }

            // Only Self and Target are handled and any other value leaves target null; Target uses
            // AITarget alone, with no fallback to the current target.
            switch (form.m_target)
            {
                case TargetTypes.Self:
                    target = characterComponent.GetTargetable();
                    break;
                case TargetTypes.Target:
                    target = characterComponent.TargetComponent.AITarget;
                    break;
            }

            return target;
        }
	}
}

/*
 * Runs a list of child actions as one effect. Initialize builds and initializes one MightyAction
 * per entry of the effect asset. Applying starts each of them for the source character. Reset,
 * Abort and tracking markers are passed on to every child. Initialize must come first, since the
 * list is created there.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor {
	public class CombinedEffectLogic : ActionEffectLogic {
		private List<MightyAction> m_combinedActions;

		public CombinedEffectLogic(CombinedEffect effect) : base(effect) {
        }

        public override void Initialize(IMightyActionSource source) {
            CombinedEffect combinedEffect = (CombinedEffect)m_effect;
			int actionCount = combinedEffect.m_combinedActions.Count;
			m_combinedActions = new List<MightyAction>(actionCount);
			for (int i = 0; i < actionCount; i++) {
				MightyAction action = new MightyAction(combinedEffect.m_combinedActions[i]);
				action.Initialize(source);
				m_combinedActions.Add(action);
			}
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport) {
			// The stats, the form report and this effect's own target list are not used; each
			// child action is started with the character found by id.
			IMightyActionSource source = WelroLorEntitiesManager.Instance.GetCharacter(sourceId);
			bool aborted;
			for (int i = 0, effectActionsCount = m_combinedActions.Count; i < effectActionsCount; i++) {
				m_combinedActions[i].StartAction(source, out aborted, false, 1f);
			}
		}

		public override void Reset() {
			for (int i = 0, effectActionsCount = m_combinedActions.Count; i < effectActionsCount; i++) {
				m_combinedActions[i].ResetAction();
			}
        }

        public override void Abort(IMightyActionSource source, ActionFormReport sourceActionFormReport) {
            for(int i = 0, effectActionsCount = m_combinedActions.Count; i < effectActionsCount; i++) {
                m_combinedActions[i].AbortAction(source);
            }
        }

		public override void SetActionTrackingMarkers(MightyActionTrackingMarkers actionTrackingMarkers) {
			// The base call runs first so the children receive the markers just stored.
			base.SetActionTrackingMarkers(actionTrackingMarkers);
			for(int i = 0, effectActionsCount = m_combinedActions.Count; i < effectActionsCount; i++) {
				m_combinedActions[i].SetActionTrackingMarkers(m_actionTrackingMarkers);
			}
		}
	}
}

/*
 * Base runtime logic for one ActionEffect. It keeps the effect asset, a target list filled through
 * AddTarget and emptied by ClearTargets, an action guid and tracking markers. Subclasses read
 * m_effect and loop over m_effectTargets in ApplyActionEffectToTargets and Abort.
 */
using UnityEngine;
using System.Collections.Generic;
using Mighty.Tools;

namespace WelroLor
{
	public abstract class ActionEffectLogic
	{
		protected ActionEffect m_effect;
		protected List<Targetable> m_effectTargets;
		public ActionAdditionalData ActionAdditionalData;

        protected MightyActionTrackingMarkers m_actionTrackingMarkers;

		protected string m_actionGuid = string.Empty;

		public ActionEffectLogic(ActionEffect effect)
		{
			m_effect = effect;
			// Starts with room for one target; the list grows when more are added.
			m_effectTargets = new List<Targetable>(1);
		}

		public void SetActionGuid(string guid)
		{
			m_actionGuid = guid;
		}

		public void AddTarget(Targetable targetable)
		{
			// Duplicates are not filtered, so a target added twice is processed twice by subclass
			// loops.
			m_effectTargets.Add(targetable);
		}

		public void ClearTargets()
		{
			m_effectTargets.Clear();
		}

		public abstract void Initialize(IMightyActionSource source);

		public virtual void OnEffectActivated(ushort sourceId)
		{
		}

		public abstract void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport);

		public abstract void Reset();

		public virtual void PrepareWithSource(IMightyActionSource source)
		{
		}

		public virtual void Abort(IMightyActionSource source, ActionFormReport sourceActionFormReport)
		{
		}

        public virtual void SetActionTrackingMarkers(MightyActionTrackingMarkers actionTrackingMarkers)
        {
            m_actionTrackingMarkers = actionTrackingMarkers;
        }
	}
}

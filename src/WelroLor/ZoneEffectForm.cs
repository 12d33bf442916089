/*
 * Serialized settings for an action that starts one zone effect at or on its caster; its targeting
 * distance is the zone's radius.
 */
using Rendavio;

using System;


using UnityEngine;

namespace WelroLor
{
	[System.Serializable]
	public class ZoneEffectForm : ActionForm
	{
		public bool m_attached;
		public ZoneEffectData m_zoneEffectData = new ZoneEffectData();
		public Vector3 m_positionOffset;
        public GameObject m_decal;
		public bool m_canBeInterrupted = true;
		
		public override float TargetingDistance { get { return m_zoneEffectData.Radius; } }

		public override ActionFormLogic CreateActionFormLogic()
		{
			return new ZoneEffectFormLogic( this );
		}
    }
}

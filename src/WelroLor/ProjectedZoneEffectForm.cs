/*
 * Serialized settings for an action that places one or more zone effects around a target,
 * optionally thrown there first as projected effects.
 */
using UnityEngine;
using Rendavio;
using System;

namespace WelroLor
{
	[System.Serializable]
	public class ProjectedZoneEffectForm : ActionForm
	{
		public bool m_focusSelf;
		public int m_zoneEffectNumber = 1;
		/// <summary>
		/// X offsets world X and Y offsets world Z; ComputePositions gives each a random sign.
		/// </summary>
		public Vector2 m_randomMinOffsetXY;
		public Vector2 m_randomMaxOffsetXY;
		public GameObject m_projectedZoneEffect;
		public Vector3 m_offsetPosition;
		public float m_maxHeight;
		public float m_timeToImpact;
		public ZoneEffectData m_zoneEffectData = new ZoneEffectData();
		public GameObject m_decal;

		public override ActionFormLogic CreateActionFormLogic()
		{
			return new ProjectedZoneEffectFormLogic( this );
		}
	}
}

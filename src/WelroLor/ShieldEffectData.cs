/*
 * Data asset describing one shield effect: its duration, how much it reduces offense, which
 * offense types it applies to, and its effect visual.
 */
using Mighty.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public class ShieldEffectData : ScriptableObject
	{
		public bool m_IsLimited;

		[FormulaVariable("ShieldEffect_Duration", "The shield effect duration in seconds")]
		public float m_Duration = 1f;

		[FormulaVariable("ShieldEffect_OffenseReduction")]
		public float m_OffenseReduction;

		/// <summary>
		/// The list is built from a one-element array, so a new asset starts with one entry holding
		/// the enum's default value.
		/// </summary>
		public List<ActionEffectTypes> m_OffenseType = new List<ActionEffectTypes>(OFFENSE_TYPE_DEFAULT_VALUE);

		public OffenseReductionType m_OffenseReductionType = OffenseReductionType.DamagePercentage;

		public PoolableChainedComposedVfx m_Vfx;

		public Vector3 m_VfxAttachmentOffsetFactor;

		private static readonly ActionEffectTypes[] OFFENSE_TYPE_DEFAULT_VALUE = new ActionEffectTypes[1];

	}
}

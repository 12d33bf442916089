/*
 * Data asset holding a shield's list of effect entries and its icon.
 */
using Mighty.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public class ShieldData : MightyScriptableObject
	{
		[FormulaVariable(0)]
		public List<ShieldEffectData> m_EffectsData;

		public Sprite m_Icon;
	}
}

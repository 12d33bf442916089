/*
 * Exposes a byte maximum affix level and a gear slot, used for affix matching.
 */
using UnityEngine;

namespace WelroLor
{
	public interface IAffixMatchComparable
	{
		byte AffixLevelMax { get; }

		GearSlot GearSlot { get; }
	}
}

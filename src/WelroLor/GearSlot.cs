/*
 * Lists gear slots, from None at 0 through Pet at 11.
 */
using UnityEngine;

namespace WelroLor
{
	public enum GearSlot
	{
		None,
		Helmet,
		Shoulder,
		Chest,
		Gauntlets,
		Pants,
		Boots,
		MainHand,
		OffHand,
		GearSlots,
		FullBody,
		Pet
	}
}

/*
 * Orders armour kinds first, then Shield, a WEAPONS marker at 7, the weapon kinds from 8 to 14,
 * and Max at 15.
 */
using SimpleJSON;
using Rendavio;

namespace WelroLor
{
	public enum GearType
	{
		Helmet,
		Shoulder,
		Chest,
		Gauntlets,
		Pants,
		Boots,

		Shield,

		WEAPONS,

		OneHandSword,
		OneHandHammer,
		OneHandAxe,
		OneHandSpear,
		OneHandStaff,
		OneHandWand,
		TwoHandsHammer,

		Max,
	}
}

/*
 * Target types run in sequence from 0 to 4, while sides are bit values with All at -1, which has
 * every bit set.
 */
using UnityEngine;

namespace WelroLor
{
	public enum TargetTypes
	{
		None = 0,
		Self = 1,
		Ally = 2,
		Enemy = 3,
		Target = 4
	}

	public enum TargetableSide
	{
		None = 0,
		Human = 1,
		Monster = 2,
		Destructible = 4,
		All = -1
	}

	public delegate float TargetRule(Transform origin, Targetable target);
}

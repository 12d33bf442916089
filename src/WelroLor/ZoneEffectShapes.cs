/*
 * Zone effect shapes: Cone at 0 and Circle at 1.
 */
using UnityEngine;

namespace WelroLor
{
	public enum ZoneEffectShapes
	{
		Cone,
		Circle
	}
}

/*
 * Three ways to express an offense reduction: HpPercentage, DamageAmount or DamagePercentage.
 */
using UnityEngine;

namespace WelroLor
{
	public enum OffenseReductionType
	{
		HpPercentage,
		DamageAmount,
		DamagePercentage,
	}
}

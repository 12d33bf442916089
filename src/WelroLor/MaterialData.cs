/*
 * Material element and material type enums, closed by Count sentinels equal to 5 and 15.
 */
using UnityEngine;

namespace WelroLor
{
	public enum MaterialElement
	{
		Universal,
		Neutral,
		Fire,
		Nature,
		Ice,
		Count
	}

	public enum MaterialType
	{
		A_1,
		A_2,
		B_1,
		B_2,
		B_3,
		B_4,
		B_5,
		C_1,
		C_2,
		C_3,
		C_4,
		D_1,
		D_2,
		E_1,
		E_2,
		Count
	}
}

/*
 * Names the side a link comes from: Caster at 0 or Target at 1.
 */
using UnityEngine;

namespace WelroLor
{
	public enum LinkComingFrom
	{
		Caster,
		Target
	}
}

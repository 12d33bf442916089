/*
 * Serializable projectile definition that pairs a prefab with its VFX object.
 */
using System;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public struct ProjectileDefinition
	{
		public GameObject Prefab;
		public GameObject Vfx;
	}
}

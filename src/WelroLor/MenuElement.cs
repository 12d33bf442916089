/*
 * Serializable pairing of a menu prefab with a position vector.
 */
using System;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public struct MenuElement
	{
		public GameObject Prefab;
		public Vector3 Position;
	}
}

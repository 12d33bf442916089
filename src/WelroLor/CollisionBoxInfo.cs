/*
 * Serializable collision box made of a tile transform, a size and an integer of collider flags;
 * the flags start at BlockNothing in the constructor.
 */
using System;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class CollisionBoxInfo
	{
		public static readonly int BlockNothing     = 0;
		public static readonly int BlockProjectile  = 2;
		public static readonly int BlockPlayer = 1;

		public CollisionBoxInfo()
			: base()
		{
			Transform = new MightyTileTransform();
			ColliderFlags = BlockNothing;
		}

		public MightyTileTransform Transform;
		public Vector3 Size;
		public int ColliderFlags;
	}
}

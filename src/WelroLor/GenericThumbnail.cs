/*
 * Serializable pair of sprites: a thumbnail and its shadow.
 */
using System;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public struct GenericThumbnail
	{
		public Sprite Thumbnail;
		public Sprite Shadow;
	}
}

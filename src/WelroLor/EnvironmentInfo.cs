/*
 * Serializable record of one placed environment piece; its transform object is always allocated.
 */
using System;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class EnvironmentInfo
	{
		public MightyTileTransform Transform;
		public EnvironmentAliases Alias;
		public int ElementIndex;

		public EnvironmentInfo()
		{
			Transform = new MightyTileTransform();
		}
	}
}

using System;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public abstract class ResourceDrop : Drop
	{
		/// <summary>
		/// The quantity of this drop.
		/// </summary>
		public uint Quantity;

		/// <summary>
		/// Zero is accepted; no minimum is checked.
		/// </summary>
		public ResourceDrop(uint quantity)
		{
			Quantity = quantity;
		}
	}
}

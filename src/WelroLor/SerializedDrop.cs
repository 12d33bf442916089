/*
 * Serializable drop record holding a string ID and an unsigned amount.
 */
using System;

namespace WelroLor
{
	[Serializable]
	public struct SerializedDrop
	{
		public string ID;
		public uint Amount;
	}
}

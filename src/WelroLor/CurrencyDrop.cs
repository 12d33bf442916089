/*
 * A drop of one currency type in a given quantity. Its string form is the short ID that
 * Drop.GetDrop reads, so a currency drop can be turned back into the ID it came from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	[Serializable]
	public class CurrencyDrop : ResourceDrop
	{
		/// <summary>
		/// The currency type.
		/// </summary>
		public MightyCurrencyType CurrencyType;

		public CurrencyDrop(uint quantity, MightyCurrencyType currencyType, DropRarity dropRarity) : base(quantity)
		{
			// CurrencyType must be set before DropRarity, because the DropRarity setter calls
			// GetDropType, which reads CurrencyType to build the collectible key.
			CurrencyType = currencyType;
			DropRarity = dropRarity;
		}

		public override string ToString()
		{
			// Reverse lookup in the shared ID map. For example, MightyCurrencyType.Hard gives
			// "HC". A type with no entry in the map makes this throw.
			foreach (KeyValuePair<string, MightyCurrencyType> entry in Drop.s_currencyTypeIds)
			{
				if (entry.Value == CurrencyType)
				{
					return entry.Key;
				}
			}

			throw new ArgumentOutOfRangeException("Could not convert this CurrencyDrop with CurrencyType = " + CurrencyType);
		}

		public override DropType GetDropType()
		{
			DropType ret = DropManager.GetDropType(CurrencyType);
			return ret;
		}
	}
}

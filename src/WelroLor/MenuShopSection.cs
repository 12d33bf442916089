/*
 * A serializable shop section: its title and packs, plus a count of currently available packs that
 * MenuShop uses to skip sections with none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class MenuShopSection
	{
		[SerializeField] public string SectionLabel = "Default";
		[SerializeField] public List<MenuShopPack> PackList = new List<MenuShopPack>();

		public int GetActivePackNumber()
		{
			int packCount = PackList.Count;
			int packNumber = 0;
			for (int i = 0; i < packCount; i++)
			{
				if (PackList[i].IsPackAvailable())
					packNumber++;
			}
			return packNumber;
		}
	}
}

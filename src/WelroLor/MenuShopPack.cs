/*
 * Base for menu packs, adding an icon, a title and a main label that default to empty strings.
 */
using UnityEngine;

namespace WelroLor
{
	public abstract class MenuShopPack : ShopPack
	{
		// Properties
		public Sprite m_packIcon;

		[Multiline]
		public string m_packTitle;
		public string m_packMainLabel;

		protected MenuShopPack()
		{
			this.m_packTitle = string.Empty;
			this.m_packMainLabel = string.Empty;
		}
	}
}

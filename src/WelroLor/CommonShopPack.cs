/*
 * A shop pack sold by store SKU that grants a list of progression rewards and records the purchase
 * count in ShopManager under its SKU. One-time packs become unavailable after their first recorded
 * purchase.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public class CommonShopPack : MenuShopPack
	{
		public const string c_default_shopId = "com.mighty.defaultPurchaseId";

		// Properties
		public bool m_isOneTime;
		public string m_shopSku;
		public List<ProgressionReward> m_rewardList;

		public CommonShopPack()
		{
			this.m_shopSku = "com.mighty.defaultPurchaseId";
			this.m_rewardList = new List<ProgressionReward>();
		}


		// Properties, Instance
		public override bool IsGearSource
		{
			get
			{
				return false;
			}
		}


		// Methods, Instance, Public
		public override ShopPackType GetShopPackType()
		{
			return ShopPackType.Common;
		}

		public override bool IsPackAvailable()
		{
			ShopManager shopManager = MightyGlobalData.Instance.ShopManager;
						// Unavailable only when the pack is one-time and ShopManager has a count
						// above zero for its SKU.
						if (this.m_isOneTime && shopManager.HasBeenPurchased(this.m_shopSku))
			{
				return false;
			}
			return true;
		}

		public override string GetSku()
		{
			return this.m_shopSku;
		}

		public override bool IsOneTime()
		{
			return this.m_isOneTime;
		}

		public override void GivePack(ShopPackCurrency priceCurrency, float priceAmount)
		{
			int num = 0;
						int count = this.m_rewardList.Count;
						while (num < count)
			{
				ProgressionReward progressionReward = this.m_rewardList[num];
				progressionReward.GiveReward();
				num++;
			}
			// A null or empty SKU falls back to the default id, so such packs share one purchase
			// counter. Passing false to NotifyPurchase saves the shop file at once.
			if (this.m_shopSku == null || this.m_shopSku == string.Empty)
			{
				this.m_shopSku = "com.mighty.defaultPurchaseId";
			}
			MightyGlobalData.Instance.ShopManager.NotifyPurchase(this.m_shopSku, false);
		}
	}
}

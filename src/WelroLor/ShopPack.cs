/*
 * Base for all shop packs as ScriptableObjects implementing IIapPack. It holds the price list and
 * default SKU and availability behaviour. It also provides helpers that find an IAP price, map
 * shop currencies to player currencies and pick the first price the player can pay.
 */
using System;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public abstract class ShopPack : MightyScriptableObject, IIapPack
    {
        public const string c_ShopPackDataPath = "Data/Shop/ShopPacks/";

        // Properties
        public ShopPackPrice[] m_prices;

        // Properties, Abstract, Instance
        public abstract bool IsGearSource { get; }


        // Methods, Instance, Public
        public virtual ShopPackType GetShopPackType()
        {
            return ShopPackType.Empty;
        }

        public virtual bool IsPackAvailable()
        {
            return true;
        }

        public virtual string GetSku()
        {
            return string.Empty;
        }

        public virtual bool IsOneTime()
        {
            return false;
        }

        /// <summary>
        /// Both GetFirstPrice and GetLastPrice throw on an empty m_prices.
        /// </summary>
        public ShopPackPrice GetFirstPrice()
        {
            return this.m_prices[0];
        }

        public ShopPackPrice GetLastPrice()
        {
            return this.m_prices[this.m_prices.Length - 1];
        }

        // Methods, Abstract, Public
        public abstract void GivePack(ShopPackCurrency priceCurrency, float priceAmount);

        // Methods, Public
        public float GetIAPPrice()
        {
            // Returns the first IAP-currency amount, or 0 when there is none.
            for (int i = 0; i < this.m_prices.Length; i++)
            {
                if (this.m_prices[i].Currency == ShopPackCurrency.IAP)
                {
                    return this.m_prices[i].Amount;
                }
            }
            return 0f;
        }

        // Methods, Public, Static
        public static MightyCurrencyType ConvertCurrencyType(ShopPackCurrency currency)
        {
            // IAP, and any currency without a case, throws ArgumentOutOfRangeException, so callers
            // check for IAP first.
            switch (currency)
            {
                case ShopPackCurrency.SC:
                    return MightyCurrencyType.Soft;
                case ShopPackCurrency.HC:
                    return MightyCurrencyType.Hard;
                case ShopPackCurrency.HardGachaKey:
                    return MightyCurrencyType.HardGachaKey;
                case ShopPackCurrency.EventGachaKey:
                    return MightyCurrencyType.EventGachaKey;
                case ShopPackCurrency.GuildGachaKey:
                    return MightyCurrencyType.GuildGachaKey;
                default:
                    throw new ArgumentOutOfRangeException("Invalid shop pack currency " + currency.ToString());
            }
        }

        /// <summary>
        /// Walks prices in order and returns the first that is IAP or affordable, or null if none
        /// is. Amounts are truncated to uint. Example: [HC 50, SC 1000] with 20 HC and 5000 SC
        /// returns the SC price.
        /// </summary>
        public static ShopPackPrice GetFirstAffordablePrice(ShopPackPrice[] prices)
        {
            MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
            MightyResourcesPack resources = playerProfile.Resources;
            for (int i = 0; i < prices.Length; i++)
            {
                ShopPackPrice shopPackPrice = prices[i];
                if (shopPackPrice.Currency == ShopPackCurrency.IAP)
                {
                    return shopPackPrice;
                }
                MightyCurrencyType currencyType = ConvertCurrencyType(shopPackPrice.Currency);
                if (resources.HasEnoughCurrency(currencyType, (uint)shopPackPrice.Amount))
                {
                    return shopPackPrice;
                }
            }
            return null;
        }
    }
}

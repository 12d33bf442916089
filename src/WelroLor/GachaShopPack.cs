/*
 * A gacha pack whose purchase opens a gacha through GachaManager. For timed gachas it also records
 * the opening time that GetTimeSpan uses to compute the remaining cooldown.
 */
using System;

namespace WelroLor
{
    public sealed class GachaShopPack : MenuShopPack
    {
        public GachaType GachaType;
        public uint HoursToWait;
        public GachaData GachaData;
        public int MultipleIndex;
        public GachaData MultipleGachaData;
        public ShopPackPrice[] MultiplePrices;

        // Properties, Instance
        public override bool IsGearSource
        {
            get
            {
                return true;
            }
        }

        // Methods, Instance, Public
        public override ShopPackType GetShopPackType()
        {
            return ShopPackType.Gacha;
        }

        public override void GivePack(ShopPackCurrency priceCurrency, float priceAmount)
        {
            MightyGlobalData globalData = MightyGlobalData.Instance;
            globalData.ProgressionMonitor.NotifyProgression(TrackedProgressionValue.GatchaOpen, null, true);
                        // Only timed packs, with HoursToWait above zero, store the time and mark
                        // the profile dirty.
                        if (this.HoursToWait > 0U)
            {
                MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
                playerProfile.GachaProgression.SaveData(this.GachaType, DateTime.Now);
                playerProfile.IsDirty = true;
            }
            MightyMenuSystem.Instance.GachaManager.OpenGacha(this.GachaData, this.GachaType, this.m_packTitle, priceCurrency, priceAmount);
        }

        public ShopPackPrice GetLastMultiplePrice()
        {
            return this.MultiplePrices[this.MultiplePrices.Length - 1];
        }

        /// <summary>
        /// Opens MultipleGachaData without notifying progression or recording the opening time.
        /// </summary>
        public void GiveMultiplePack(ShopPackCurrency priceCurrency, float priceAmount)
        {
            MightyMenuSystem.Instance.GachaManager.OpenGacha(this.MultipleGachaData, this.GachaType, this.m_packTitle, priceCurrency, priceAmount);
        }

        /// <summary>
        /// Remaining wait is HoursToWait minus the time since the last opening, with sub-second
        /// parts dropped and negatives clamped to zero. Example: HoursToWait 4 and an opening
        /// 1h30m20.5s ago give 2h29m39s.
        /// </summary>
        public TimeSpan GetTimeSpan()
        {
            GachaProgression gachaProgression = MightyGlobalData.Instance.PlayerProfile.GachaProgression;
                        DateTime lastOpeningTime = gachaProgression.GetLastOpeningTime(this.GachaType);
            TimeSpan result = new TimeSpan((int)this.HoursToWait, 0, 0);
            result -= DateTime.Now - lastOpeningTime;
            result = new TimeSpan(result.Days, result.Hours, result.Minutes, result.Seconds);
            if (result < TimeSpan.Zero)
            {
                result = TimeSpan.Zero;
            }
            return result;
        }
    }
}

/*
 * A currency reward that, when fetched for a level, forwards its type and quantity to the owning
 * data's currency watchers.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public sealed class MightyCurrencyRewardData : MightyLevelUpRewardData
    {
        public MightyCurrencyType  CurrencyType;
        public uint CurrencyQuantity;

        public override void GetReward(int level)
        {
            MightyLevelUpDataReference.ProvideCurrencyReward(level, CurrencyType, CurrencyQuantity);
        }
    }
}

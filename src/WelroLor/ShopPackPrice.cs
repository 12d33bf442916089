/*
 * One price entry: a currency and an amount in it.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public class ShopPackPrice
    {
        public ShopPackCurrency Currency;
        public float Amount;
    }
}

/*
 * Lists the shop pack currencies, from SC and HC through IAP to three gacha key kinds, and three
 * pack types, the last of which is Empty.
 */
using SimpleJSON;
using UnityEngine;
using Rendavio;
using Rendavio.Online;

namespace WelroLor
{
    public enum ShopPackCurrency
	{
        SC,
        HC,
        IAP,
        HardGachaKey,
        EventGachaKey,
        GuildGachaKey
	}

    public enum ShopPackType
    {
        Common,
        Gacha,
        Empty,
    }
}

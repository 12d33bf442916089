/*
 * Lists IAP error kinds and a pack contract exposing its SKU, a one-time flag and a float price.
 */
using UnityEngine;

namespace Rendavio
{
    public enum IAPError
    {
        Unknown,
        Canceled,
        Banned,
        NoHouston,
	}

    public interface IIapPack
    {
        string GetSku();

        bool IsOneTime();

        float GetIAPPrice();
    }
}

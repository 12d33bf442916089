/*
 * Follows a real-money pack purchase through ShopManager on a platform where the store reports
 * billing as unavailable. It checks both the raw store answer and what the shop's registered
 * listener hears.
 */
using System;
using System.Collections.Generic;
using Prime31;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("Engine")]
public class ShopTests
{
    // Hears the purchase results, as the shop screen does while it is shown.
    sealed class PurchaseResults : IAPManager.IAPListener
    {
        /// <summary>
        /// These lists record each callback in the order it arrives; the test reads them after
        /// BuyThroughIAP returns.
        /// </summary>
        public readonly List<IIapPack> Bought = new List<IIapPack>();
        public readonly List<Tuple<IIapPack, IAPError>> Failed = new List<Tuple<IIapPack, IAPError>>();

        public void OnIAPSuccess(IIapPack pack) { Bought.Add(pack); }
        public void OnIAPFail(IIapPack pack, IAPError errorType) { Failed.Add(Tuple.Create(pack, errorType)); }
    }

    [Fact]
    public void BuyingAPackForRealMoneyEndsInTheStoresBillingNotSupportedAnswer()
    {
        TestSetup.FreshPlayer();
        var pack = ScriptableObject.CreateInstance<CommonShopPack>();
        pack.m_shopSku = "pack.gems.small";
        // A single price in the IAP currency is what makes this a real-money pack.
        pack.m_prices = new[] { new ShopPackPrice { Currency = ShopPackCurrency.IAP, Amount = 4.99f } };

        // As the global data joins it: the shop is set up with every pack sold for money, then the shop screen listens.
        var shop = new ShopManager();
        shop.InitializeShopManager(new List<IIapPack> { pack });
        var results = new PurchaseResults();
        shop.RegisterToEvents(results);

        var storeAnswers = new List<int>();
        Action<string, int> storeAnswer = (error, response) => storeAnswers.Add(response);
        // The store event is static, so the handler is removed in finally to keep it from
        // outliving this test.
        GoogleIABManager.purchaseFailedEvent += storeAnswer;
        try
        {
            shop.BuyThroughIAP(pack);
        }
        finally
        {
            GoogleIABManager.purchaseFailedEvent -= storeAnswer;
        }

        // The store answers exactly once, with GoogleIAB.BillingUnavailable, before BuyThroughIAP
        // returns.
        Assert.Equal(new[] { GoogleIAB.BillingUnavailable }, storeAnswers);
        Assert.Empty(results.Bought);
        // The listener hears a single failure for this pack, reported as IAPError.Unknown rather
        // than as a billing-specific error.
        Assert.Equal(Tuple.Create((IIapPack)pack, IAPError.Unknown), Assert.Single(results.Failed));
        Assert.False(shop.HasBeenPurchased(pack.GetSku()));
        // No store product is known for the SKU, and nothing is recorded as purchased.
        Assert.Null(shop.GetStoreIAP(pack.GetSku()));
    }
}

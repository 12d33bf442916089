/*
 * Tests MightyResourcesPack as a wallet of currencies plus a material grid indexed by material
 * type and element. Costs are packs too. Contains compares a wallet to a cost, PayCost and
 * SpendCurrency take amounts off, ComputeDebts fills a third pack with the shortfalls, and
 * SetupFromDefault copies default amounts.
 */
using System;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class ResourcesTests
{
    [Fact]
    public void PayingACostTakesEveryCurrencyAndMaterialItNames()
    {
        TestSetup.FreshPlayer();
        MightyResourcesPack wallet = GameDataBoot.GlobalData.PlayerProfile.Resources;
        // The amounts are added to whatever the fresh profile already holds, so the balances are
        // read back rather than assumed.
        wallet.AddCurrency(MightyCurrencyType.Soft, 500);
        wallet.AddCurrency(MightyCurrencyType.Hard, 20);
        wallet.Materials[(int)MaterialType.B_1, (int)MaterialElement.Ice] = 7;
        uint soft = wallet.SoftCurrency, hard = wallet.HardCurrency;

        var cost = new MightyResourcesPack();
        cost.AddCurrency(MightyCurrencyType.Soft, 300);
        cost.AddCurrency(MightyCurrencyType.Hard, 5);
        cost.Materials[(int)MaterialType.B_1, (int)MaterialElement.Ice] = 4;
        Assert.True(wallet.Contains(cost));

        wallet.PayCost(cost, "item", "shop", "null", default(MightyTrackingManager.GearTrackingData));

        Assert.Equal(soft - 300, wallet.SoftCurrency);
        Assert.Equal(hard - 5, wallet.HardCurrency);
        // 7 held minus 4 paid leaves 3.
        Assert.Equal(3u, wallet.Materials[(int)MaterialType.B_1, (int)MaterialElement.Ice]);
    }

    [Fact]
    public void WhatIsShortIsRefusedAndCountedAsDebt()
    {
        TestSetup.FreshPlayer();
        MightyResourcesPack wallet = GameDataBoot.GlobalData.PlayerProfile.Resources;
        // Reset first so that the 100 below is the whole soft balance.
        wallet.Reset();
        wallet.AddCurrency(MightyCurrencyType.Soft, 100);
        wallet.Materials[(int)MaterialType.A_2, (int)MaterialElement.Fire] = 1;

        // Spending more than held changes nothing.
        Assert.False(wallet.HasEnoughCurrency(MightyCurrencyType.Soft, 101));
        // A failed spend returns false and leaves 100. Spending exactly 100 succeeds and leaves 0.
        Assert.False(wallet.SpendCurrency(MightyCurrencyType.Soft, 101, "item", "shop"));
        Assert.Equal(100u, wallet.SoftCurrency);
        Assert.True(wallet.SpendCurrency(MightyCurrencyType.Soft, 100, "item", "shop"));
        Assert.Equal(0u, wallet.SoftCurrency);

        // Debts hold only the shortfalls.
        wallet.AddCurrency(MightyCurrencyType.Soft, 100);
        var cost = new MightyResourcesPack();
        cost.AddCurrency(MightyCurrencyType.Soft, 120);
        cost.AddCurrency(MightyCurrencyType.Hard, 0);
        cost.Materials[(int)MaterialType.A_2, (int)MaterialElement.Fire] = 3;
        Assert.False(wallet.Contains(cost));
        var debts = new MightyResourcesPack();
        // Soft is 120 needed minus 100 held, giving 20. Hard needs 0, giving 0. The fire A_2
        // material is 3 needed minus 1 held, giving 2.
        MightyResourcesPack.ComputeDebts(wallet, cost, ref debts);
        Assert.Equal(20u, debts.SoftCurrency);
        Assert.Equal(0u, debts.HardCurrency);
        Assert.Equal(2u, debts.Materials[(int)MaterialType.A_2, (int)MaterialElement.Fire]);

        // A cost whose material is short is refused.
        var materialCost = new MightyResourcesPack();
        materialCost.Materials[(int)MaterialType.A_2, (int)MaterialElement.Fire] = 3;
        // The material shortfall makes PayCost throw, and the 1 unit held is left untouched.
        Assert.Throws<Exception>(() => wallet.PayCost(materialCost, "item", "shop", "null", default(MightyTrackingManager.GearTrackingData)));
        Assert.Equal(1u, wallet.Materials[(int)MaterialType.A_2, (int)MaterialElement.Fire]);
    }

    [Fact]
    public void SetupFromDefaultCopiesTheDefaultAmountsWithoutSharingThem()
    {
        TestSetup.FreshPlayer();
        var defaults = new MightyResourcesPack();
        defaults.AddCurrency(MightyCurrencyType.Hard, 50);
        var wallet = new MightyResourcesPack();
        wallet.SetupFromDefault(defaults);
        // 50 copied plus 50 added gives 100, while defaults stays at 50, so the amounts were
        // copied, not shared.
        wallet.AddResources(defaults);

        Assert.Equal(100u, wallet.HardCurrency);
        Assert.Equal(50u, defaults.HardCurrency);
    }
}

using System;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class PlayerProfileTests
{
    static Gear Sword()
    {
        Gear sword = GearGenerator.GenerateNewGear(0.5f, 3, 0, GearType.OneHandSword, "Stuff_OneHandSword_Fire", GearElement.Fire);
        GameDataBoot.GlobalData.PlayerProfile.Stash.AddStuffToStash(sword);
        return sword;
    }

    [Fact]
    public void UpgradeLimitsByCurrencyAndByRank()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.GlobalData.PlayerProfile;
        profile.Resources.Reset();
        Gear sword = Sword();
        ushort max = GearSystemData.GetMaxUpgrade(sword.RankLevel);
        Assert.True(max >= 3);

        // Without the price of one level, the upgrade is refused and nothing changes.
        Assert.Equal(MightyPlayerProfile.CanUpgradeGearError.NotEnoughCurrency, profile.CanUpgradeGear(sword));
        Assert.Throws<Exception>(() => profile.UpgradeGear(sword));
        Assert.Equal(0, sword.UpgradeLevel);
        var debts = new MightyResourcesPack();
        Assert.Equal(MightyPlayerProfile.CanRankUpGearError.CannotRankUp, profile.CanRankUpGear(sword, ref debts));

        // The most levels the currency held pays for, and their price.
        uint twoLevels = GearSystemData.ComputeUpgradeCost(sword, 2);
        profile.Resources.AddCurrency(MightyCurrencyType.Soft, twoLevels);
        MightyResourcesPack cost;
        ushort level;
        profile.ComputeUpgradeMax(sword, out cost, out level);
        Assert.Equal(2, level);
        Assert.Equal(twoLevels, cost.SoftCurrency);

        // Upgrading several levels at once pays them all together.
        profile.UpgradeGear(sword, 2);
        Assert.Equal(2, sword.UpgradeLevel);
        Assert.Equal(0u, profile.Resources.SoftCurrency);

        // At the rank's cap no more levels are offered.
        while (sword.CanUpgrade())
            sword.Upgrade();
        profile.Resources.AddCurrency(MightyCurrencyType.Soft, 1000000);
        Assert.Equal(MightyPlayerProfile.CanUpgradeGearError.TopUpgradeLevelReached, profile.CanUpgradeGear(sword));
        profile.ComputeUpgradeMax(sword, out cost, out level);
        Assert.Equal(max, level);
        Assert.Equal(0u, cost.SoftCurrency);
    }
}

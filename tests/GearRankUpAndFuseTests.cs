/*
 * Tests the gear progression rules held by the player profile and the gear system data: ranking a
 * gear up once its upgrades are maxed, and fusing points into its quality stars. The first test
 * takes a freshly generated gear through the rank-up check three ways (not allowed, short of
 * resources with the exact debt reported, allowed) and then through the rank-up itself, which
 * spends the cost and resets the upgrade level. The second feeds fuse points in steps and checks
 * how overflow carries into the next star, stopping at the maximum, past which adding points
 * throws.
 */
using System;
using Rendavio;
using WelroLor;
using Xunit;

/// <summary>
/// Shares the "GameData" collection so these tests never run in parallel with others that reset the
/// global game data and player profile.
/// </summary>
[Collection("GameData")]
public class GearRankUpAndFuseTests
{
    [Fact]
    public void AFullyUpgradedGearRanksUpForItsRecipeAndStartsTheNextRankAtUpgradeZero()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.GlobalData.PlayerProfile;
        Gear axe = GearGenerator.GenerateNewGear(0.5f, 3, 1, GearType.OneHandSword, "Stuff_OneHandSword_Fire", GearElement.Fire);
        var debts = new MightyResourcesPack();
        // A new gear is below its rank's maximum upgrade, so the check answers CannotRankUp before
        // it ever looks at resources.
        Assert.Equal(MightyPlayerProfile.CanRankUpGearError.CannotRankUp, profile.CanRankUpGear(axe, ref debts));

        // Setting the upgrade level to the rank's maximum is what makes a rank-up possible at all.
        axe.UpgradeLevel = GearSystemData.GetMaxUpgrade(axe.RankLevel);
        var cost = new MightyResourcesPack();
        GearSystemData.GetRankUpCost(axe, ref cost);
        Assert.True(cost.SoftCurrency > 0);
        // With an emptied wallet the whole cost is missing, so debts must equal the cost; mutual
        // Contains in both directions checks that the two packs are equal.
        profile.Resources.Reset();
        Assert.Equal(MightyPlayerProfile.CanRankUpGearError.NotEnoughResources, profile.CanRankUpGear(axe, ref debts));
        Assert.Equal(cost.SoftCurrency, debts.SoftCurrency);
        Assert.True(debts.Contains(cost) && cost.Contains(debts));

        // Exactly the cost plus 7 soft currency is added, so after the rank-up only those 7 should
        // remain.
        profile.Resources.AddResources(cost);
        profile.Resources.AddCurrency(MightyCurrencyType.Soft, 7);
        float strength = axe.Stats.STR;
        Assert.Equal(MightyPlayerProfile.CanRankUpGearError.None, profile.CanRankUpGear(axe, ref debts));
        profile.RankUpGear(axe);

        Assert.Equal(2, axe.RankLevel);
        Assert.Equal(0, axe.UpgradeLevel);
        // The rank-up also moves the gear to rank 2 and restarts it at upgrade 0, and its stats
        // are raised.
        Assert.True(axe.Stats.STR > strength);
        Assert.Equal(7u, profile.Resources.SoftCurrency);
        Assert.False(profile.Resources.Contains(cost));
        var leftOver = new MightyResourcesPack();
        leftOver.AddCurrency(MightyCurrencyType.Soft, 7);
        // The wallet fits inside a pack of just 7 soft currency, so nothing else is left in it.
        Assert.True(leftOver.Contains(profile.Resources));
        // Back at upgrade 0 on the new rank, the check returns to CannotRankUp.
        Assert.Equal(MightyPlayerProfile.CanRankUpGearError.CannotRankUp, profile.CanRankUpGear(axe, ref debts));
    }

    [Fact]
    public void FusePointsRaiseTheQualityStarsCarryingTheOverflowUpToTheMaximum()
    {
        TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        GearSystemData rules = Singleton<GearSystemData>.Instance;
        Gear bow = GearGenerator.GenerateNewGear(0.5f, 3, 3, GearType.OneHandSword, "Stuff_OneHandSword_Fire", GearElement.Fire);
        Gear fodder = GearGenerator.GenerateNewGear(0.5f, 3, 1, GearType.OneHandSword, "Stuff_OneHandSword_Fire", GearElement.Fire);
        Assert.True(rules.GetFusePointsGivenByGear(fodder) > 0);
        Assert.True(rules.GetFuseSoftCurrencyCostPerFP(bow) > 0);

        ushort first = bow.RequiredFusePoints;
        // One point short of the first star adds no star, and AddFusePoints returns false.
        Assert.False(bow.AddFusePoints((ushort)(first - 1)));
        Assert.Equal(0, bow.AffixLevel);
        ushort second = rules.GetFuseRequirement(3, 1);
        // The points now total (first - 1) + (second + 2) = first + second + 1, which pays for two
        // stars and leaves 1 point over.
        Assert.True(bow.AddFusePoints((ushort)(second + 2)));
        Assert.Equal(2, bow.AffixLevel);
        Assert.Equal(1, bow.FusePoints);

        // A huge amount reaches the last star and the surplus is dropped, so the bow ends at level
        // 3 with 0 points.
        Assert.True(bow.AddFusePoints(ushort.MaxValue / 2));
        Assert.Equal(3, bow.AffixLevel);
        Assert.Equal(0, bow.FusePoints);
        Assert.False(bow.CanUpgradeQuality());
        // At maximum quality, adding even one point throws a plain Exception.
        Assert.Throws<Exception>(() => bow.AddFusePoints(1));
        Assert.Throws<ArgumentOutOfRangeException>(() => rules.GetFuseSoftCurrencyCostPerFP(bow));
    }
}

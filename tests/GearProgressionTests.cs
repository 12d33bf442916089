/*
 * Tests gear progression against the shipped game data. The first test upgrades a Fire one-hand
 * sword on the global profile, checking the spend and the strength gain, and then recycles it with
 * hand-built rewards. The second starts a fresh player and has the menu system's recycle manager
 * compute the rewards: a preview and the real results. The third only adds up and clears recycle
 * results, with no profile involved. Each of the first two checks that the recycled sword leaves
 * the stash.
 */
using UnityEngine;
using WelroLor;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one after another, so these tests never change the shared
/// profile and game data at the same time.
/// </summary>
[Collection("GameData")]
public class GearProgressionTests
{
    [Fact]
    public void UpgradingAGearSpendsSoftCurrencyAndRaisesItsStatsThenRecyclingRewardsAndRemovesIt()
    {
        MightyPlayerProfile profile = GameDataBoot.GlobalData.PlayerProfile;
        Gear sword = GearGenerator.GenerateNewGear(0.5f, 3, 1, GearType.OneHandSword, "Stuff_OneHandSword_Fire", GearElement.Fire);
        profile.Stash.AddStuffToStash(sword);
        // A large soft balance lets the upgrade be paid whatever it costs, so the test checks only
        // the amount taken.
        profile.Resources.AddCurrency(MightyCurrencyType.Soft, 100000);

        uint softBefore = profile.Resources.Currencies[(int)MightyCurrencyType.Soft];
        float strengthBefore = sword.Stats.STR;
        // The cost of reaching upgrade level 1 is read before upgrading, so it can be matched
        // exactly against the drop in the balance.
        uint cost = GearSystemData.ComputeUpgradeCost(sword, 1);
        // Its full potential, at its max rank and quality, scores above the gear as it is.
        float fullPotential = sword.ComputeFullPotential();
        Assert.True(fullPotential > sword.Metascore);
        Assert.True(sword.FullPotentialStats.STR > strengthBefore);

        profile.UpgradeGear(sword);

        Assert.Equal(1, sword.UpgradeLevel);
        Assert.True(sword.Stats.STR > strengthBefore);
        Assert.True(cost > 0);
        Assert.Equal(softBefore - cost, profile.Resources.Currencies[(int)MightyCurrencyType.Soft]);

        var results = new GearRecycleResults();
        results.AddSoftCurrency(250);
        results.AddMaterial(MaterialType.A_1, MaterialElement.Fire, 3);
        uint materialBefore = profile.Resources.Materials[(int)MaterialType.A_1, (int)MaterialElement.Fire];

        // RecycleGear credits whatever the given results hold: here 250 soft and 3 Fire A_1
        // materials, on top of the balance left after the upgrade.
        profile.RecycleGear(sword, results);

        Assert.Equal(softBefore - cost + 250, profile.Resources.Currencies[(int)MightyCurrencyType.Soft]);
        Assert.Equal(materialBefore + 3, profile.Resources.Materials[(int)MaterialType.A_1, (int)MaterialElement.Fire]);
        Assert.DoesNotContain(sword, profile.Stash.StashedGear);
    }

    [Fact]
    public void RecyclingAGearFromTheMenuGivesTheRewardsItsElementAndRankShipWith()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.ProfileWithSaves();
        RecycleDropManager recycling = new GameObject("MenuSystem").AddComponent<MightyMenuSystem>().RecycleDropManager;
        Gear sword = GearGenerator.GenerateNewGear(0.5f, 3, 1, GearType.OneHandSword, "Stuff_OneHandSword_Fire", GearElement.Fire);
        profile.Stash.AddStuffToStash(sword);
        uint soft = profile.Resources.SoftCurrency;
        uint fire = profile.Resources.Materials[(int)MaterialType.A_1, (int)MaterialElement.Fire];

        var preview = new GearRecycleResults();
        // The preview and the real results both come from the shipped recycle data: 50 soft and
        // one Fire A_1 material for this sword.
        recycling.ComputePotentialRecycleResults(sword, ref preview, 6);
        var results = new GearRecycleResults();
        recycling.ComputeRecycleResults(sword, ref results);
        profile.RecycleGear(sword, results);

        Assert.Equal(50u, preview.SoftCurrency);
        Assert.Equal(1u, preview.GetMaterialCount(MaterialType.A_1, MaterialElement.Fire));
        Assert.Equal(soft + 50, profile.Resources.SoftCurrency);
        Assert.Equal(fire + 1, profile.Resources.Materials[(int)MaterialType.A_1, (int)MaterialElement.Fire]);
        Assert.DoesNotContain(sword, profile.Stash.StashedGear);

        // A rank past the shipped data has nothing to give.
        sword.RankLevel = 6;
        Assert.Throws<System.Exception>(() => recycling.ComputeRecycleResults(sword, ref results));
    }

    [Fact]
    public void RecycleResultsAddUpAndCountMaterialAndCurrencyDrops()
    {
        var first = new GearRecycleResults();
        first.AddDrop(new MaterialDrop(2, MaterialType.B_1, MaterialElement.Ice, DropRarity.Common));
        first.AddDrop(new CurrencyDrop(40, MightyCurrencyType.Soft, DropRarity.Common));
        var total = new GearRecycleResults();
        // Adding the same results twice doubles each count, so 40 soft becomes 80 and 2 Ice B_1
        // materials become 4.
        total.Add(first);
        total.Add(first);

        Assert.Equal(80u, total.SoftCurrency);
        Assert.Equal(4u, total.GetMaterialCount(MaterialType.B_1, MaterialElement.Ice));
        Assert.True(total.ContainsAnyMaterial());
        // Clear empties the materials and the currency alike.
        total.Clear();
        Assert.False(total.ContainsAnyMaterial());
        Assert.Equal(0u, total.SoftCurrency);
    }
}

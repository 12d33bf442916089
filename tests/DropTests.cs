/*
 * Tests how drops are made and shared out. Drop.GetDrop turns a drop id into a gear, material or
 * currency drop. DropDistributor spreads a floor's undistributed drops over its enemy, chest and
 * destructible packs. DropTools splits coin totals into piles and builds weighted random tables.
 * LootTableTests, further down, loads drop tables from JSON assets through GachaDropManager and
 * checks weighted picks, child tables, guarantees, unique entries and level conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class DropTests
{
    [Fact]
    public void DropIdsFromTheTablesBecomeGearMaterialOrCurrencyDrops()
    {
        TestSetup.FreshPlayer();
        // The id yields gear type Chest, rank 3, affix level 1 and element Fire. The quantity 5 is
        // not checked for gear.
        var gear = Assert.IsType<GearDrop>(Drop.GetDrop("Gear_Chest_SR_3_QU_1_Fire", 5));
        Assert.Equal((GearType.Chest, (byte)3, (byte)1, GearElement.Fire), (gear.GearType, gear.RankLevelMax, gear.AffixLevelMax, gear.Element));
        Assert.Equal("Gear_Chest_SR_3_QU_1_Fire", gear.ToString());
        // With no rarity set here, the gear's collectible key ends in Common.
        Assert.Equal("CollectibleDrop_Gear_Common", gear.GetCollectibleDropKey());

        var material = Assert.IsType<MaterialDrop>(Drop.GetDrop("Materials_B_2_Ice", 4));
        Assert.Equal((MaterialType.B_2, MaterialElement.Ice, 4u), (material.MaterialType, material.MaterialElement, material.Quantity));

        // The id maps to the HardGachaKey currency and drop type, and the argument 2 becomes the
        // Quantity.
        var keys = Assert.IsType<CurrencyDrop>(Drop.GetDrop("Key_Gacha_HC", 2));
        Assert.Equal((MightyCurrencyType.HardGachaKey, DropType.HardGachaKey, 2u), (keys.CurrencyType, keys.GetDropType(), keys.Quantity));
        Assert.Equal("Key_Gacha_HC", keys.ToString());
        // Changing DropRarity changes the key's suffix, here to Rare.
        keys.DropRarity = DropRarity.Rare;
        Assert.Equal("CollectibleDrop_HardGachaKey_Rare", keys.GetCollectibleDropKey());
    }

    [Fact]
    public void DropIdErrors()
    {
        TestSetup.FreshPlayer();
        // Ids match exactly; an unknown one gives no drop.
        Assert.Null(Drop.GetDrop("key_gacha_hc", 1));
        Assert.Null(Drop.GetDrop("Diamonds", 1));
        // A well-formed id naming an unknown type or element is a data error.
        Assert.Throws<ArgumentException>(() => Drop.GetDrop("Gear_Cape_SR_3_QU_1_Fire", 1));
        Assert.Throws<ArgumentException>(() => Drop.GetDrop("Gear_Chest_SR_3_QU_1_Poison", 1));
        Assert.Throws<ArgumentException>(() => Drop.GetDrop("Materials_Z_9_Fire", 1));
        // Gear needs a star rank of at least one.
        Assert.Throws<ArgumentOutOfRangeException>(() => Drop.GetDrop("Gear_Chest_SR_0_QU_1_Fire", 1));
    }

    /// <summary>
    /// Gives every DropType its own empty list first, so every type has a list. Coins are added as
    /// piles of 10 soft currency, and gears go into the Gear list.
    /// </summary>
    static Dictionary<int, List<Drop>> Undistributed(int coins, params GearDrop[] gears)
    {
        var drops = new Dictionary<int, List<Drop>>();
        for (int i = 0; i < (int)DropType.Count; i++)
            drops[i] = new List<Drop>();
        for (int i = 0; i < coins; i++)
            drops[(int)DropType.Coins].Add(new CurrencyDrop(10, MightyCurrencyType.Soft, DropRarity.Common));
        drops[(int)DropType.Gear].AddRange(gears);
        return drops;
    }

    /// <summary>
    /// Seeds the distributor's generator so the splits repeat. It writes the per-floor weights into
    /// m_dropsWeightByFloor and gives it a source count with enemies, chests and destructibles on
    /// floor 0 only.
    /// </summary>
    static DropDistributor Distributor(float[] floorWeights, int enemies, int chests, int destructibles, int seed)
    {
        var distributor = new DropDistributor { RNG = new Random(seed) };
        distributor.Initialize();
        Set(distributor, "m_dropsWeightByFloor", floorWeights);
        // The dungeon's spawners counted per floor (what ComputeDropSourceCount reads from the level).
        var count = new DropSourceCount();
        count.Initialize();
        count.AddToSourceCount(GameplayElementType.Enemy, 0, enemies);
        count.AddToSourceCount(GameplayElementType.Chest, 0, chests);
        count.AddToSourceCount(GameplayElementType.Destructible, 0, destructibles);
        Set(distributor, "m_dropSourceCount", count);
        return distributor;
    }

    static List<DropsPack> Packs(DropDistributor distributor, GameplayElementType type)
    {
        var packs = new List<DropsPack>();
        // Retrieves packs until the distributor returns null, so the list holds every pack left
        // for that type.
        for (DropsPack pack; (pack = distributor.RetrieveDropsPack(type)) != null;)
            packs.Add(pack);
        return packs;
    }

    [Fact]
    public void AFloorsLootIsSharedOutAmongItsDropSources()
    {
        TestSetup.FreshPlayer();
        // Floor 0 holds all the weight, so all the loot goes to it: 12 coin piles and one helmet,
        // 13 drops over 6 sources.
        DropDistributor distributor = Distributor(new[] { 1f, 0f, 0f }, enemies: 3, chests: 1, destructibles: 2, seed: 4);
        var drops = Undistributed(12, new GearDrop(GearType.Helmet, 2, 0, GearElement.Ice, DropRarity.Common));

        distributor.DistributeDrops(0, ref drops);

        Assert.All(drops.Values, list => Assert.Empty(list));
        var enemies = Packs(distributor, GameplayElementType.Enemy);
        var chests = Packs(distributor, GameplayElementType.Chest);
        var destructibles = Packs(distributor, GameplayElementType.Destructible);
        Assert.Equal((3, 1, 2), (enemies.Count, chests.Count, destructibles.Count));
        Assert.Empty(Packs(distributor, GameplayElementType.Mimic));
        // Packs that received nothing have null Drops, so they are filtered out before flattening.
        var all = enemies.Concat(chests).Concat(destructibles).Where(p => p.Drops != null).SelectMany(p => p.Drops).ToList();
        Assert.Equal(13, all.Count);
        // Every chest gets at least one pile of coins; destructibles never get items.
        Assert.Contains(chests[0].Drops, d => d is CurrencyDrop);
        Assert.DoesNotContain(destructibles.Where(p => p.Drops != null).SelectMany(p => p.Drops), d => d is GearDrop);
    }

    [Fact]
    public void DistributionRules()
    {
        TestSetup.FreshPlayer();
        // A floor takes its share by weight of itself and the floors after it: 1 of 1+1+2 of 8 coins = 2,
        // after the chest's minimum pile.
        DropDistributor distributor = Distributor(new[] { 1f, 1f, 2f }, enemies: 2, chests: 1, destructibles: 0, seed: 1);
        var drops = Undistributed(9);
        distributor.DistributeDrops(0, ref drops);
        // Nine piles minus the chest's one leaves 8. Floor 0 takes 8 × 1/4 = 2, so 3 piles go out
        // and 6 stay.
        Assert.Equal(6, drops[(int)DropType.Coins].Count);

        // A floor of weight zero gets nothing, not even the minimum piles.
        distributor = Distributor(new[] { 0f, 1f, 1f }, enemies: 2, chests: 1, destructibles: 0, seed: 1);
        drops = Undistributed(5);
        distributor.DistributeDrops(0, ref drops);
        Assert.Equal(5, drops[(int)DropType.Coins].Count);
        Assert.Null(Packs(distributor, GameplayElementType.Chest)[0].Drops);

        // The best gear (here the highest star rank) is kept apart from the pool, the rest can go as bonus.
        var best = new GearDrop(GearType.Chest, 5, 1, GearElement.Fire, DropRarity.Common);
        drops = Undistributed(0, new GearDrop(GearType.Helmet, 2, 3, GearElement.Fire, DropRarity.Common), best);
        // The chest of rank 5 beats the helmet of rank 2 and goes alone into BestDropsPack. The
        // helmet stays in the Gear list.
        distributor.DistributeBestDrops(ref drops);
        Assert.Equal(new Drop[] { best }, distributor.BestDropsPack.Drops);
        var rest = drops[(int)DropType.Gear];
        // The remaining gear list is emptied into BonusDropsPack.
        distributor.DistributeBonusDrops(ref rest);
        Assert.Empty(rest);
        Assert.Single(distributor.BonusDropsPack.Drops);

        // Packs are asked for only after a distribution.
        var fresh = new DropDistributor();
        fresh.Initialize();
        Assert.Throws<KeyNotFoundException>(() => fresh.RetrieveDropsPack(GameplayElementType.Enemy));
    }

    [Fact]
    public void CoinsAreSplitIntoPilesThatAddUpToTheTotal()
    {
        TestSetup.FreshPlayer();
        var piles = new List<Drop>();
        // Splits 200 coins into 15 to 25 piles. Each pile's share of the total sets its rarity, as
        // the loop checks: 20% or more is Rare and 10% or more is Uncommon. A 30-coin pile is 15%
        // and so Uncommon.
        DropTools.GenerateDroppedCurrencyList(ref piles, 200, 15, 25, 40, 20, 10, new Random(3));
        var amounts = piles.Cast<CurrencyDrop>().ToList();
        Assert.Equal(200u, (uint)amounts.Sum(p => p.Quantity));
        Assert.InRange(amounts.Count, 15, 25);
        foreach (CurrencyDrop pile in amounts)
        {
            float share = 100f * pile.Quantity / 200;
            Assert.Equal(share >= 20 ? DropRarity.Rare : share >= 10 ? DropRarity.Uncommon : DropRarity.Common, pile.DropRarity);
            Assert.Equal(MightyCurrencyType.Soft, pile.CurrencyType);
        }
    }

    [Fact]
    public void CoinPileRules()
    {
        TestSetup.FreshPlayer();
        // Fewer coins than the minimum pile count: one coin a pile.
        var piles = new List<Drop>();
        DropTools.GenerateDroppedCurrencyList(ref piles, 4, 15, 25, 40, 20, 10, new Random(3));
        Assert.Equal(new uint[] { 1, 1, 1, 1 }, piles.Cast<CurrencyDrop>().Select(p => p.Quantity));

        // Packs of coins for a count of sources: the sum is kept and no pack is empty.
        var amounts = new List<uint>();
        // This overload fills a List<uint> with exactly 5 packs. Each must hold at least 90% of an
        // even share: 103 × 90 / 100 / 5 = 18 in integer arithmetic. A zero total or a zero pack
        // count throws.
        DropTools.GenerateDroppedCurrencyList(ref amounts, 103, 5, 20, new Random(8));
        Assert.Equal(103u, (uint)amounts.Sum(a => a));
        Assert.Equal(5, amounts.Count);
        Assert.All(amounts, a => Assert.InRange(a, 103u * 90 / 100 / 5, 103u));
        Assert.ThrowsAny<Exception>(() => DropTools.GenerateDroppedCurrencyList(ref amounts, 0, 5, 20, new Random(8)));
        Assert.ThrowsAny<Exception>(() => DropTools.GenerateDroppedCurrencyList(ref amounts, 10, 0, 20, new Random(8)));

        // Weighted tables: zero weights never come out, the others in proportion.
        var table = new List<KeyThresholdPair<string>>();
        // Weights 0, 1 and 3 become thresholds, so "often" should come out about 3/4 of the 4000
        // seeded picks.
        DropTools.CreateRandomTable(new Dictionary<string, float> { { "never", 0f }, { "rare", 1f }, { "often", 3f } }, ref table);
        var rng = new Random(5);
        var picks = Enumerable.Range(0, 4000).Select(_ => DropTools.GetFromRandomTable(table, rng)).ToList();
        Assert.DoesNotContain("never", picks);
        Assert.InRange(picks.Count(p => p == "often") / 4000f, 0.7f, 0.8f);
    }
}

/// <summary>
/// Writes drop tables as JSON text assets into the fresh player's Resources folder and draws from
/// them through GachaDropManager.
/// </summary>
[Collection("GameData")]
public class LootTableTests
{
    const int Level = 2;   // DropTableConditionalRule.PlayerLevel: bounds 0 mean "any level"

    /// <summary>
    /// Builds one m_lootDescriptions entry as JSON. Every entry uses the PlayerLevel condition with
    /// ConditionalParameter1 as the minimum level. GuarantedRefreshRule is 1 when daily and 0
    /// otherwise.
    /// </summary>
    static string Entry(string id, uint amount, int weight, int diffWeight = 0, int rollsToGuarantee = 0, int minLevel = 0, bool daily = false) =>
        "{\"ID\":\"" + id + "\",\"Amount\":" + amount + ",\"Weight\":" + weight + ",\"ReplacementDiffWeight\":" + diffWeight +
        ",\"RollsNeededToGuarantee\":" + rollsToGuarantee + ",\"GuarantedRefreshRule\":" + (daily ? 1 : 0) +
        ",\"ConditionalRule\":" + Level + ",\"ConditionalParameter1\":" + minLevel + "}";

    /// <summary>
    /// Writes the table asset under Data/DropTables, then loads it inside LoadingFrom so the
    /// manager reads from that resources folder. The single definition names the table and how many
    /// draws GenerateDrops makes.
    /// </summary>
    static GachaDropManager LoadTables(string resources, uint draws, string table, params string[] entries)
    {
        ShipAsset(resources, "Data/DropTables/" + table, "{\"m_ID\":\"" + table + "\",\"m_lootDescriptions\":[" + string.Join(",", entries) + "]}");
        var manager = new GachaDropManager();
        manager.Initialize();
        LoadingFrom(resources, () => { manager.LoadDropTables(new[] { new MightyDropDefinition { DropTableName = table, DrawAmount = draws } }); return 0; });
        return manager;
    }

    [Fact]
    public void ALootTableDrawsWeightedDropsIncludingFromChildTables()
    {
        string data = TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        string resources = System.IO.Path.Combine(data, "Resources");
        // Gems is a child table: naming it as an entry id in Chest makes that pick draw from Gems,
        // whose only entry is 5 HC.
        ShipAsset(resources, "Data/DropTables/Gems", "{\"m_ID\":\"Gems\",\"m_lootDescriptions\":[" + Entry("HC", 5, 1) + "]}");
        GachaDropManager manager = LoadTables(resources, 400, "Chest",
            Entry("SC", 50, 6), Entry("Materials_A_1_Fire", 2, 2), Entry("Gems", 1, 1), Entry("Null", 1, 1));

        // Weights 6, 2, 1 and 1 out of 10 over 400 draws give expected counts of 240 coins, 80
        // material picks, 40 gems and 40 Null picks that yield nothing. The ranges allow for
        // chance.
        manager.GenerateDrops();

        var drops = manager.UndistributedDrops;
        var coins = drops[(int)DropType.Coins].Cast<CurrencyDrop>().ToList();
        var gems = drops[(int)DropType.Hard].Cast<CurrencyDrop>().ToList();
        var material = Assert.IsType<MaterialDrop>(Assert.Single(drops[(int)DropType.Material]));
        Assert.All(coins, c => Assert.Equal(50u, c.Quantity));
        Assert.All(gems, g => Assert.Equal(5u, g.Quantity));
        Assert.Equal((MaterialType.A_1, MaterialElement.Fire), (material.MaterialType, material.MaterialElement));
        // Material picks merge into one drop that gains 2 per pick, so halving its quantity gives
        // the pick count.
        int materialDraws = (int)material.Quantity / 2;
        Assert.InRange(400 - coins.Count - gems.Count - materialDraws, 15, 65);   // the "Null" share: about 40
        Assert.InRange(coins.Count, 200, 280);
        Assert.InRange(materialDraws, 50, 110);
        Assert.InRange(gems.Count, 15, 65);
    }

    [Fact]
    public void LootTableRules()
    {
        string data = TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        string resources = System.IO.Path.Combine(data, "Resources");

        // A guaranteed entry comes out at least once every (rolls + 1) draws, however small its weight.
        GachaDropManager manager = LoadTables(resources, 40, "Pity", Entry("SC", 1, 1000), Entry("HC", 1, 1, rollsToGuarantee: 3));
        manager.GenerateDrops();
        // With 3 rolls, HC comes at least once in every 4 draws, so 40 draws give at least 10.
        Assert.InRange(manager.UndistributedDrops[(int)DropType.Hard].Count, 10, 20);

        // A daily guarantee's progress is saved with the profile and carries over to the next run.
        manager = LoadTables(resources, 3, "DailyPity", Entry("SC", 1, 100000), Entry("HC", 1, 1, rollsToGuarantee: 3, daily: true));
        manager.GenerateDrops();
        Assert.Empty(manager.UndistributedDrops[(int)DropType.Hard]);
        manager.SaveDropTables();
        manager = LoadTables(resources, 1, "DailyPity", Entry("SC", 1, 100000), Entry("HC", 1, 1, rollsToGuarantee: 3, daily: true));
        manager.GenerateDrops();
        Assert.Single(manager.UndistributedDrops[(int)DropType.Hard]);

        // An entry that loses its whole weight when picked comes out once a generation, then is back.
        manager = LoadTables(resources, 10, "Unique", Entry("SC", 1, 1), Entry("HC", 1, 1000, diffWeight: 1000));
        // HC's diff weight equals its weight, so after one pick it weighs nothing for the rest of
        // the 10 draws. The next GenerateDrops restores it, and the list keeps the first HC,
        // giving 2.
        manager.GenerateDrops();
        Assert.Single(manager.UndistributedDrops[(int)DropType.Hard]);
        manager.GenerateDrops();
        Assert.Equal(2, manager.UndistributedDrops[(int)DropType.Hard].Count);

        // An entry whose level condition is not met never comes out.
        manager = LoadTables(resources, 50, "Veteran", Entry("SC", 1, 1), Entry("HC", 1, 1000, minLevel: 40));
        // HC needs level 40 and the fresh player is below it, so all 50 draws fall to SC.
        manager.GenerateDrops();
        Assert.Empty(manager.UndistributedDrops[(int)DropType.Hard]);
        Assert.Equal(50, manager.UndistributedDrops[(int)DropType.Coins].Count);
    }
}

/*
 * Checks StoryDropManager against drop tables written as JSON files under a temporary Resources
 * root, which is restored afterwards. The manager is initialized, loads the level's drop
 * definitions, generates drops, and then hands them to a StoryRewardPack.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class StoryDropTests
{
    static void Table(string root, string id, string descriptions)
    {
        string file = Path.Combine(root, "Data", "DropTables", id + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // Each table is Data/DropTables/<id>.json, holding its ID and its comma-joined loot
        // entries.
        File.WriteAllText(file, "{\"m_ID\":\"" + id + "\",\"m_lootDescriptions\":[" + descriptions + "]}");
    }

    [Fact]
    public void ALevelsDropTablesGiveItsCoinsSplitIntoPacksAndItsMaterialsRegroupedReadyForTheRewardPack()
    {
        string data = TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        string resources = Resources.Root;
        try
        {
            Resources.Root = Path.Combine(data, "Resources");
            // Entries open from any player level, but the shards only once the tutorial is done.
            const string anyLevel = ",\"Weight\":1,\"ConditionalRule\":2}";
            // The coin entry is drawn three times; the shard entry, which lacks the any-level
            // rule, never lands in the pack below.
            Table(Resources.Root, "StoryCoins", "{\"ID\":\"SC\",\"Amount\":40" + anyLevel + ",{\"ID\":\"SH\",\"Amount\":9,\"Weight\":1000}");
            Table(Resources.Root, "StoryMaterials", "{\"ID\":\"FireMaterials\",\"Amount\":1" + anyLevel);
            // The StoryMaterials entry names the FireMaterials table, so each of its two draws
            // yields 3 fire materials.
            Table(Resources.Root, "FireMaterials", "{\"ID\":\"Materials_A_1_Fire\",\"Amount\":3" + anyLevel);

            var drops = new StoryDropManager();
            drops.Initialize();
            drops.LoadDropTables(new[]
            {
                new MightyDropDefinition { DropTableName = "StoryCoins", DrawAmount = 3 },
                new MightyDropDefinition { DropTableName = "StoryMaterials", DrawAmount = 2 },
            });
            drops.GenerateDrops();

            List<Drop> coins = drops.UndistributedDrops[(int)DropType.Coins];
            // 3 draws × 40 = 120 coins, split into packs that are each non-empty.
            Assert.Equal(120u, (uint)coins.Cast<CurrencyDrop>().Sum(c => c.Quantity));
            Assert.All(coins, c => Assert.True(((CurrencyDrop)c).Quantity > 0));
            // The two fire-material draws are regrouped into one drop of 6.
            MaterialDrop material = Assert.IsType<MaterialDrop>(Assert.Single(drops.UndistributedDrops[(int)DropType.Material]));
            Assert.Equal(6u, material.Quantity);
            Assert.Equal(1, drops.MaterialDropCount);

            var pack = new StoryRewardPack();
            drops.FillRewardPack(pack);
            Assert.Equal(120u, pack.Resources.SoftCurrency);
            Assert.Equal(6u, Assert.Single(pack.MaterialDrops).Quantity);
            Assert.Equal(0u, pack.Resources.ShardCurrency);
            // Filling the pack takes the coins out of the undistributed list.
            Assert.Empty(drops.UndistributedDrops[(int)DropType.Coins]);
        }
        finally
        {
            Resources.Root = resources;
        }
    }
}

/*
 * Tests MightyDropTable draws and their saved state. Draws pick by weight, and a picked entry
 * leaves the rotation until its refresh rule brings it back. Guarantees force a rare entry within
 * its roll count, and conditional rules on tutorial, level, spending and quests filter entries.
 * Table builds a table and loads its saved counters. Draw refreshes the rules, generates into a
 * fresh GachaDropManager and returns the currency types drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class DropTableTests
{
    /// <summary>
    /// LoadFromSave runs after the descriptions are set, so counters saved under the same id apply
    /// to them. The reload of the daily table below depends on this.
    /// </summary>
    static MightyDropTable Table(string id, params DropDescription[] descriptions)
    {
        var table = ScriptableObject.CreateInstance<MightyDropTable>();
        table.m_ID = id;
        table.SetLootDescriptions(descriptions);
        table.LoadFromSave();
        return table;
    }

    static List<MightyCurrencyType> Draw(MightyDropTable table, uint amount)
    {
        var manager = new GachaDropManager();
        manager.Initialize();
        // RefreshRules runs before each draw, which is what brings CurrentDraw entries back for
        // the next draw.
        table.RefreshRules();
        table.GenerateDrops(manager.UndistributedDrops, amount, manager);
        return manager.UndistributedDrops.Values.SelectMany(list => list).Cast<CurrencyDrop>().Select(d => d.CurrencyType).ToList();
    }

    static DropDescription Once(string id, DropTableRefreshRule rule, DropTableConditionalRule condition = DropTableConditionalRule.TutorialNotFinished)
    {
        // As the tests below expect, each entry built here drops at most once between refreshes.
        // SC and HC come out as Soft and Hard currency.
        return new DropDescription(id, 10, 10, 10, rule, 0, DropTableRefreshRule.CurrentDraw, condition);
    }

    [Fact]
    public void ADrawPicksDropsByWeightAndAPickedItemLeavesTheRotationUntilItsRefresh()
    {
        TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        MightyDropTable table = Table("chest", Once("SC", DropTableRefreshRule.CurrentDraw), Once("HC", DropTableRefreshRule.CurrentDraw));

        // Each item drops once per draw, and the table then runs dry.
        List<MightyCurrencyType> drops = Draw(table, 3);
        Assert.Equal(2, drops.Count);
        Assert.Contains(MightyCurrencyType.Soft, drops);
        Assert.Contains(MightyCurrencyType.Hard, drops);

        // CurrentDraw puts them back for the next draw.
        Assert.Equal(2, Draw(table, 2).Distinct().Count());
    }

    [Fact]
    public void RefreshGuaranteeConditionsAndSavedCounters()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.GlobalData.PlayerProfile;

        // A daily item stays out of rotation the same day, comes back the next day, and its counter is saved.
        MightyDropTable daily = Table("daily", Once("SC", DropTableRefreshRule.Daily), Once("HC", DropTableRefreshRule.Daily));
        Assert.Equal(2, Draw(daily, 2).Count);
        Assert.Empty(Draw(daily, 1));
        daily.Save();
        MightyDropTable reloaded = Table("daily", Once("SC", DropTableRefreshRule.Daily), Once("HC", DropTableRefreshRule.Daily));
        Assert.Empty(Draw(reloaded, 1));
        foreach (DropDescription d in reloaded.m_lootDescriptions)
            d.ReplacementTime = DateTime.Now.AddDays(-1);
        Assert.Single(Draw(reloaded, 1));

        // A rare item with a guarantee comes within its roll count.
        var common = new DropDescription("SC", 1, 1000, 0, DropTableRefreshRule.CurrentDraw, 0, DropTableRefreshRule.CurrentDraw, DropTableConditionalRule.TutorialNotFinished);
        var rare = new DropDescription("HC", 1, 1, 0, DropTableRefreshRule.CurrentDraw, 2, DropTableRefreshRule.Daily, DropTableConditionalRule.TutorialNotFinished);
        // The common entry far outweighs the rare one, so HC appearing in three draws comes from
        // its guarantee.
        Assert.Contains(MightyCurrencyType.Hard, Draw(Table("guarantee", common, rare), 3));

        // Conditions: the tutorial is not done and the player is level 1.
        Assert.False(profile.TutorialProgression.IsPrimaryTutorialCompleted());
        MightyDropTable conditional = Table("conditional",
            Once("SC", DropTableRefreshRule.CurrentDraw, DropTableConditionalRule.TutorialFinished),
            new DropDescription("HC", 1, 10, 0, DropTableRefreshRule.CurrentDraw, 0, DropTableRefreshRule.CurrentDraw, DropTableConditionalRule.PlayerLevel, 5, 0),
            new DropDescription("SH", 1, 10, 0, DropTableRefreshRule.CurrentDraw, 0, DropTableRefreshRule.CurrentDraw, DropTableConditionalRule.PlayerLevel, 0, 2),
            new DropDescription("XP", 1, 10, 0, DropTableRefreshRule.CurrentDraw, 0, DropTableRefreshRule.CurrentDraw, DropTableConditionalRule.MoneySpent, 0, 0));
        // Only SH passes: SC wants the tutorial finished, HC wants level 5 or more, and XP's
        // money-spent condition is not met. SH's bounds of 0 and 2 admit level 1, so two draws
        // give two shards.
        Assert.Equal(new[] { MightyCurrencyType.Shard, MightyCurrencyType.Shard }, Draw(conditional, 2));
    }

    [Fact]
    public void AQuestConditionOpensAnItemOnceItsCastlesQuestIsCompleted()
    {
        TestSetup.FreshPlayer();
        MightyPlayerProfile profile = GameDataBoot.ProfileWithSaves();
        // Completing quest 0 on NORMAL in the castle loaded from resources is what the SC entry
        // below checks for.
        CastleData castle = Resources.Load<CastleData>("Data/Castles/Castle_01");
        profile.UnlockStoryCastle(castle);
        profile.CompleteStoryQuest(castle.CastleId, StoryCastleDifficulty.NORMAL, 0);

        // Castle 1 quest 0 is done; castle 1 quest 1 is not, nor is anything of castle 2, not reached yet.
        MightyDropTable table = Table("quest",
            new DropDescription("SC", 1, 10, 0, DropTableRefreshRule.CurrentDraw, 0, DropTableRefreshRule.CurrentDraw, DropTableConditionalRule.QuestFinished, 1, 0),
            new DropDescription("HC", 1, 10, 0, DropTableRefreshRule.CurrentDraw, 0, DropTableRefreshRule.CurrentDraw, DropTableConditionalRule.QuestFinished, 1, 1),
            new DropDescription("SH", 1, 10, 0, DropTableRefreshRule.CurrentDraw, 0, DropTableRefreshRule.CurrentDraw, DropTableConditionalRule.QuestFinished, 2, 0));
        Assert.Equal(new[] { MightyCurrencyType.Soft, MightyCurrencyType.Soft }, Draw(table, 2));
    }
}

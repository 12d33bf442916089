/*
 * Tests StatsComponent, a set of stats (STR, CHC, CHD, HP, DEF and one more field). It covers
 * critical-hit damage, derived DPS and toughness, field-wise arithmetic, and access by name or by
 * GameStats type. A seeded Random makes the critical rolls repeatable.
 */
using System;
using WelroLor;
using Xunit;

[Collection("Engine")]
public class StatsTests
{
    [Fact]
    public void AHitIsCriticalByItsChanceAndAddsTheCriticalDamageOnTop()
    {
        TestSetup.FreshPlayer();
        var stats = new StatsComponent(40f, 1f, 0.5f, 100f, 0.2f, 0f);
        stats.SetCriticalRNG(new Random(7));

        // A CHC of 1 makes the roll critical, adding 40 × 0.5 = 20 for 60.
        Assert.Equal(60f, stats.ComputeAttackDamage(out bool critical));
        Assert.True(critical);

        stats.CHC = 0f;
        Assert.Equal(40f, stats.ComputeAttackDamage(out critical));
        Assert.False(critical);

        stats.CHC = 0.25f;
        int criticals = 0;
        for (int i = 0; i < 4000; i++)
        {
            stats.ComputeAttackDamage(out critical);
            if (critical) criticals++;
        }
        // At a CHC of 0.25, about 1000 of 4000 rolls are expected to be critical; the range allows
        // for the seeded draw.
        Assert.InRange(criticals, 850, 1150);
        // These values match 45 = 40 × (1 + 0.25 × 0.5) and 125 = 100 / (1 − 0.2).
        Assert.Equal(45f, stats.ComputeDPS());
        Assert.Equal(125f, stats.ComputeToughness(), 3);
    }

    [Fact]
    public void StatsCombineFieldByFieldAndAreSetAndReadByName()
    {
        TestSetup.FreshPlayer();
        var gear = new StatsComponent(10f, 0.1f, 0.5f, 200f, 0.1f, 0f);
        var bonus = new StatsComponent(2f, 0.05f, 0.25f, 50f, 0.05f, 0f);

        // Each operator works field by field: (10 + 2) × 2 − 2 / 2 = 23 for STR and (200 + 50) × 2
        // − 50 / 2 = 475 for HP.
        StatsComponent total = (gear + bonus) * 2f - bonus / 2f;
        Assert.Equal(23f, total.STR, 4);
        Assert.Equal(0.275f, total.CHC, 4);
        Assert.Equal(1.375f, total.CHD, 4);
        Assert.Equal(475f, total.HP, 4);
        Assert.Equal(0.275f, total.DEF, 4);
        Assert.Equal(total.STR + total.CHC + total.CHD, total.OffensiveSum(), 4);
        Assert.Equal(total.HP + total.DEF, total.DefensiveSum(), 4);

        var scaled = new StatsComponent(gear);
        // MultInPlace then AddInPlace give 10 × 2 + 2 = 22 and 200 × 3 + 50 = 650.
        scaled.MultInPlace(new StatsComponent(2f, 1f, 1f, 3f, 1f, 0f));
        scaled.AddInPlace(bonus);
        Assert.Equal(22f, scaled.STR);
        Assert.Equal(650f, scaled.HP);

        var named = new StatsComponent();
        named.SetStatFromName("HP", 80f);
        named.SetStatFromType(StatsComponent.GetStatFromName("CHD"), 0.3f);
        named.SetStatFromName("unknown", 5f);
        Assert.Equal(80f, named.GetStat(GameStats.HP));
        Assert.Equal(0.3f, named.GetStat(GameStats.CHD));
        // The sum of 80.3 shows that the unknown name was ignored by SetStatFromName, while
        // GetStatFromName throws for an unknown name.
        Assert.Equal(80.3f, named.Sum(), 4);
        Assert.Throws<Exception>(() => StatsComponent.GetStatFromName("SPEED"));
        Assert.False(StatsComponent.IsPercentStat(GameStats.STR));
        Assert.True(StatsComponent.IsPercentStat(GameStats.CHC));
    }
}

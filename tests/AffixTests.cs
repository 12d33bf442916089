/*
 * Checks affix upgrades from end to end. An affix's conditions are tested against an event report,
 * and when they hold, its effect changes the player's affliction modifiers. Gear is generated from
 * the shipped database with a seeded random source, and the description and behaviour of the affix
 * it gets are checked. Condition parameter parsing and the gear-quality and slot rules for
 * assigning an affix are also checked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class AffixTests
{
    /// <summary>
    /// Builds an affix effect that lengthens damage-over-time afflictions by the given percentage.
    /// </summary>
    static AffixEffect_IncreaseDurationOfAfflictions LongerDots(float percent)
    {
        var effect = ScriptableObject.CreateInstance<AffixEffect_IncreaseDurationOfAfflictions>();
        effect.m_afflictionType = AfflictionType.Dot;
        effect.DurationPercentageGain = percent;
        return effect;
    }

    /// <summary>
    /// Builds a condition of the given type and fails the test if its text parameter is refused.
    /// </summary>
    static T Condition<T>(string parameter) where T : BaseAffixCondition
    {
        var condition = ScriptableObject.CreateInstance<T>();
        Assert.True(condition.SetParameter(parameter));
        return condition;
    }

    /// <summary>
    /// Makes the foe liable to every affliction first, so the stun actually lands and the
    /// enemy-afflicted condition can see it.
    /// </summary>
    static void Stun(GamePlayer foe)
    {
        var liabilities = new AfflictionLiabilitiesComponent();
        liabilities.SetAllAfflictionLiability(true);
        foe.AfflictionComponent.InitializeAfflictionLiabilities(liabilities);
        var effect = ScriptableObject.CreateInstance<AfflictionStunEffectData>();
        var stun = ScriptableObject.CreateInstance<AfflictionData>();
        stun.m_EffectsData = new List<AfflictionEffectData> { effect };
        foe.AfflictionComponent.Afflict(Set(stun, "m_AfflictionType", AfflictionType.Stun), new AfflictionDataModifiers(1f), new StatsComponent(), null, new MightyActionTrackingMarkers(), 1);
    }

    [Fact]
    public void AnAffixUpgradeRunsItsEffectOnThePlayerWhenItsConditionsHold()
    {
        TestSetup.FreshPlayer();
        GamePlayer player = Hero();
        GamePlayer foe = Hero();
        AffixEffect_IncreaseDurationOfAfflictions asset = LongerDots(50f);
        var upgrade = new AffixUpgrade
        {
            Condition1 = Condition<AffixCondition_isEnemyAfflicted>("Stun"),
            Condition2 = Condition<AffixCondition_Random>("100"),
            Effect = asset,
        };
        // Plugs the upgrade before any TryStart, with no owner passed.
        upgrade.OnPlugged(null);
        var hit = new AffixEventReport_WithEnemy(AffixActivationEvent.OnEnemyHit, player, foe);

        // The foe is not stunned yet, so the first condition fails and the dot duration stays at
        // its base of 1.
        Assert.False(upgrade.TryStart(hit));
        Assert.Equal(1f, player.GetAfflictionDataModifiers(AfflictionType.Dot).Duration);

        Stun(foe);
        Assert.True(upgrade.TryStart(hit));
        // Each start adds 50% to the base: 1 + 0.5 + 0.5 = 2, not 1.5 × 1.5 = 2.25. Stun durations
        // are untouched.
        Assert.True(upgrade.TryStart(hit));
        Assert.Equal(2f, player.GetAfflictionDataModifiers(AfflictionType.Dot).Duration, 4);
        Assert.Equal(1f, player.GetAfflictionDataModifiers(AfflictionType.Stun).Duration);
        // The asset's own percentage is unchanged, so running the effect leaves the shared asset
        // as it was.
        Assert.Equal(50f, asset.DurationPercentageGain);
    }

    [Fact]
    public void AGearsAffixFromTheShippedDatabaseIsDescribedAndRunsOnTheHeroWhoEquipsIt()
    {
        TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        // A fixed seed and a fixed order of generation calls are what make the expected affix ids
        // below repeatable.
        var rng = new System.Random(1);
        Gear sword = Singleton<GearGenerator>.Instance.GenerateNewGear(new GearDrop(GearType.OneHandSword, 3, 2, GearElement.Fire, DropRarity.Common), rng, null);
        Gear helmet = Singleton<GearGenerator>.Instance.GenerateNewGear(new GearDrop(GearType.Helmet, 3, 2, GearElement.Fire, DropRarity.Common), rng, null);
        // The third argument is the quality; at quality 0 the generated helmet carries no affix.
        Gear plain = Singleton<GearGenerator>.Instance.GenerateNewGear(new GearDrop(GearType.Helmet, 3, 0, GearElement.Fire, DropRarity.Common), rng, null);

        Assert.Equal("Affix_LongerDots", sword.AffixGUID);
        Assert.Equal("Affix_SkillCooldown", helmet.AffixGUID);
        Assert.False(plain.HasAffix);
        Assert.Contains("35%", AffixDefinition.GetAffixDescriptionFormat(sword.AffixGUID, 2));
        // Ranks 0 and 1 describe the affix the same way; rank 2 shows its 35% gain.
        Assert.Equal(AffixDefinition.GetAffixDescriptionFormat(sword.AffixGUID, 1), AffixDefinition.GetAffixDescriptionFormat(sword.AffixGUID, 0));

        HumanGamePlayer player = Hero<HumanGamePlayer>();
        GamePlayer foe = Hero();
        player.AffixEventListener.PlugAffix(sword.AffixGUID, 2);
        for (int i = 0; i < 40; i++)
            player.AffixEventListener.Trigger_OnEnemyHit(foe);
        float duration = player.GetAfflictionDataModifiers(AfflictionType.Dot).Duration;
        // Forty hits trigger the affix at least once but not every time. Each trigger adds exactly
        // 0.35, so the duration is 1 plus a whole number of steps, for example 1 + 6 × 0.35 = 3.1.
        Assert.InRange(duration, 1.35f, 1f + 40 * 0.35f - 0.01f);
        float steps = (duration - 1f) / 0.35f;
        Assert.Equal(Math.Round(steps), steps, 3);
    }

    [Fact]
    public void AffixConditionAndAssignmentRules()
    {
        TestSetup.FreshPlayer();
        GamePlayer player = Hero();
        // An OnLoad report carries no enemy.
        var report = new AffixEventReport_Base(AffixActivationEvent.OnLoad, player);

        // Chance is a percentage: 0 never, 100 always, 30 about a third of the time.
        Assert.False(Condition<AffixCondition_Random>("0").IsReached(report));
        Assert.True(Condition<AffixCondition_Random>("100").IsReached(report));
        var third = Condition<AffixCondition_Random>("30");
        int reached = 0;
        for (int i = 0; i < 3000; i++)
            if (third.IsReached(report)) reached++;
        // At 30%, 3000 tries should reach about 900; the window 750–1050 allows for chance.
        Assert.InRange(reached, 750, 1050);

        // Bad parameters are refused; an enemy condition needs an event with an enemy.
        Assert.False(ScriptableObject.CreateInstance<AffixCondition_Random>().SetParameter("often"));
        Assert.False(ScriptableObject.CreateInstance<AffixCondition_isEnemyAfflicted>().SetParameter("Burn"));
        Assert.Throws<ArgumentException>(() => Condition<AffixCondition_isEnemyAfflicted>("Stun").IsReached(report));

        // An affix can go on gear one quality below its minimum, and only in its slots.
        var assignment = new AffixAssignmentParameters { GearQuality_min = 3, SlotTypes = new[] { GearSlot.MainHand, GearSlot.Helmet } };
        Assert.True(assignment.Matches(new GearDrop(GearType.OneHandAxe, 3, 2, GearElement.Fire, DropRarity.Common)));
        Assert.False(assignment.Matches(new GearDrop(GearType.OneHandAxe, 3, 1, GearElement.Fire, DropRarity.Common)));
        Assert.False(assignment.Matches(new GearDrop(GearType.Boots, 3, 3, GearElement.Fire, DropRarity.Common)));
        var noSlots = new AffixAssignmentParameters { GearQuality_min = 1 };
        // With SlotTypes left unset, Matches throws instead of returning false.
        Assert.ThrowsAny<Exception>(() => noSlots.Matches(new GearDrop(GearType.Boots, 3, 3, GearElement.Fire, DropRarity.Common)));
    }
}

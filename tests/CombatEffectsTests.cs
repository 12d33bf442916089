/*
 * Tests how action effects deliver results to targetables: attack effects that compute damage from
 * the source's stats or from a fixed value, and buff and action-alteration effects that reach a
 * character. Foe builds a Targetable whose hit delegate records every hit in a shared Hits log and
 * fills the attack report, so damage can be read without a real character. Attacker builds a
 * StatsComponent with a seeded critical generator. StartFight creates the entities manager and
 * base game objects that the effects run alongside.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class CombatEffectsTests
{
    /// <summary>
    /// Log shared by all foes of one test. Every hit appends its damage, critical flag and effect
    /// type. HP drops by the full damage, even below zero.
    /// </summary>
    sealed class Hits
    {
        public readonly List<(float damage, bool crit, ActionEffectTypes type)> Taken = new List<(float, bool, ActionEffectTypes)>();
        public float HP = 1000f;
    }

    /// <summary>A foe's targetable, its hit answered as a character's: HP taken off, the report filled.</summary>
    static Targetable Foe(Hits hits)
    {
        var foe = new GameObject("Foe").AddComponent<Targetable>();
        foe.Initialize(TargetableSide.Monster);
        foe.OnHitDelegate = (ActionEffectTypes type, float damage, bool crit, ushort source, float shake, bool escape, ref AttackReport report) =>
        {
            hits.Taken.Add((damage, crit, type));
            // Damages reports at most the HP left: with HP 100 and a 150 hit, the report says 100
            // and HP becomes -50, which also flags the killing blow.
            report.Damages = Mathf.Min(hits.HP, damage);
            hits.HP -= damage;
            report.IsCritical = crit;
            report.IsKillingBlow = hits.HP <= 0;
        };
        return foe;
    }

    static AttackEffectLogic Attack(DamageParametersType type, float value, params Targetable[] targets)
    {
        var effect = ScriptableObject.CreateInstance<AttackEffect>();
        effect.m_damageParametersType = type;
        effect.m_damageParametersValue = value;
        var logic = (AttackEffectLogic)effect.CreateActionEffectLogic();
        logic.Initialize(null);
        foreach (Targetable target in targets)
            logic.AddTarget(target);
        return logic;
    }

    static StatsComponent Attacker(float str, float chc, float chd)
    {
        // The first three arguments are the strength, critical chance and critical damage passed
        // to Attacker. Seed 2 fixes the critical rolls so that results repeat from run to run.
        var stats = new StatsComponent(str, chc, chd, 100f, 0f, 0f);
        stats.SetCriticalRNG(new System.Random(2));
        return stats;
    }

    static void StartFight()
    {
        TestSetup.FreshPlayer();
        new GameObject("Entities").AddComponent<WelroLorEntitiesManager>();
        new GameObject("Game").AddComponent<MightyBaseGame>();
    }

    [Fact]
    public void AStatsAttackHitsEachTargetForTheSourcesDamageWithinTenPercent()
    {
        StartFight();
        var hits = new Hits();
        AttackEffectLogic slash = Attack(DamageParametersType.Stats, 1.5f, Foe(hits), Foe(hits));

        // Strength 100 times the value 1.5 gives 150, and the 0.9 to 1.1 spread bounds the hit to
        // 135-165. Both foes must take the same amount from this one application.
        slash.ApplyActionEffectToTargets(Attacker(100f, 0f, 0.5f), 0, null);

        Assert.Equal(2, hits.Taken.Count);
        Assert.All(hits.Taken, h => Assert.InRange(h.damage, 135f, 165f));
        Assert.All(hits.Taken, h => Assert.False(h.crit));
        Assert.Equal(hits.Taken[0].damage, hits.Taken[1].damage);
        Assert.Equal(ActionEffectTypes.Physical, hits.Taken[0].type);
    }

    [Fact]
    public void AttackDamageRules()
    {
        StartFight();
        var hits = new Hits();

        // A critical roll multiplies by 1 + CHD before the spread, and the hit says so.
        Attack(DamageParametersType.Stats, 1f, Foe(hits)).ApplyActionEffectToTargets(Attacker(100f, 1f, 0.5f), 0, null);
        // 100 × 1 × (1 + 0.5) = 150, and the spread bounds it to 135-165.
        Assert.InRange(hits.Taken[0].damage, 135f, 165f);
        Assert.True(hits.Taken[0].crit);

        // The spread really varies, within 0.9-1.1.
        AttackEffectLogic jab = Attack(DamageParametersType.Stats, 1f, Foe(hits));
        var seen = new List<float>();
        // With critical chance 0, each of the 200 samples is 100 times the spread. The extremes
        // must land within 3 of 90 and of 110.
        for (int i = 0; i < 200; i++)
        {
            hits.Taken.Clear();
            jab.ApplyActionEffectToTargets(Attacker(100f, 0f, 0f), 0, null);
            seen.Add(hits.Taken[0].damage);
        }
        Assert.InRange(seen.Min(), 90f, 93f);
        Assert.InRange(seen.Max(), 107f, 110f);

        // Fixed damage ignores the source's stats and has no spread; None deals nothing.
        hits.Taken.Clear();
        Attack(DamageParametersType.Fixed, 42f, Foe(hits)).ApplyActionEffectToTargets(Attacker(100f, 1f, 1f), 0, null);
        Assert.Equal((42f, false), (hits.Taken[0].damage, hits.Taken[0].crit));
        hits.Taken.Clear();
        Attack(DamageParametersType.None, 42f, Foe(hits)).ApplyActionEffectToTargets(Attacker(100f, 0f, 0f), 0, null);
        Assert.Empty(hits.Taken);

        // Targets other than the source's current target take the secondary share (here, no known source).
        var effect = ScriptableObject.CreateInstance<AttackEffect>();
        effect.m_damageParametersType = DamageParametersType.Fixed;
        effect.m_damageParametersValue = 40f;
        effect.m_secondaryStrikeModifier = 0.5f;
        var cleave = effect.CreateActionEffectLogic();
        cleave.AddTarget(Foe(hits));
        cleave.ApplyActionEffectToTargets(Attacker(1f, 0f, 0f), 0, null);
        // The 40 fixed damage times the 0.5 secondary modifier gives 20.
        Assert.Equal(20f, hits.Taken[0].damage);
    }

    [Fact]
    public void SkillEffectsReachACharacterThroughItsTargetable()
    {
        StartFight();
        // The hero comes from HeroScaffold with strength 100. The Targetable on its
        // TargetComponent is what both effects are aimed at.
        GamePlayer hero = Hero(strength: 100f);
        Targetable target = hero.TargetComponent.Targetable;

        var war = ScriptableObject.CreateInstance<BuffEffect>();
        // The buff adds 20 to STR, taking it from 100 to 120. It is silent and has an empty VFX
        // array.
        war.m_buffEffectsData.BuffStatEffects[(int)GameStats.STR].Value = 20f;
        war.m_isSilent = true;
        war.m_buffVfxArray = new BuffVfxData[0];
        ActionEffectLogic cry = war.CreateActionEffectLogic();
        cry.Initialize(null);
        cry.AddTarget(target);
        cry.ApplyActionEffectToTargets(Attacker(1f, 0f, 0f), 0, null);
        Assert.Equal(120f, hero.CurrentStats.STR, 3);

        var frost = ScriptableObject.CreateInstance<ActionAlterationEffect>();
        // The test expects this alteration to bring the action time factor to 0.75 and to outlast
        // the buff.
        frost.m_ActionAlterationEffectData = new ActionAlterationEffectData(-0.25f, 2f, null);
        ActionEffectLogic chill = frost.CreateActionEffectLogic();
        chill.Initialize(null);
        chill.AddTarget(target);
        chill.ApplyActionEffectToTargets(Attacker(1f, 0f, 0f), 0, null);
        Assert.Equal(0.75f, hero.ActionAlterationComponent.GetActionTimeFactor(), 4);

        // After 1.1 seconds of updates the buff has ended and STR is back to 100, while the time
        // factor still reads 0.75.
        RunFor(1.1f, () => { hero.BuffComponent.ManualUpdate(); hero.ActionAlterationComponent.ManualUpdate(); });
        Assert.Equal(100f, hero.CurrentStats.STR, 3);
        Assert.Equal(0.75f, hero.ActionAlterationComponent.GetActionTimeFactor(), 4);
    }
}

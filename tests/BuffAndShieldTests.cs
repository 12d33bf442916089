/*
 * Tests of a hero's timed effects, each on a hero built by HeroScaffold.Hero after
 * TestSetup.FreshPlayer: stat buffs, action-speed and move-speed alterations, and damage shields.
 * Timers advance through RunFor with the component's ManualUpdate, and the expected stats come
 * from the worked sums in the comments. Each test checks the start, stacking, restart, expiry and
 * stop rules of one component, plus which starts and stops reach the registered buff watchers.
 * Shields are built from ScriptableObject instances through the Shield and Effect helpers, and a
 * ShieldEffect's logic is expected to move a shield from one target to another.
 */
using System.Collections.Generic;
using UnityEngine;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class BuffAndShieldTests
{
    /// <summary>
    /// Builds a buff on STR only; the seventh argument is false here, while the "once" buff passes
    /// true to be refused a second run, and the last is true, which keeps it from the watchers, as
    /// the "loud" buff with false shows.
    /// </summary>
    static BuffData StrBuff(string id, float value, float duration, BuffDurationType type, bool relative = false) =>
        new BuffData(id, GameStats.STR, value, relative, duration, null, false, type, true);

    [Fact]
    public void ATimedBuffRaisesTheStatAndItsExpiryRestoresIt()
    {
        TestSetup.FreshPlayer();
        GamePlayer hero = Hero(strength: 100f);

        hero.StartBuff(StrBuff("rage", 0.5f, 1f, BuffDurationType.Seconds, relative: true));
        // A relative value scales the stat: 100 × (1 + 0.5) = 150.
        Assert.Equal(150f, hero.CurrentStats.STR, 3);

        // RunFor returns the time it ran, which must reach the buff's 1 s duration before the stat
        // is checked.
        float ran = RunFor(1.2f, () => hero.BuffComponent.ManualUpdate());
        Assert.True(ran >= 1f);
        Assert.Equal(100f, hero.CurrentStats.STR, 3);
        float value = 0f;
        Assert.False(hero.BuffComponent.IsBuffed(GameStats.STR, ref value));
    }

    [Fact]
    public void BuffDurationsStackingAbortingAndWatchers()
    {
        TestSetup.FreshPlayer();
        GamePlayer hero = Hero(strength: 100f);
        CharacterBuffComponent buffs = hero.BuffComponent;
        var started = new List<BuffType>();
        ((IBuffComponent)buffs).RegisterBuffWatchers((type, d) => started.Add(type), null);

        // NbAttacks: lasts the given number of landed hits, however long it takes.
        hero.StartBuff(StrBuff("hits", 10f, 2f, BuffDurationType.NbAttacks));
        // Infinite: survives any time; Seconds: counts down.
        hero.StartBuff(StrBuff("forever", 5f, 0.1f, BuffDurationType.Infinite));
        // Both buffs are flat: 100 + 10 + 5 = 115, whatever their duration type.
        Assert.Equal(115f, hero.CurrentStats.STR, 3);
        // Half a second passes: the NbAttacks buff ignores time and the Infinite one ignores its
        // 0.1 s duration, so nothing drops.
        RunFor(0.5f, buffs.ManualUpdate);
        Assert.Equal(115f, hero.CurrentStats.STR, 3);
        // The first landed hit uses one of the two hits; the ManualUpdate after each hit is what
        // lets an ended buff fall off.
        buffs.OnHitLanded();
        buffs.ManualUpdate();
        Assert.Equal(115f, hero.CurrentStats.STR, 3);
        buffs.OnHitLanded();
        buffs.ManualUpdate();
        // After the second hit the 10-point buff ends, leaving 100 + 5 = 105.
        Assert.Equal(105f, hero.CurrentStats.STR, 3);

        // Two relative buffs add up (1 + 0.2 + 0.2), they do not multiply.
        hero.StartBuff(StrBuff("a", 0.2f, 5f, BuffDurationType.Seconds, relative: true));
        hero.StartBuff(StrBuff("b", 0.2f, 5f, BuffDurationType.Seconds, relative: true));
        // Both relative shares apply to the base: 100 × 1.4 = 140, plus the flat 5 still running,
        // 145.
        Assert.Equal(100f * 1.4f + 5f, hero.CurrentStats.STR, 3);

        // An unstackable buff already running is refused.
        var once = new BuffData("once", GameStats.DEF, 3f, false, 5f, null, true, BuffDurationType.Seconds, true);
        hero.StartBuff(once);
        hero.StartBuff(once);
        // The second start is refused, so DEF holds one 3, not 6.
        Assert.Equal(3f, hero.CurrentStats.DEF, 3);

        // AbortBuff stops by effects and source.
        var effects = new BuffEffectsData(6);
        // Sets a CHC share of 0.3 in a six-entry effects table; the buff built from it is started
        // from source 7.
        effects.BuffStatEffects[(int)GameStats.CHC].Value = 0.3f;
        hero.StartBuff(new BuffData("crit", effects, 5f, null, 7, false, BuffDurationType.Seconds, true));
        float chc = 0f;
        Assert.True(buffs.IsBuffed(GameStats.CHC, ref chc));
        Assert.Equal(0.3f, chc);
        Assert.Equal(0.3f, hero.CurrentStats.CHC, 4);
        // Source 8 does not match, so the crit buff survives; only source 7 with the same effects
        // aborts it.
        buffs.AbortBuff(effects, 8);
        Assert.True(buffs.IsBuffed(GameStats.CHC, ref chc));
        buffs.AbortBuff(effects, 7);
        Assert.False(buffs.IsBuffed(GameStats.CHC, ref chc));
        Assert.Equal(0f, hero.CurrentStats.CHC, 4);

        // Watchers hear one call per stat set (or one for a custom type); silent buffs are not announced.
        Assert.Empty(started);
        // Started on the component with the silent flag false, the buff's single stat set (CHC)
        // gives one notice.
        buffs.StartBuff(new BuffData("loud", effects, 5f, null, 7, false, BuffDurationType.Seconds, false));
        Assert.Equal(new[] { BuffType.CHC }, started);
        // With a buff type given, the watcher hears that type (ASPD) instead of the stat's own.
        var custom = new BuffData("shout", GameStats.STR, 1f, false, 5f, null, false, BuffDurationType.Seconds, false, BuffType.ASPD);
        buffs.StartBuff(custom);
        Assert.Equal(BuffType.ASPD, started[1]);
    }

    [Fact]
    public void AnActionSpeedAlterationSlowsTheCharacterUntilItTimesOut()
    {
        TestSetup.FreshPlayer();
        GamePlayer hero = Hero();
        CharacterActionAlterationComponent alterations = hero.ActionAlterationComponent;
        var announced = new List<float>();
        int stopped = 0;
        ((IBuffComponent)alterations).RegisterBuffWatchers((t, d) => announced.Add(d), (t, d) => stopped++);

        // A −0.25 change for 1 s gives a time factor of 1 − 0.25 = 0.75, and the watcher is told
        // its 1 s duration.
        var slow = new ActionAlterationEffectData(-0.25f, 1f, null);
        alterations.StartActionAlteration(slow, 3);
        Assert.Equal(0.75f, alterations.GetActionTimeFactor(), 4);
        Assert.Equal(new[] { 1f }, announced);

        // After 1.1 s the 1 s alteration has ended: the factor is back to 1 and the stop watcher
        // fired once.
        RunFor(1.1f, alterations.ManualUpdate);
        Assert.Equal(1f, alterations.GetActionTimeFactor());
        Assert.Equal(1, stopped);
    }

    [Fact]
    public void ActionSpeedAlterationRules()
    {
        TestSetup.FreshPlayer();
        CharacterActionAlterationComponent alterations = Hero().ActionAlterationComponent;
        int announced = 0;
        ((IBuffComponent)alterations).RegisterBuffWatchers((t, d) => announced++, null);

        // The infinite alteration is silent, so only the timed slow is announced.
        var slow = new ActionAlterationEffectData(-0.3f, 1f, null);
        var forever = new ActionAlterationEffectData(-0.3f, 0f, null) { Infinite = true, IsSilent = true };
        alterations.StartActionAlteration(slow, 1);
        alterations.StartActionAlteration(forever, 1);
        // 1 - 0.6 = 0.4 is floored at 0.5.
        Assert.Equal(0.5f, alterations.GetActionTimeFactor());
        Assert.Equal(1, announced);

        // Restarting a running alteration only resets its timer: no second factor, no second notice.
        RunFor(0.8f, alterations.ManualUpdate);
        // Restarted 0.8 s in; 0.5 s later, 1.3 s after the first start, it still runs because its
        // timer began again.
        alterations.StartActionAlteration(slow, 1);
        RunFor(0.5f, alterations.ManualUpdate);
        Assert.Equal(0.5f, alterations.GetActionTimeFactor());
        Assert.Equal(1, announced);

        // The infinite one outlives the timed one and leaves only when stopped; a second stop is harmless.
        RunFor(0.7f, alterations.ManualUpdate);
        // At 2 s in all, 1.2 s after its restart, the timed slow has ended and only the infinite
        // one remains: 1 − 0.3 = 0.7.
        Assert.Equal(0.7f, alterations.GetActionTimeFactor(), 4);
        alterations.StopActionAlteration(forever, 1);
        alterations.StopActionAlteration(forever, 1);
        Assert.Equal(1f, alterations.GetActionTimeFactor());

        // A speed-up is not capped.
        alterations.StartActionAlteration(new ActionAlterationEffectData(0.5f, 1f, null), 1);
        // 1 + 0.5 = 1.5, with no upper cap; Reset then clears every alteration.
        Assert.Equal(1.5f, alterations.GetActionTimeFactor());
        alterations.Reset();
        Assert.Equal(1f, alterations.GetActionTimeFactor());
    }

    [Fact]
    public void MoveSpeedAlterationRules()
    {
        TestSetup.FreshPlayer();
        GamePlayer hero = Hero();
        CharacterMovementComponent movement = hero.MovementComponent;
        var notices = new List<(BuffType, float)>();
        ((IBuffComponent)movement).RegisterBuffWatchers((t, d) => notices.Add((t, d)), (t, d) => notices.Add((t, -d)));

        // Relative slows scale the base speed and add up with flat ones: 10 - 5 + 2 = 7.
        var mire = new MovementEffectData(true, 0.5f, 1f, null);
        // The flat haste adds 2 and runs 3 s; the watcher receives each duration, 1 and 3.
        var haste = new MovementEffectData(false, 2f, 3f, null);
        hero.StartSpeedAlteration(mire, 1);
        hero.StartSpeedAlteration(haste, 1);
        Assert.Equal(7f, movement.ApplySpeedAlteration(10f), 4);
        Assert.Equal(new[] { (BuffType.MSPD, 1f), (BuffType.MSPD, 3f) }, notices);

        // The same effect from the same source again restarts its timer instead of stacking.
        RunFor(0.8f, movement.ManualUpdate);
        // Restarted at 0.8 s, the mire still runs at 1.3 s; at 1.9 s, 1.1 s after the restart, it
        // has ended, leaving 10 + 2 = 12.
        hero.StartSpeedAlteration(mire, 1);
        RunFor(0.5f, movement.ManualUpdate);
        Assert.Equal(7f, movement.ApplySpeedAlteration(10f), 4);
        RunFor(0.6f, movement.ManualUpdate);
        Assert.Equal(12f, movement.ApplySpeedAlteration(10f), 4);
        // The stop watcher in this test records the duration negated, so the mire's end shows as
        // −1.
        Assert.Equal((BuffType.MSPD, -1f), notices[2]);

        // Slows never push a character backwards; a stopped effect no longer counts.
        var root = new MovementEffectData(false, -50f, 1f, null) { Infinite = true, IsSilentBuff = true };
        hero.StartSpeedAlteration(root, 1);
        hero.StartSpeedAlteration(root, 2);
        // Two sources add −50 each: 10 − 100 + 2 is below zero and is floored at 0; the root is
        // silent, so no notice is added.
        Assert.Equal(0f, movement.ApplySpeedAlteration(10f));
        // One source's stop leaves the same effect from another source running.
        hero.StopSpeedAlteration(root, 1);
        Assert.Equal(0f, movement.ApplySpeedAlteration(10f));
        hero.StopSpeedAlteration(root, 2);
        // With both sources stopped only the haste remains, 12, and the notices are still the
        // three earlier ones.
        Assert.Equal(12f, movement.ApplySpeedAlteration(10f), 4);
        Assert.Equal(3, notices.Count);
    }

    /// <summary>
    /// Builds a shield asset holding the given effects.
    /// </summary>
    static ShieldData Shield(params ShieldEffectData[] effects)
    {
        var data = ScriptableObject.CreateInstance<ShieldData>();
        data.m_EffectsData = new List<ShieldEffectData>(effects);
        return data;
    }

    /// <summary>
    /// Builds one shield effect; with no damage types given it guards against Physical only.
    /// </summary>
    static ShieldEffectData Effect(bool limited, OffenseReductionType type, float reduction, float duration = 10f, params ActionEffectTypes[] against)
    {
        var effect = ScriptableObject.CreateInstance<ShieldEffectData>();
        effect.m_IsLimited = limited;
        effect.m_OffenseReductionType = type;
        effect.m_OffenseReduction = reduction;
        effect.m_Duration = duration;
        effect.m_OffenseType = new List<ActionEffectTypes>(against.Length > 0 ? against : new[] { ActionEffectTypes.Physical });
        return effect;
    }

    [Fact]
    public void ALimitedShieldAbsorbsHitsUntilItBreaks()
    {
        TestSetup.FreshPlayer();
        GamePlayer hero = Hero();
        CharacterShieldComponent shields = hero.ShieldComponent;
        int unregistered = 0;
        ShieldData bubble = Shield(Effect(true, OffenseReductionType.DamageAmount, 50f));
        shields.StartShields(bubble, 1, () => unregistered++);

        // The limited 50-point shield absorbs the whole 30, leaving 20; it is still up, so
        // ManualUpdate does not unregister it.
        Assert.Equal(0f, shields.ApplyDamageReduction(ActionEffectTypes.Physical, 30f));
        shields.ManualUpdate();
        Assert.Equal(0, unregistered);
        // The second 30 uses the last 20 and lets 10 through; the broken shield is unregistered at
        // the next ManualUpdate, after which hits pass whole.
        Assert.Equal(10f, shields.ApplyDamageReduction(ActionEffectTypes.Physical, 30f));
        shields.ManualUpdate();
        Assert.Equal(1, unregistered);
        Assert.Equal(30f, shields.ApplyDamageReduction(ActionEffectTypes.Physical, 30f));
    }

    [Fact]
    public void AShieldSkillCastOnAnotherTargetStopsTheShieldItLeftThere()
    {
        TestSetup.FreshPlayer();
        new GameObject("Entities").AddComponent<WelroLorEntitiesManager>();
        GamePlayer first = Hero();
        GamePlayer second = Hero();
        first.AttachCharacterId();
        second.AttachCharacterId();
        var guard = ScriptableObject.CreateInstance<ShieldEffect>();
        guard.m_shieldData = Shield(Effect(false, OffenseReductionType.DamagePercentage, 0.5f));
        ActionEffectLogic logic = guard.CreateActionEffectLogic();
        logic.Initialize(null);

        logic.AddTarget(first.TargetComponent.Targetable);
        // The half-damage shield applied to the first hero halves 100 to 50.
        logic.ApplyActionEffectToTargets(null, first.CharacterId, null);
        Assert.Equal(50f, first.ShieldComponent.ApplyDamageReduction(ActionEffectTypes.Physical, 100f));
        logic.ClearTargets();
        logic.AddTarget(second.TargetComponent.Targetable);
        // Applying the same logic to the second hero is expected to remove the shield it left on
        // the first, whose hits pass whole again.
        logic.ApplyActionEffectToTargets(null, second.CharacterId, null);

        Assert.Equal(100f, first.ShieldComponent.ApplyDamageReduction(ActionEffectTypes.Physical, 100f));
        Assert.Equal(50f, second.ShieldComponent.ApplyDamageReduction(ActionEffectTypes.Physical, 100f));
    }

    [Fact]
    public void ShieldReductionRules()
    {
        TestSetup.FreshPlayer();
        GamePlayer hero = Hero(hp: 400f);
        CharacterShieldComponent shields = hero.ShieldComponent;
        int unregistered = 0;
        UnregisterShieldTargetable unregister = () => unregistered++;

        // Unlimited percentage shields: the smallest ratio wins, they do not combine; only their damage types.
        ShieldData halve = Shield(Effect(false, OffenseReductionType.DamagePercentage, 0.5f));
        ShieldData quarter = Shield(Effect(false, OffenseReductionType.DamagePercentage, 0.25f));
        shields.StartShields(halve, 1, unregister);
        shields.StartShields(quarter, 1, unregister);
        // The smaller ratio wins: 100 × 0.25 = 25, not 100 × 0.5 × 0.25; a Magical hit is not
        // covered and passes whole.
        Assert.Equal(25f, shields.ApplyDamageReduction(ActionEffectTypes.Physical, 100f));
        Assert.Equal(100f, shields.ApplyDamageReduction(ActionEffectTypes.Magical, 100f));

        // Stopping needs the same data and source; the target is unregistered only with the last shield of its delegate.
        shields.StopShields(quarter, 2);
        Assert.Equal(25f, shields.ApplyDamageReduction(ActionEffectTypes.Physical, 100f));
        shields.StopShields(quarter, 1);
        Assert.Equal(0, unregistered);
        Assert.Equal(50f, shields.ApplyDamageReduction(ActionEffectTypes.Physical, 100f));
        // Stopping with no arguments ends every shield, and the shared unregister delegate is
        // called once.
        shields.StopShields();
        Assert.Equal(1, unregistered);

        // Unlimited flat armour takes its amount off every hit and never wears out.
        shields.StartShields(Shield(Effect(false, OffenseReductionType.DamageAmount, 20f, 10f, ActionEffectTypes.Magical)), 1, unregister);
        // 100 − 20 = 80, and a 15-point hit floors at 0 rather than going negative.
        Assert.Equal(80f, shields.ApplyDamageReduction(ActionEffectTypes.Magical, 100f));
        Assert.Equal(0f, shields.ApplyDamageReduction(ActionEffectTypes.Magical, 15f));
        Assert.Equal(80f, shields.ApplyDamageReduction(ActionEffectTypes.Magical, 100f));
        shields.StopShields();

        // A limited shield of a share of base HP holds that much, and times out after its duration.
        shields.StartShields(Shield(Effect(true, OffenseReductionType.HpPercentage, 0.25f, 1f)), 1, unregister);
        // A quarter of the 400 base HP gives 100 points of shield: a 150 hit lets 50 through, and
        // after 1.1 s of a 1 s duration the shield has gone.
        Assert.Equal(50f, shields.ApplyDamageReduction(ActionEffectTypes.Physical, 150f));
        RunFor(1.1f, shields.ManualUpdate);
        Assert.Equal(150f, shields.ApplyDamageReduction(ActionEffectTypes.Physical, 150f));
    }
}

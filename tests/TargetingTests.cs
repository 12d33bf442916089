/*
 * Tests how MightyTargetManager chooses a target among registered Targetable components, along
 * with Targetable's side rules and heal delegate. Entity registers a targetable whose liveness is
 * a captured flag. Distance returns the squared distance, or -1 for the origin itself, as the cost
 * that GetTarget compares.
 */
using System.Collections.Generic;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("Engine")]
public class TargetingTests
{
    static Targetable Entity(string name, TargetableSide side, Vector3 position, float priority = 1f, bool alive = true)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        var targetable = go.AddComponent<Targetable>();
        targetable.Initialize(side, priority);
        targetable.IsTargetable = () => alive;
        targetable.RegisterTargetable();
        return targetable;
    }

    static float Distance(Transform origin, Targetable target)
    {
        return target.transform == origin ? -1f : (origin.position - target.transform.position).sqrMagnitude;
    }

    [Fact]
    public void TheClosestLiveTargetOnTheAskedSidesIsChosenWeightedByPriority()
    {
        TestSetup.FreshPlayer();
        EntitiesBoot.Start();
        Targetable hero = Entity("Hero", TargetableSide.Human, Vector3.zero);
        Targetable near = Entity("Near", TargetableSide.Monster, new Vector3(3f, 0f, 0f));
        Entity("Far", TargetableSide.Monster, new Vector3(0f, 0f, 5f));
        Entity("Dead", TargetableSide.Monster, new Vector3(1f, 0f, 0f), 1f, false);
        Targetable barrel = Entity("Barrel", TargetableSide.Destructible, new Vector3(6f, 0f, 0f), 0.1f);

        // Near, at squared distance 9, beats Far at 25; Dead, at 1, is skipped because it reports
        // itself not targetable.
        Assert.Same(near, MightyTargetManager.GetTarget(hero.transform, TargetableSide.Monster, Distance));
        // Barrel, at 36, is farther than Near yet is chosen once its side is asked, so its
        // priority of 0.1 outweighs the distance.
        Assert.Same(barrel, MightyTargetManager.GetTarget(hero.transform, TargetableSide.Monster | TargetableSide.Destructible, Distance));
        // The hero is the only Human and is not returned as its own target.
        Assert.Null(MightyTargetManager.GetTarget(hero.transform, TargetableSide.Human, Distance));
        var all = new List<Targetable>();
        MightyTargetManager.AppendTargetableEntities(TargetableSide.All, all);
        // Appending collects every registered entity on all sides, the dead one included: 5.
        Assert.Equal(5, all.Count);

        var lost = new List<Targetable>();
        near.UnregisterTargetableWatcher.Add(t => lost.Add(t));
        near.UnregisterTargetable();
        Assert.Equal(new[] { near }, lost);
        // Unregistering calls each watcher with the targetable and then clears the watcher list.
        Assert.Empty(near.UnregisterTargetableWatcher);
        Assert.False(MightyTargetManager.HasTargetable(near, TargetableSide.Monster));
        // With Near gone and Dead still not targetable, Far is the nearest monster.
        Assert.Equal("Far", MightyTargetManager.GetTarget(hero.transform, TargetableSide.Monster, Distance).name);
    }

    [Fact]
    public void SidesDecideWhoCanHitOrHealAndEffectsReachTheOwnerThroughItsDelegates()
    {
        TestSetup.FreshPlayer();
        Assert.True(Targetable.CanHit(TargetableSide.Human, TargetableSide.Human | TargetableSide.Monster));
        Assert.False(Targetable.CanHit(TargetableSide.Human, TargetableSide.Monster));
        Assert.True(Targetable.CanAfflict(TargetableSide.All, TargetableSide.Destructible));
        Assert.False(Targetable.CanHeal(TargetableSide.None, TargetableSide.Human));

        var targetable = new GameObject("Monster").AddComponent<Targetable>();
        // Heal with no delegate set does not throw and is not counted; only the later 5 reaches
        // the counter.
        targetable.Heal(5f);
        float healed = 0f;
        targetable.OnHealDelegate = h => healed += h;
        targetable.Heal(5f);
        Assert.Equal(5f, healed);
    }
}

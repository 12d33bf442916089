using System.Collections.Generic;
using UnityEngine;
using WelroLor;
using Xunit;

public class TargetingTests
{
    static Targetable Target(TargetableSide side, float x, float priority = 1f)
    {
        var target = new GameObject("Target").AddComponent<Targetable>();
        target.transform.position = new Vector3(x, 0, 0);
        target.Initialize(side, priority);
        target.IsTargetable = () => true;
        target.RegisterTargetable();
        return target;
    }

    static float Distance(Transform origin, Targetable target)
    {
        return Vector3.Distance(origin.position, target.transform.position);
    }

    [Fact]
    public void TheBestTargetIsTheLowestScoredOfTheAskedSidesThatCanBeTargeted()
    {
        TestSetup.FreshPlayer();
        new GameObject("Entities").AddComponent<WelroLorEntitiesManager>();
        Transform hero = new GameObject("Hero").transform;
        Targetable far = Target(TargetableSide.Monster, 10f);
        Targetable near = Target(TargetableSide.Monster, 3f);
        Targetable barrel = Target(TargetableSide.Destructible, 1f);
        Target(TargetableSide.Human, 0.5f);

        Assert.Same(near, MightyTargetManager.GetTarget(hero, TargetableSide.Monster, Distance));
        Assert.Same(barrel, MightyTargetManager.GetTarget(hero, TargetableSide.Monster | TargetableSide.Destructible, Distance));

        // A target that cannot be targeted, or has left, is skipped; the priority factor scales the score.
        near.IsTargetable = () => false;
        Assert.Same(far, MightyTargetManager.GetTarget(hero, TargetableSide.Monster, Distance));
        near.IsTargetable = () => true;
        near.UnregisterTargetable();
        Assert.False(MightyTargetManager.HasTargetable(near, TargetableSide.Monster));
        Assert.Same(far, MightyTargetManager.GetTarget(hero, TargetableSide.Monster, Distance));
        Targetable favoured = Target(TargetableSide.Monster, 20f, 0.1f);
        Assert.Same(favoured, MightyTargetManager.GetTarget(hero, TargetableSide.Monster, Distance));

        var monsters = new List<Targetable>();
        MightyTargetManager.AppendTargetableEntities(TargetableSide.Monster, monsters);
        Assert.Equal(new[] { far, favoured }, monsters);
        MightyTargetManager.ClearTargettableEntities();
        Assert.Null(MightyTargetManager.GetTarget(hero, TargetableSide.All, Distance));
    }
}

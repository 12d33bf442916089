/*
 * Tests the hero's movement component in the game scene: the roll and revive actions a hero wakes
 * with, a roll's distance and facing, a slow that shortens the roll, a lunge that stops short of
 * its target, and turning to face a target. StartGame creates the game controller, whose static
 * GameData holds the roll tuning shipped in Resources. Roll starts one roll, advances it for 0.6 s
 * of frames and returns the straight-line distance covered.
 */
using UnityEngine;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class MovementTests
{
    /// <summary>The game scene's controller, which loads the roll tuning shipped in Resources.</summary>
    static void StartGame()
    {
        new GameObject("Game").AddComponent<MightyBaseGame>();
        // The distances below depend on this shipped tuning having been loaded.
        Assert.Equal(4f, MightyBaseGame.GameData.m_rollInitialDistance);
    }

    static float Roll(GamePlayer hero, Vector3 direction)
    {
        Vector3 from = hero.transform.position;
        hero.MovementComponent.Roll(direction);
        // Only where the hero stands after 0.6 s of updates is measured.
        RunFor(0.6f, hero.MovementComponent.UpdateRoll);
        return Vector3.Distance(from, hero.transform.position);
    }

    [Fact]
    public void AHeroWakesWithTheRollAndReviveActionsShippedInResources()
    {
        TestSetup.FreshPlayer();
        GamePlayer hero = Hero();

        Assert.Equal(ActionAnimationAlias.Roll, hero.RollAction.AnimationName);
        Assert.Equal(new[] { ActionEffectTypes.Movement }, hero.RollAction.ActionEffectTypes);
        // m_revive is private, so it is read through TestSetup.Get.
        MightyCharacterAction revive = TestSetup.Get<MightyCharacterAction>(hero, "m_revive");
        Assert.Equal(ActionAnimationAlias.Revive, revive.AnimationName);
        Assert.True(revive.TargetingDistance > 0f);
        Assert.IsType<AttackEffectLogic>(revive.ActionEffectLogic);
    }

    [Fact]
    public void ARollCarriesTheHeroItsDistanceAlongTheDirectionAndTurnsItThatWay()
    {
        TestSetup.FreshPlayer();
        StartGame();
        GamePlayer hero = Hero();
        hero.MovementComponent.Initialize(1f);
        GameData tuning = MightyBaseGame.GameData;
        // The expected roll length is the initial plus the final distance, 4 plus
        // m_rollFinalDistance.
        float planned = tuning.m_rollInitialDistance + tuning.m_rollFinalDistance;

        // The direction has length 2, yet the roll covers the planned distance: only the
        // direction's heading counts.
        float rolled = Roll(hero, new Vector3(0f, 0f, 2f));

        // A 15% tolerance either way around the planned distance.
        Assert.InRange(rolled, planned * 0.85f, planned * 1.15f);
        Assert.Equal(0f, hero.transform.position.x, 3);
        Assert.True(hero.transform.position.z > 0f);
        Assert.True(Vector3.Dot(hero.transform.forward, Vector3.forward) > 0.99f);
    }

    [Fact]
    public void MovementRules()
    {
        TestSetup.FreshPlayer();
        StartGame();
        GamePlayer hero = Hero();

        // A slow shortens the roll.
        hero.MovementComponent.Initialize(1f);
        float normal = Roll(hero, Vector3.right);
        // A 0.5 slow halves the roll, checked to one decimal place; Reset then clears the movement
        // state before the lunge.
        hero.StartSpeedAlteration(new MovementEffectData(true, 0.5f, 10f, null), 1);
        Assert.Equal(0.5f, Roll(hero, Vector3.right) / normal, 1);
        hero.MovementComponent.Reset();

        // A lunge toward a target stops short of it (its radius plus two units).
        var foe = new GameObject("Foe").AddComponent<Targetable>();
        foe.Initialize(TargetableSide.Monster, 1f, 1f);
        hero.transform.position = Vector3.zero;
        foe.transform.position = new Vector3(0f, 0f, 6f);
        hero.MovementComponent.StartSnapToTarget(foe, 10f, 0.5f, 0f);
        RunFor(1f, () => hero.MovementComponent.SnapToTarget(foe));
        // With the foe 6 units ahead and a radius of 1, the hero stops at 6 - (1 + 2) = 3, within
        // leeway of 2.6 to 3.6.
        Assert.InRange(hero.transform.position.z, 2.6f, 3.6f);

        // Turning to a target looks at it on the ground plane.
        hero.transform.position = Vector3.zero;
        // The foe stands 3 units higher, yet the hero turns flat along +x without tilting up.
        foe.transform.position = new Vector3(5f, 3f, 0f);
        hero.MovementComponent.TurnToTarget(foe);
        Assert.True(Vector3.Dot(hero.transform.forward, Vector3.right) > 0.99f);
    }
}

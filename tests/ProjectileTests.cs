/*
 * Tests BaseProjectile growth, flight, lifetime and hits, and one full path from an enemy's skill
 * cast to a hit on the hero. Arrow builds a one-element pool from an inactive prefab with a
 * rigidbody and a box collider, then hands out its projectile. Shot gives the arrow a fixed
 * 30-damage effect for one side against another. Body places a targetable whose hit delegate adds
 * the damage it takes into an array slot. RunFor advances frames for a span of seconds, and the
 * last test drives a loaded game scene that a finally block always stops.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class ProjectileTests
{
    static GameObject ArrowPrefab()
    {
        var prefab = new GameObject("Arrow");
        // The prefab stays inactive; the pool activates each element as it hands it out.
        prefab.SetActive(false);
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<BoxCollider>();
        prefab.AddComponent<BaseProjectile>();
        return prefab;
    }

    static BaseProjectile Arrow(out PoolManager pools)
    {
        new GameObject("Entities").AddComponent<WelroLorEntitiesManager>();
        GameObject prefab = ArrowPrefab();
        pools = new PoolManager();
        pools.Initialize(new GameObject("_Pools").transform);
        pools.CreatePoolIfNeeded(prefab, "Arrows", PoolEmptyStrategy.ReturnNull, 1);
        // The pool's capacity is 1 under ReturnNull, so this is the only arrow that pool will ever
        // hand out.
        return pools.GetElement<BaseProjectile>("Arrows", null);
    }

    [Fact]
    public void AProjectileGrowsInFliesItsRangeThenShrinksAwayBackToThePool()
    {
        TestSetup.FreshPlayer();
        BaseProjectile arrow = Arrow(out PoolManager pools);

        // The scale starts at zero and grows over the appearance time.
        arrow.Emit(0, Vector3.zero, Quaternion.LookRotation(Vector3.right), Vector3.one, lifeMax: 4f, lifeAppearanceMax: 1f, velocity: 100f);
        Assert.Equal(Vector3.zero, arrow.transform.localScale);

        RunFor(0.25f, () => { });
        // A quarter second in, the arrow has moved along x and is only partly grown.
        Assert.True(arrow.transform.position.x > 0f && arrow.transform.localScale.x > 0f && arrow.transform.localScale.x < 1f);
        RunFor(0.5f, () => { });
        // By 0.75 s it is at full scale, and it has stayed on z of 0 while flying along x.
        Assert.Equal(Vector3.one, arrow.transform.localScale);
        Assert.Equal(0f, arrow.transform.position.z, 3);

        RunFor(1.1f, () => { });
        // At 1.85 s it is still alive. By 2.35 s it has gone inactive with x between 4 and 4.4,
        // just past the lifeMax of 4.
        Assert.True(arrow.IsAlive() && arrow.gameObject.activeSelf);
        RunFor(0.5f, () => { });
        Assert.False(arrow.gameObject.activeSelf);
        Assert.InRange(arrow.transform.position.x, 4f, 4.4f);
        // Back in its one-element pool, the same object is handed out again with its scale
        // restored to one.
        Assert.Same(arrow.gameObject, pools.GetElement("Arrows", null));
        Assert.Equal(Vector3.one, arrow.transform.localScale);
    }

    /// <summary>A strike for 30 (fixed damage).</summary>
    static AttackEffect Strike30()
    {
        var effect = ScriptableObject.CreateInstance<AttackEffect>();
        effect.m_damageParametersType = DamageParametersType.Fixed;
        effect.m_damageParametersValue = 30f;
        effect.m_effectVfx = new EffectVfxData();
        return effect;
    }

    /// <summary>The arrow set to strike for 30 on behalf of one side against the other.</summary>
    static ActionEffectLogic Shot(BaseProjectile arrow, TargetableSide side, TargetableSide attacking)
    {
        ActionEffectLogic logic = Strike30().CreateActionEffectLogic();
        // The arrow carries the effect logic; the two sides say who shoots and who may be struck.
        arrow.SetEffect(logic, 0, new StatsComponent(), side, attacking);
        return logic;
    }

    /// <summary>A targetable on the given side, with a solid body at x, whose hits add up in taken[0].</summary>
    static Targetable Body(string name, TargetableSide side, float x, float[] taken)
    {
        var body = new GameObject(name);
        body.transform.position = new Vector3(x, 0f, 0f);
        body.AddComponent<BoxCollider>();
        var targetable = body.AddComponent<Targetable>();
        targetable.Initialize(side);
        // The delegate adds each hit's damage to taken[0] and also reports it back in the attack
        // report.
        targetable.OnHitDelegate = (ActionEffectTypes t, float d, bool c, ushort s, float k, bool e, ref AttackReport r) => { taken[0] += d; r.Damages = d; };
        return targetable;
    }

    [Fact]
    public void AProjectileStrikesTheFoeItMeetsInFlightAndAppliesItsEffectToThatFoeAlone()
    {
        TestSetup.FreshPlayer();
        new GameObject("Game").AddComponent<MightyBaseGame>();
        BaseProjectile arrow = Arrow(out PoolManager pools);
        ActionEffectLogic logic = Shot(arrow, TargetableSide.Human, TargetableSide.Monster);
        var bystander = new GameObject("Bystander").AddComponent<Targetable>();
        // The bystander is a target of the logic but is not in the arrow's path. Its delegate
        // fails the test if it is ever hit, so the effect must reach only the foe struck in
        // flight.
        logic.AddTarget(bystander);
        bystander.OnHitDelegate = (ActionEffectTypes t, float d, bool c, ushort s, float k, bool e, ref AttackReport r) => Assert.Fail("hit a bystander");
        var taken = new float[1];
        Body("Foe", TargetableSide.Monster, 3f, taken);

        arrow.Emit(0, Vector3.zero, Quaternion.LookRotation(Vector3.right), Vector3.one);
        RunFor(2f, () => { });

        // The foe takes 30 exactly once, and the arrow is inactive, stopped between 1.9 and 2.2 on
        // x, before the foe's position at 3.
        Assert.Equal(30f, taken[0]);
        Assert.False(arrow.gameObject.activeSelf);
        Assert.InRange(arrow.transform.position.x, 1.9f, 2.2f);
    }

    [Fact]
    public void WhatAProjectileStrikesFirstStopsIt()
    {
        TestSetup.FreshPlayer();
        new GameObject("Game").AddComponent<MightyBaseGame>();
        BaseProjectile arrow = Arrow(out PoolManager pools);
        Shot(arrow, TargetableSide.Human, TargetableSide.Monster);
        var behind = new float[1];
        // The foe stands at 6, behind the wall at 3.
        Body("Foe behind", TargetableSide.Monster, 6f, behind);

        // A wall: the arrow ends there, with no effect on the foe behind it.
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(3f, 0f, 0f);
        wall.AddComponent<BoxCollider>();
        arrow.Emit(0, Vector3.zero, Quaternion.LookRotation(Vector3.right), Vector3.one);
        RunFor(4f, () => { });
        Assert.False(arrow.gameObject.activeSelf);
        Assert.Equal(0f, behind[0]);
        // The wall goes so that the second shot meets only the crate.
        Object.Destroy(wall);

        // The monsters' own destructible crates are in the way of a monster's shot, not struck.
        var crate = new float[1];
        Body("Crate", TargetableSide.Destructible, 3f, crate);
        // The first arrow went back into the one-element pool, so the same arrow is handed out
        // again.
        arrow = pools.GetElement<BaseProjectile>("Arrows", null);
        // Now a monster shoots at humans. The Destructible crate at 3 stops the arrow without
        // taking damage, and the foe behind is still untouched.
        Shot(arrow, TargetableSide.Monster, TargetableSide.Human);
        arrow.Emit(0, Vector3.zero, Quaternion.LookRotation(Vector3.right), Vector3.one);
        RunFor(4f, () => { });
        Assert.False(arrow.gameObject.activeSelf);
        Assert.Equal(0f, crate[0]);
        Assert.Equal(0f, behind[0]);
    }

    [Fact]
    public void AnEnemysProjectileSkillCastShootsAnArrowFromItsEmitterThatStrikesTheFoeItFaces()
    {
        GameScene.BuildWhenLoaded();
        // Stop runs in the finally block, so the scene is stopped even when an assertion fails.
        try { ShootTheHero(); }
        finally { GameScene.Stop(); }
    }

    /// <summary>In the first quest's dungeon once it plays, an archer appears facing the hero and casts its skill.</summary>
    static void ShootTheHero()
    {
        // Boots to the menu, starts the first quest, and runs until controls unlock before the
        // hero is used.
        DungeonRunTests.PlayTheFirstQuest(StoryDataTests.BootToTheMenu());
        DungeonRunTests.RunUntil(() => !ControlManager.Instance.Lock);
        HumanGamePlayer hero = WelroLorEntitiesManager.Instance.HumanPlayer;

        // An archer: a variant of the shipped goblin (no brain: the test casts for it) whose skill is an emission
        // sequence of one single emission of a pooled arrow.
        var sequence = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
        // Index 0 picks the arrow, the only entry in the form's projectile definitions.
        sequence.RootTask = new ProjectileEmitter_SingleEmission { m_ProjectilePrefabIndex = 0 };
        sequence.SetVariable("ProjectilePrefabs", new SharedVariable<List<GameObject>>());
        sequence.SetVariable("VfxPrefabs", new SharedVariable<List<GameObject>>());
        var form = ScriptableObject.CreateInstance<ProjectileForm>();
        form.m_ProjectileEmitterSequence = sequence;
        form.m_ProjectileDefinitions = new List<ProjectileDefinition> { new ProjectileDefinition { Prefab = ArrowPrefab() } };
        form.m_killOffScreen = false;
        var shot = ScriptableObject.CreateInstance<MightyActionData>();
        shot.m_actionTypes = new List<ActionEffectTypes>();
        shot.m_form = form;
        shot.m_effect = Strike30();
        shot.m_animationMessage = ActionAnimationAlias.Cast_FireBall;
        GameObject goblin = Resources.Load<GameObject>("Prefabs/Enemies/Goblin");
        // Instantiate copies the goblin's EnemyData, so replacing the skills does not change the
        // prefab's own data.
        EnemyData data = Object.Instantiate(goblin.GetComponent<Enemy>().EnemyData);
        data.m_skills = new[] { shot };
        Enemy archer = Object.Instantiate(goblin, goblin.transform.parent).GetComponent<Enemy>();
        // The archer gets the edited data and a null behaviour, so only the test casts its skill.
        Set(Set(archer, "m_enemyData", data), "m_behaviour", null);

        Enemy enemy = WelroLorPoolManager.GetFreeElement<Enemy>(archer.gameObject);
        // The enemy is placed 4 units from the hero along negative forward.
        enemy.transform.position = hero.transform.position - 4f * Vector3.forward;
        RunFor(1.1f, () => { });
        // Both HP values are recorded just before the cast, so the changes below come from this
        // one shot.
        float hp = enemy.CurrentStats.HP, heroHp = hero.CurrentStats.HP;
        // The cast must return true for skill 0, the archer's only skill.
        Assert.True(((ICharacterAIAccessor)enemy).GetCommandsReceiver().NotifySkill(0));
        RunFor(2.5f, () => { });

        // The arrow's 30, less what the hero's armour takes.
        Assert.InRange(hero.CurrentStats.HP, heroHp - 30f, heroHp - 1f);
        // The archer's HP is unchanged, so its own arrow did not hit it.
        Assert.Equal(hp, enemy.CurrentStats.HP);
        // No projectile is left in the scene once the shot is over.
        Assert.Empty(Object.FindObjectsOfType<BaseProjectile>());
    }
}

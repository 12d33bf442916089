using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;
using static WelroLorAFScaffold;

public class ProjectileTests
{
    static BaseProjectile Arrow(out PoolManager pools)
    {
        new GameObject("Entities").AddComponent<WelroLorEntitiesManager>();
        var prefab = new GameObject("Arrow");
        prefab.SetActive(false);
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<BoxCollider>();
        prefab.AddComponent<BaseProjectile>();
        pools = new PoolManager();
        pools.Initialize(new GameObject("_Pools").transform);
        pools.CreatePoolIfNeeded(prefab, "Arrows", PoolEmptyStrategy.ReturnNull, 1);
        return pools.GetElement<BaseProjectile>("Arrows", null);
    }

    [Fact]
    public void AProjectileGrowsInFliesItsRangeThenShrinksAwayBackToThePool()
    {
        TestSetup.FreshPlayer();
        BaseProjectile arrow = Arrow(out PoolManager pools);

        arrow.Emit(0, Vector3.zero, Quaternion.LookRotation(Vector3.right), Vector3.one, lifeMax: 4f, lifeAppearanceMax: 1f, velocity: 100f);
        Assert.Equal(Vector3.zero, arrow.transform.localScale);

        RunFor(0.25f, () => { });
        Assert.True(arrow.transform.position.x > 0f && arrow.transform.localScale.x > 0f && arrow.transform.localScale.x < 1f);
        RunFor(0.5f, () => { });
        Assert.Equal(Vector3.one, arrow.transform.localScale);
        Assert.Equal(0f, arrow.transform.position.z, 3);

        RunFor(1.1f, () => { });
        Assert.True(arrow.IsAlive() && arrow.gameObject.activeSelf);
        RunFor(0.5f, () => { });
        Assert.False(arrow.gameObject.activeSelf);
        Assert.InRange(arrow.transform.position.x, 4f, 4.4f);
        Assert.Same(arrow.gameObject, pools.GetElement("Arrows", null));
        Assert.Equal(Vector3.one, arrow.transform.localScale);
    }

    [Fact]
    public void AProjectileStrikingAFoeAppliesItsEffectToThatFoeAlone()
    {
        TestSetup.FreshPlayer();
        new GameObject("Game").AddComponent<MightyBaseGame>();
        BaseProjectile arrow = Arrow(out PoolManager pools);
        var effect = ScriptableObject.CreateInstance<AttackEffect>();
        effect.m_damageParametersType = DamageParametersType.Fixed;
        effect.m_damageParametersValue = 30f;
        ActionEffectLogic logic = effect.CreateActionEffectLogic();
        var bystander = new GameObject("Bystander").AddComponent<Targetable>();
        logic.AddTarget(bystander);
        float taken = 0f;
        var foe = new GameObject("Foe").AddComponent<Targetable>();
        foe.Initialize(TargetableSide.Monster);
        foe.OnHitDelegate = (ActionEffectTypes t, float d, bool c, ushort s, float k, bool e, ref AttackReport r) => { taken += d; r.Damages = d; };
        bystander.OnHitDelegate = (ActionEffectTypes t, float d, bool c, ushort s, float k, bool e, ref AttackReport r) => Assert.Fail("hit a bystander");

        arrow.SetEffect(logic, 0, new StatsComponent(), TargetableSide.Human, TargetableSide.Monster);
        arrow.Emit(0, Vector3.zero, Quaternion.identity, Vector3.one);
        arrow.ImpactMonster(foe);

        Assert.Equal(30f, taken);
        Assert.False(arrow.gameObject.activeSelf);
    }
}

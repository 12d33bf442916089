/*
 * Tests of ComposedVfx built from particle children. Each test resets the player, sets the
 * device's VFX detail level to 1, builds an effect with Burst, then runs frames with RunFor and
 * checks its completion and timer callbacks, its skipping when its detail level is above the
 * device's, and its return to a pool.
 */
using System.Collections.Generic;
using UnityEngine;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class VfxTests
{
    /// <summary>
    /// Builds the effect inactive, with one non-looping particle child per duration, and sets
    /// LodLevel before activating it, so Awake sees the whole hierarchy. For example, Burst(0,
    /// 0.3f, 0.6f) gives two children lasting 0.3 s and 0.6 s.
    /// </summary>
    static ComposedVfx Burst(int lodLevel, params float[] durations)
    {
        var root = new GameObject("Burst");
        root.SetActive(false);
        foreach (float duration in durations)
        {
            var child = new GameObject("Sparks");
            child.transform.SetParent(root.transform, false);
            var main = child.AddComponent<ParticleSystem>().main;
            main.loop = false;
            main.duration = duration;
        }
        var vfx = root.AddComponent<ComposedVfx>();
        vfx.LodLevel = lodLevel;
        root.SetActive(true);
        return vfx;
    }

    [Fact]
    public void AComposedVfxPlaysItsParticlesRunsItsTimersAndReportsWhenAllHaveDied()
    {
        TestSetup.FreshPlayer();
        new GameObject("Device").AddComponent<MightyDeviceParams>();
        MightyDeviceParams.Instance.VfxLodLevel = 1;
        ComposedVfx burst = Burst(0, 0.3f, 0.6f);
        var events = new List<(string what, float when)>();
        float start = Time.time;
        burst.SetCompletionDelegate(v => events.Add(("done", Time.time - start)));
        burst.SetTimedDelegate(0.2f, v => events.Add(("timer", Time.time - start)));

        burst.ActivateVFX();
        Assert.True(burst.IsRunning());
        Assert.All(burst.GetComponentsInChildren<ParticleSystem>(), p => Assert.True(p.IsAlive()));
        RunFor(8f, () => { });

        // The 0.2 s timer comes first, and completion waits for the longer 0.6 s child to die; the
        // upper bound of 0.35 leaves room for frame steps.
        Assert.Equal(new[] { "timer", "done" }, events.ConvertAll(e => e.what));
        Assert.InRange(events[0].when, 0.2f, 0.35f);
        Assert.True(events[1].when > 0.6f);
        Assert.False(burst.gameObject.activeSelf);
        Assert.False(burst.IsRunning());
    }

    [Fact]
    public void AVfxAboveTheDevicesDetailLevelIsSkippedButStillCompletes()
    {
        TestSetup.FreshPlayer();
        new GameObject("Device").AddComponent<MightyDeviceParams>();
        MightyDeviceParams.Instance.VfxLodLevel = 1;
        // Level 2 is above the device's level 1, so no frame is run: completion must fire inside
        // ActivateVFX itself, with the particles never started.
        ComposedVfx rich = Burst(2, 0.3f);
        int done = 0;
        rich.SetCompletionDelegate(v => done++);

        rich.ActivateVFX();

        Assert.Equal(1, done);
        Assert.False(rich.GetComponentInChildren<ParticleSystem>(true).IsAlive());
    }

    [Fact]
    public void APooledVfxAttachedTwiceGoesBackToItsPoolOnceItCompletes()
    {
        TestSetup.FreshPlayer();
        new GameObject("Device").AddComponent<MightyDeviceParams>();
        MightyDeviceParams.Instance.VfxLodLevel = 1;
        // The burst object itself serves as the prefab, and EntitiesBoot lists its pool under the
        // prefab's name.
        GameObject prefab = Burst(0, 0.3f).gameObject;
        prefab.AddComponent<Rendavio.PoolElement>();
        EntitiesBoot.Start(prefab);
        var settings = Set(new PoolableComposedVfx(), "m_VfxPoolElementPrefab", prefab);
        var vfx = new PoolableComposedVfx();
        vfx.Initialize(settings);
        DungeonRunTests.WithoutExceptions(() =>
        {
            var holder = new GameObject("Holder").transform;
            // A second attach in a row must not keep the effect from its pool; CanBeDetached being
            // false afterwards is what the test reads as its return.
            vfx.Attach(holder, new Bounds(), Vector3.zero);
            vfx.Attach(holder, new Bounds(), Vector3.zero);
            vfx.ActivateVFX();
            Assert.True(vfx.IsRunning());
            RunFor(8f, () => { });
        });

        Assert.False(vfx.CanBeDetached());
    }
}

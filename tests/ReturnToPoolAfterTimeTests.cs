/*
 * Checks that an element handed out by a pool, carrying a ReturnToPoolAfterTime component,
 * deactivates itself once its timer runs out in scaled game time, and that taking it out of the
 * pool again restarts the timer.
 */
using Rendavio;
using UnityEngine;
using Xunit;

public class ReturnToPoolAfterTimeTests
{
    [Fact]
    public void AnEffectGoesBackToItsPoolAfterItsTimeInGameTime()
    {
        TestSetup.FreshPlayer();
        var prefab = new GameObject("Spark");
        prefab.AddComponent<ReturnToPoolAfterTime>().m_timer = 0.1f;
        var pools = new PoolManager();
        pools.Initialize(new GameObject("_Pools").transform);
        // A pool of one element that returns null when it is empty. The later GetElement can
        // therefore only succeed by handing back this same spark once it has been returned.
        pools.CreatePoolIfNeeded(prefab, "Sparks", PoolEmptyStrategy.ReturnNull, 1);
        GameObject spark = pools.GetElement("Sparks", null);

        // A paused game keeps the effect out.
        Time.timeScale = 0f;
        for (int frame = 0; frame < 10; ++frame)
            PlayerLoop.RunFrame();
        Assert.True(spark.activeSelf);

        // A 0.1-second timer outlasts two unpaused frames but not four. The ten paused frames
        // before this added nothing to it.
        Time.timeScale = 1f;
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();
        Assert.True(spark.activeSelf);
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();
        Assert.False(spark.activeSelf);

        // Taken again, it gets its full time again.
        Assert.Same(spark, pools.GetElement("Sparks", null));
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();
        Assert.True(spark.activeSelf);
    }
}

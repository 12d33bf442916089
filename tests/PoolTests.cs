/*
 * Tests the pool manager. Pools are created by name from a prefab, with a capacity and a strategy
 * for when they run empty. GetElement activates a free element and hands it out, and ReturnToPool
 * or ReturnUsedElements deactivates elements so they can be reused. NewPoolManager resets the
 * frame loop and builds a fresh prefab and pools root for each test.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using Xunit;

// The engine stand-in is one shared world: tests that run frames or make objects do not run side by side.
[Collection("Engine")]
public class PoolTests
{
    /// <summary>
    /// Reset comes first so frames and objects from an earlier test do not leak in. The manager
    /// gets its root transform before any pool is created.
    /// </summary>
    static PoolManager NewPoolManager(out GameObject prefab)
    {
        PlayerLoop.Reset();
        prefab = new GameObject("Bullet");
        var manager = new PoolManager();
        manager.Initialize(new GameObject("_Pools").transform);
        return manager;
    }

    [Fact]
    public void HandsOutFreeElementsAndReusesThemOnceReturned()
    {
        var manager = NewPoolManager(out GameObject prefab);
        manager.CreatePoolIfNeeded(prefab, "Bullets", PoolEmptyStrategy.ReturnNull, 2);
        Assert.True(manager.IsValidPool("Bullets"));

        var seen = new List<PoolElement>();
        // The callback runs for the element being handed out, so seen holds exactly one entry
        // afterwards.
        GameObject first = manager.GetElement("Bullets", e => seen.Add(e));
        GameObject second = manager.GetElement<PoolElement>("Bullets", null).gameObject;
        Assert.NotSame(first, second);
        Assert.True(first.activeSelf);
        Assert.Single(seen);
        // The capacity is 2 and both elements are out, so ReturnNull gives null.
        Assert.Null(manager.GetElement("Bullets", null));

        PoolElement element = first.GetComponent<PoolElement>();
        int returns = 0;
        element.ReturnToPoolWatcher.Add(e => returns++);
        element.ReturnToPool();
        // The second return is ignored: the watcher fires once and the element stays inactive.
        element.ReturnToPool();
        Assert.False(first.activeSelf);
        Assert.Equal(1, returns);

        // The returned element is the only free one, so it comes back again and is reactivated.
        Assert.Same(first, manager.GetElement("Bullets", null));
        Assert.True(first.activeSelf);
        element.ReturnToPool();
        // After the reuse, the watcher registered earlier no longer fires on return, so the count
        // stays at 1.
        Assert.Equal(1, returns);
    }

    [Fact]
    public void EmptyPoolFollowsItsStrategy()
    {
        var manager = NewPoolManager(out GameObject prefab);

        manager.CreatePoolIfNeeded(prefab, "Doubling", PoolEmptyStrategy.Extend_Double, 1);
        GameObject a = manager.GetElement("Doubling", null);
        // A capacity-1 Extend_Double pool grows instead of failing, so the second request gives a
        // new, distinct object.
        GameObject b = manager.GetElement("Doubling", null);
        Assert.NotNull(b);
        Assert.NotSame(a, b);

        manager.CreatePoolIfNeeded(prefab, "Oldest", PoolEmptyStrategy.ReturnOldest, 2);
        GameObject oldest = manager.GetElement("Oldest", null);
        manager.GetElement("Oldest", null);
        // With both elements of the ReturnOldest pool out, the first one handed out is handed out
        // again.
        Assert.Same(oldest, manager.GetElement("Oldest", null));

        manager.CreatePoolIfNeeded(prefab, "Strict", PoolEmptyStrategy.Crash, 1);
        manager.GetElement("Strict", null);
        // Once its only element is out, the Crash pool throws PoolEmptyException.
        Assert.Throws<PoolEmptyException>(() => manager.GetElement("Strict", null));

        // One call takes back the used elements of every pool, both the doubling and the oldest
        // pools checked here.
        manager.ReturnUsedElements();
        Assert.False(a.activeSelf);
        Assert.False(b.activeSelf);
        Assert.False(oldest.activeSelf);
    }
}

/*
 * Follows one pooled pickup through its life. It is dropped from a height, travels to its landing
 * point and waits there. It then flies toward the transform collecting it and ends deactivated and
 * back in its pool. The pickup is driven by calling ManualUpdate over simulated time through
 * RunFor.
 */
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class CollectibleTests
{
    /// <summary>
    /// The prefab is made inactive before the pool copies it, and its mesh child is written into
    /// the Collectible's m_mesh field. The pool holds one element and returns null when empty, so
    /// the pickup returned is the only one.
    /// </summary>
    static Collectible Pickup(out PoolManager pools)
    {
        var prefab = new GameObject("Coin");
        prefab.SetActive(false);
        var mesh = new GameObject("Mesh");
        mesh.transform.SetParent(prefab.transform, false);
        Set(prefab.AddComponent<Collectible>(), "m_mesh", mesh);
        pools = new PoolManager();
        pools.Initialize(new GameObject("_Pools").transform);
        pools.CreatePoolIfNeeded(prefab, "Coins", PoolEmptyStrategy.ReturnNull, 1);
        return pools.GetElement<Collectible>("Coins", null);
    }

    [Fact]
    public void ADroppedPickupLandsThenFliesToItsCollectorAndGoesBackToThePool()
    {
        TestSetup.FreshPlayer();
        Collectible coin = Pickup(out PoolManager pools);
        GameObject mesh = coin.transform.GetChild(0).gameObject;
        var hero = new GameObject("Hero").transform;
        hero.position = new Vector3(10f, 0f, 0f);

        coin.Reset(new Vector3(0f, 2f, 0f), new Vector3(1f, 0f, 1f));
        RunFor(0.6f, coin.ManualUpdate);
        Assert.Equal(new Vector3(1f, 0f, 1f), coin.transform.position);

        RunFor(1f, coin.ManualUpdate);
        Assert.Equal(new Vector3(1f, 0f, 1f), coin.transform.position);   // waits on the ground
        coin.StartCollectingWithTransform(hero);
        // Updates stop once the pickup deactivates itself, because from then on it belongs to the
        // pool again.
        RunFor(3f, () => { if (coin.gameObject.activeSelf) coin.ManualUpdate(); });

        Assert.False(mesh.activeSelf);
        Assert.False(coin.gameObject.activeSelf);
        // Getting the same object back from the pool shows that the pickup returned itself to it.
        Assert.Same(coin.gameObject, pools.GetElement("Coins", null));
        Assert.True(Vector3.Distance(new Vector3(10f, 0f, 0f), new Vector3(coin.transform.position.x, 0f, coin.transform.position.z)) <= 2.5f);
    }
}

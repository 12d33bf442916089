using UnityEngine;
using WelroLor;

/// <summary>
/// The game's collision layers and shared random seeds.
/// </summary>
public static class MightyGlobals
{
    private const int c_humanLayer = 8;
    private const int c_monsterLayer = 9;
    private const int c_destructibleLayer = 10;
    private const int c_environmentLayer = 11;
    private const int c_environmentMinusProjectileLayer = 12;
    private const int c_environmentExcludePlayerLayer = 13;
    // 14 is the boss display layer of the epic boss intro.
    private const int c_humanProjectileLayer = 15;
    private const int c_monsterProjectileLayer = 16;

    public static int GetBaseCollisionLayer(TargetableSide side)
    {
        switch (side)
        {
            case TargetableSide.Human:
                return c_humanLayer;
            case TargetableSide.Monster:
                return c_monsterLayer;
            case TargetableSide.Destructible:
                return c_destructibleLayer;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Walls and obstacles that block everything.
    /// </summary>
    public static int GetEnvironmentCollisionLayer()
    {
        return c_environmentLayer;
    }

    /// <summary>
    /// Obstacles that projectiles fly over.
    /// </summary>
    public static int GetEnvironmentMinusProjectileCollisionLayer()
    {
        return c_environmentMinusProjectileLayer;
    }

    /// <summary>
    /// Obstacles that do not stop the player (doors).
    /// </summary>
    public static int GetEnvironmentExcludePlayerCollisionLayer()
    {
        return c_environmentExcludePlayerLayer;
    }

    /// <summary>
    /// Projectiles live on their side's projectile layer.
    /// </summary>
    public static int GetProjectileCollisionLayer(IMightyActionSource source)
    {
        return source.GetCharacterSide() == TargetableSide.Human ? c_humanProjectileLayer : c_monsterProjectileLayer;
    }

    public static int GenerateRngSeed()
    {
        return Random.Range(0, int.MaxValue);
    }
}

/*
 * Story values that can be tracked, valued from 0 for EnemiesKilled to 6 for EnemiesNotKilled.
 */
namespace WelroLor
{
    public enum StoryTrackedValueType
    {
        EnemiesKilled,
        DungeonDeathCount,
        DungeonFinished,
        DestructibleDestroyed,
        ChestOpenned,
        ChestNotOpened,
        EnemiesNotKilled,
    }
}

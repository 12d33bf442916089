/*
 * Two enums name watcher kinds and tracked progression values, and each ends in a Count sentinel.
 */
namespace WelroLor
{
    public enum ImplementedWatcher
    {
        QuestCompletCounter,
        ReviveUsedCounter,
        Complete_X_Quest_Objective,
        Complete_X_QuestHardMode_Objective,
        UnlockSpecifiqueCastle,
        LevelUp_X_Item,
        UseAnySkills_X_Times,
        Complete_X_DailyQuests,
        Open_X_Gacha,
        Complete_X_QuestVeryHard_Objective,
        Kill_X_Enemies,
        /// <summary>
        /// Count is 11, one past Kill_X_Enemies at 10, so it equals the number of real members.
        /// </summary>
        Count
    }

    public enum TrackedProgressionValue
    {
        QuestFinished,
        ReviveUsed,
        CastleReached,
        ItemUpgraded,
        SkillUsed,
        DailyQuestCompleted,
        GatchaOpen,
        MonsterKilled,
        /// <summary>
        /// Count is 8, one past MonsterKilled at 7.
        /// </summary>
        Count
    }
}

/*
 * Story castle enums for quest unlock and redirect methods, difficulties, comparators and
 * objective keys, each starting at 0.
 */
using SimpleJSON;
using Rendavio;

namespace WelroLor
{
    public enum QuestUnlockMethod
    {
        Always = 0,
        HardCastleAvailable,
        VeryHardCastleUnlocked,
        PlayerLevel,
    }

    public enum QuestRedirectMethod
    {
        Story = 0,
        Shop,
        Hero,
    }

    /// <summary>
    /// NORMAL to VERYHARD are 0 to 2, so COUNT is 3, one past the last real difficulty.
    /// </summary>
    public enum StoryCastleDifficulty
    {
        NORMAL = 0,
        HARD,
        VERYHARD,
        COUNT,
    }

    public enum StoryComparator
    {
        Inferior = 0,
        InferiorEqual,
        Equal,
        SuperiorEqual,
        Superior,
    }

    public enum StoryObjectiveKeys
    {
        Objective1 = 0,
        Objective2,
        Objective3,
        Count,
    }
}

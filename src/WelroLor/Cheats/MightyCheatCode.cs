/*
 * Enumerates the cheat commands, which the inline comments group into quest unlocks, stash items,
 * currency and experience grants, materials, energy, fight shortcuts, invincibility, one-shot
 * attacks, cooldown and attack removal, a boss intro and a free chest reset. Soft currency has
 * four grant sizes plus a reset, while hard and rift currency have three sizes each.
 */
using SRDebugger;
using SRF;

namespace WelroLor.Cheats
{
    /// <summary>
    /// No member has an explicit value, so each takes its position counting from 0.
    /// UnlockAllCastleAllQuest is 0 and ResetFreeChest is 41, and inserting a member in the middle
    /// shifts every later value by one.
    /// </summary>
    public enum MightyCheatCode
    {
        // Quest
        UnlockAllCastleAllQuest,
        UnlockAllCastleAllDifficulty,
        UnlockAllCastleAllQuestAllDifficulty,

        // Equipment stash
        Add100StuffsToStash,
        AddAllStuffVisualsToStash,
        UpgradeAllEquippedStuffToMaxPotential,
        AddAffixesStuffToStash,

        // Currency
        AddSmallQuantityOfSoftCurrency,
        AddMediumQuantityOfSoftCurrency,
        AddLargeQuantityOfSoftCurrency,
        AddXLargeQuantityOfSoftCurrency,
        ResetsoftCurrency,

        AddSmallQuantityOfHardCurrency,
        AddMediumQuantityOfHardCurrency,
        AddLargeQuantityOfHardCurrency,

        AddSmallQuantityOfRiftCurrency,
        AddMediumQuantityOfRiftCurrency,
        AddLargeQuantityOfRiftCurrency,

        AddSmallQuantityOfExperience,
        AddMediumQuantityOfExperience,
        AddLargeQuantityOfExperience,

        AddSmallRangeOfMaterials,
        AddLargeRangeOfMaterials,

        //Energy
        EnergyCheckDisable,

        // Fight
        CompleteStage,
        CompleteFloor,
        KillFloorEnemies,
        KillPlayer,
        ShowDPS,

        // Player
        PlayerInvincible,
        PlayerMaxCHC,
        PlayerMaxCHD,

        // Summon
        SummonInvincible,

        // Enemies
        EnemiesInvincible,

        // One-Shoot Mode
        PlayerOneShotAttack,
        SummonOneShotAttack,

        // Cooldown Reset
        PlayerNoSkillCooldown,
        SummonNoSkillCooldown,
        EnemiesNoSkillCooldown,
        EnemiesNoAttack,

        BossIntro,

        //DailyQuest
        ResetFreeChest,
    }
}

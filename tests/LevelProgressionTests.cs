/*
 * Tests the leveling rules: experience spent across several levels, value equality of level
 * descriptions, and enemy stats that grow with level from the enemy table. The tests that read the
 * global game data share the "GameData" collection.
 */
using WelroLor;
using Xunit;

[Collection("GameData")]
public class LevelProgressionTests
{
    [Fact]
    public void ExperienceCrossesAsManyLevelsAsItPaysForAndKeepsTheRest()
    {
        Assert.NotNull(GameDataBoot.GlobalData);
        var experience = new MightyPlayerExperience();
        uint toLevel2 = experience.GetExperienceRequiredToLevelUp(1);
        uint toLevel3 = experience.GetExperienceRequiredToLevelUp(2);

        // The reward pays exactly for levels 1→2 and 2→3, plus 7 experience that is kept toward
        // level 4.
        experience.RewardExperience(toLevel2 + toLevel3 + 7);

        Assert.Equal(3, experience.CurrentLevel);
        Assert.Equal(7u, experience.CurrentExperience);
        Assert.Equal(experience.GetExperienceRequiredToLevelUp(3), experience.ExperienceToNextLevel);
        // Reset takes the experience back to level 1.
        experience.Reset();
        Assert.Equal(1, experience.CurrentLevel);
    }

    [Fact]
    public void LevelDescriptionsCompareByValueAndABuiltOneIsNotTheNoLevelDefault()
    {
        HealPotionData potions = HealPotionData.GetPotionData(GameModes.Story, StoryCastleDifficulty.HARD);
        var level = new LevelDescriptionData("castle", 2, GameModes.Story, potions, StoryCastleDifficulty.HARD);
        var same = new LevelDescriptionData("castle", 2, GameModes.Story, potions, StoryCastleDifficulty.HARD);

        // == compares by value: two separately built descriptions with the same fields are equal.
        Assert.True(level == same);
        Assert.True(level != new LevelDescriptionData());
        // Changing only the level number from 2 to 1 makes the descriptions unequal.
        Assert.True(level != new LevelDescriptionData("castle", 1, GameModes.Story, potions, StoryCastleDifficulty.HARD));
    }

    [Fact]
    public void EnemyStatsGrowWithTheirLevelFromTheEnemyTable()
    {
        Assert.NotNull(GameDataBoot.GlobalData);
        var levels = new EnemyStatsLevelDictionary();
        foreach (GameStats stat in new[] { GameStats.STR, GameStats.CHC, GameStats.CHD, GameStats.HP, GameStats.DEF })
            levels.Add(stat, 1);
        var weak = new StatsComponent();
        var strong = new StatsComponent();

        // The same stat levels are generated with 0 and with 4 as the first argument; the 4 gives
        // larger HP and STR.
        EnemyData.GenerateStats(0, levels, ref weak);
        EnemyData.GenerateStats(4, levels, ref strong);

        // At 0, HP equals the enemy table's HP for level 1.
        Assert.Equal(EnemyGenerator.GetStat(GameStats.HP, 1), weak.HP);
        Assert.True(strong.HP > weak.HP);
        Assert.True(strong.STR > weak.STR);
        Assert.Equal(0f, strong.BLOCK);
    }
}

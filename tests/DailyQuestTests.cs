/*
 * Tests daily quest descriptors: which objective tier and reward a quest gets for the player's
 * level, when the descriptor counts as unlocked, and how a Kill_X_Enemies quest counts events
 * until it completes. Descriptor builds a quest with tiers at levels 1, 4 and 60 and rewards at
 * levels 3, 4 and 60, unlocked by player level 4. ReachLevel grants experience until the player
 * reaches the wanted level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class DailyQuestTests
{
    static DailyQuestDescriptor Descriptor(ImplementedWatcher type)
    {
        var quest = ScriptableObject.CreateInstance<DailyQuestDescriptor>();
        quest.Guid = "quest.slayer";
        quest.m_questType = type;
        quest.m_objectivesList = new List<DailyQuestObjective>
        {
            new DailyQuestObjective { PlayerLevel = 1, NumberedTarget = 10 },
            new DailyQuestObjective { PlayerLevel = 4, NumberedTarget = 25 },
            new DailyQuestObjective { PlayerLevel = 60, NumberedTarget = 90 },
        };
        quest.m_questRewardsList = new List<DailyQuestRewardDescriptor>
        {
            new DailyQuestRewardDescriptor { m_playerLevel = 3 },
            new DailyQuestRewardDescriptor { m_playerLevel = 4 },
            new DailyQuestRewardDescriptor { m_playerLevel = 60 },
        };
        quest.m_unlockMethod = QuestUnlockMethod.PlayerLevel;
        quest.m_unlockIntParameter = 4;
        return quest;
    }

    /// <summary>
    /// Each pass grants the experience still missing for the next level, so the loop climbs until
    /// CurrentLevel reaches the target.
    /// </summary>
    static void ReachLevel(MightyPlayerExperience experience, ushort level)
    {
        while (experience.CurrentLevel < level)
            experience.RewardExperience(experience.ExperienceToNextLevel);
    }

    [Fact]
    public void ADailyQuestIsSetForThePlayersLevelAndCompletesWhenItsCountIsReached()
    {
        TestSetup.FreshPlayer();
        MightyPlayerExperience experience = GameDataBoot.GlobalData.PlayerProfile.Experience;
        DailyQuestDescriptor slayer = Descriptor(ImplementedWatcher.Kill_X_Enemies);
        ReachLevel(experience, 5);

        // At level 5, the highest tier at or below the player's level is the level 4 one. So the
        // target is 25 and the reward is the second entry. Each ProcessEvent counts one, and the
        // 25th completes the quest.
        var quest = Assert.IsType<Kill_X_Enemies>(slayer.InstaciateQuest());

        Assert.Equal(25, quest.TargetValue);
        Assert.Equal("quest.slayer", quest.QuestGUID);
        Assert.Equal(TrackedProgressionValue.MonsterKilled, quest.GetTrackedValue());
        for (int i = 0; i < 24; i++)
            quest.ProcessEvent(null);
        Assert.False(quest.IsComplete());
        quest.ProcessEvent(null);
        Assert.True(quest.IsComplete());
        Assert.Equal("25/25", quest.GetObjectiveProgressionLabel());
        Assert.Equal(slayer.m_questRewardsList[1].m_playerLevel, slayer.GetReward().m_playerLevel);
    }

    [Fact]
    public void DailyQuestLevelRules()
    {
        TestSetup.FreshPlayer();
        MightyPlayerExperience experience = GameDataBoot.GlobalData.PlayerProfile.Experience;
        Assert.Equal(1, experience.CurrentLevel);
        DailyQuestDescriptor slayer = Descriptor(ImplementedWatcher.UseAnySkills_X_Times);

        // Below the unlock level: locked, the first tier's target, and the first reward even below its level.
        Assert.False(slayer.IsUnlocked());
        // At level 1 only the level 1 tier applies, giving a target of 10. No reward is at or
        // below level 1, so the first one, for level 3, is given.
        Assert.Equal(10, ((SimpleTargetValueObjective)slayer.InstaciateQuest()).TargetValue);
        Assert.Equal(3, slayer.GetReward().m_playerLevel);

        // The unlock level is inclusive, and tiers are taken up to the player's level.
        ReachLevel(experience, 4);
        Assert.True(slayer.IsUnlocked());
        // At level 4, the level 4 tier's 25 is picked over the level 1 tier's 10.
        Assert.Equal(25, ((SimpleTargetValueObjective)slayer.InstaciateQuest()).TargetValue);

        // Other unlock rules; an unknown quest type is refused.
        slayer.m_unlockMethod = QuestUnlockMethod.Always;
        Assert.True(slayer.IsUnlocked());
        Assert.Throws<NotImplementedException>(() => Descriptor(ImplementedWatcher.ReviveUsedCounter).InstaciateQuest());
    }
}

/*
 * Tests a daily limited castle event that TimeLimitedEventManager builds from a JSON configuration
 * written under a temporary Resources root, with a SaveManager present. FirstCastle reads the
 * manager's only event and gives it a CastleData with the wanted number of quests. Building a new
 * manager reloads the event, so saved completions can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("Engine")]
public class TimeLimitedEventTests
{
    static DailyLimitedCastle FirstCastle(TimeLimitedEventManager manager, int questCount)
    {
        var events = TestSetup.Get<List<TimeLimitedEvent>>(manager, "m_timeLimitedEvents");
        var castle = Assert.IsType<DailyLimitedCastle>(Assert.Single(events));
        // The castle asset comes from the asset database; here it is built with its quests.
        var data = ScriptableObject.CreateInstance<CastleData>();
        for (int i = 0; i < questCount; i++)
            data.Quests.Add(ScriptableObject.CreateInstance<QuestData>());
        TestSetup.Set(castle, "m_castleData", data);
        return castle;
    }

    [Fact]
    public void ACastleEventOpensItsFirstQuestAndKeepsItsCompletionsInTheSave()
    {
        string data = TestSetup.FreshPlayer();
        new GameObject("Save").AddComponent<SaveManager>();
        string resources = Resources.Root;
        try
        {
            Resources.Root = Path.Combine(data, "Resources");
            string config = Path.Combine(Resources.Root, TimeLimitedEventConfiguration.CONFIGURATION_PATH_RESOURCES + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            // Open on Friday, Saturday and Monday (bits 5, 6 and 1).
            File.WriteAllText(config, "{\"m_serializable\":{\"DailyLimitedCastlesData\":[{\"DayBitfield\":98,\"CastleGUID\":\"castle-1\"}]}}");

            DailyLimitedCastle castle = FirstCastle(new TimeLimitedEventManager(), 2);
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday, DayOfWeek.Saturday }, castle.GetActiveDays_SortMondayFirst());
            Assert.Equal(new[] { DayOfWeek.Monday }, castle.GetActiveDays_SortMondayFirst_Consecutive());
            Assert.True(castle.IsQuestUnlocked(0));
            Assert.False(castle.IsQuestUnlocked(1));

            // The three flags complete objectives 0 and 2 of quest 0 but not objective 1, as read
            // back after reloading.
            castle.CompleteQuest(0, true, false, true);

            castle = FirstCastle(new TimeLimitedEventManager(), 2);
            Assert.True(castle.IsQuestCompleted(0));
            Assert.True(castle.IsQuestObjectiveCompleted(0, 0));
            Assert.False(castle.IsQuestObjectiveCompleted(0, 1));
            Assert.True(castle.IsQuestObjectiveCompleted(0, 2));
            // Completing quest 0 unlocks quest 1.
            Assert.True(castle.IsQuestUnlocked(1));
            Assert.False(castle.IsQuestCompleted(1));

            // Flags set to false do not clear earlier completions: objective 0 stays and objective
            // 1 is added.
            castle.CompleteQuest(0, false, true, false);
            castle.CompleteQuest(1, false, false, false);
            Assert.True(castle.IsQuestObjectiveCompleted(0, 0));
            Assert.True(castle.IsQuestObjectiveCompleted(0, 1));
            // The castle has two quests, so finishing the last one unlocks no third.
            Assert.False(castle.IsQuestUnlocked(2));

            // ResetSave clears the completions this castle reads, while quest 0 stays unlocked.
            TimeLimitedEventManager.Instance.ResetSave();
            Assert.False(castle.IsQuestCompleted(0));
            Assert.True(castle.IsQuestUnlocked(0));
        }
        finally
        {
            // The Resources root is restored even if an assert fails.
            Resources.Root = resources;
        }
    }
}

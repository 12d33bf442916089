/*
 * Tests the progression monitor's daily quests and objectives. Quest builds descriptors with two
 * objective tiers. CheckDailyQuests fills CurrentDailyQuests from the unlocked descriptors, and
 * NotifyProgression passes each event to every active watcher. The tests cover counting and
 * claiming, a round trip through SaveManager, the refill once the daily reset is due, loading an
 * older save whose descriptor list has changed, and castle objectives matched by id. TestSetup.Set
 * writes private fields to put the monitor and the global data into the state a test needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Rendavio;
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("GameData")]
public class ProgressionTests
{
    /// <summary>
    /// Each tier pairs a player level with a target. The skills quest's target of 2, asserted
    /// below, comes from the first tier.
    /// </summary>
    static DailyQuestDescriptor Quest(string guid, ImplementedWatcher type, QuestUnlockMethod unlock, int unlockLevel = 0)
    {
        var quest = ScriptableObject.CreateInstance<DailyQuestDescriptor>();
        quest.Guid = guid;
        quest.m_questType = type;
        quest.m_unlockMethod = unlock;
        quest.m_unlockIntParameter = unlockLevel;
        quest.m_objectivesList = new List<DailyQuestObjective>
        {
            new DailyQuestObjective { PlayerLevel = 1, NumberedTarget = 2 },
            new DailyQuestObjective { PlayerLevel = 90, NumberedTarget = 50 },
        };
        return quest;
    }

    /// <summary>
    /// Returns the first quest of type T. If there is none, Find gives null and the cast keeps it
    /// null.
    /// </summary>
    static T Find<T>(List<ProgressionObjective> quests) where T : ProgressionObjective
    {
        return (T)quests.Find(q => q is T);
    }

    [Fact]
    public void DailyQuestsFillFromUnlockedDescriptorsCountTheirEventsAndComeBackFromTheSave()
    {
        TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        SaveManager saves = new GameObject("Save").AddComponent<SaveManager>();
        var descriptors = new List<DailyQuestDescriptor>
        {
            Quest("skills", ImplementedWatcher.UseAnySkills_X_Times, QuestUnlockMethod.Always),
            Quest("kills", ImplementedWatcher.Kill_X_Enemies, QuestUnlockMethod.PlayerLevel, 1),
            Quest("late", ImplementedWatcher.Kill_X_Enemies, QuestUnlockMethod.PlayerLevel, 99),
        };
        var monitor = new ProgressionMonitor { DailyQuestList = descriptors };
        // The global data's save start owns the monitor that objectives look their descriptors up in.
        TestSetup.Set(GameDataBoot.GlobalData, "m_progressionMonitor", monitor);
        var counter = new QuestCompleteCounter();
        // The counter is added by hand. It is the third watcher that comes back from the save.
        monitor.AddWatcher(counter);

        // "late" needs level 99 and stays locked, so only "skills" and "kills" are picked.
        monitor.CheckDailyQuests();
        Assert.Equal(2, monitor.CurrentDailyQuests.Count);
        var skills = Find<UseAnySkills_X_Time>(monitor.CurrentDailyQuests);
        var kills = Find<Kill_X_Enemies>(monitor.CurrentDailyQuests);
        Assert.Equal(2, skills.TargetValue);
        Assert.Equal("kills", kills.QuestGUID);

        monitor.NotifyProgression(TrackedProgressionValue.SkillUsed);
        monitor.NotifyProgression(TrackedProgressionValue.SkillUsed);
        monitor.NotifyProgression(TrackedProgressionValue.MonsterKilled);
        // The counter is the watcher that sees this QuestFinished event, so it ends at one
        // completion.
        monitor.NotifyProgression(TrackedProgressionValue.QuestFinished, null, false);
        Assert.True(skills.IsClaimable());
        // One kill against a target of 2 reads "1/2" and a progression of 0.5.
        Assert.Equal("1/2", kills.GetObjectiveProgressionLabel());
        Assert.Equal(0.5f, kills.GetObjectiveProgression());
        Assert.Equal(1, counter.NbQuestComplete);
        // Only the skills quest has reached its target, so exactly one daily quest is claimable.
        Assert.Equal(1, monitor.GetNumberOfClaimableDaily());
        // The comparer puts the claimable skills quest first.
        monitor.CurrentDailyQuests.Sort(monitor.ObjectiveComparer);
        Assert.Same(skills, monitor.CurrentDailyQuests[0]);
        // Checking again before a reset keeps the same kills object instead of making a new one.
        monitor.CheckDailyQuests();
        Assert.Same(kills, Find<Kill_X_Enemies>(monitor.CurrentDailyQuests));

        saves.Save(monitor, true);
        var loaded = new ProgressionMonitor { DailyQuestList = descriptors };
        // The loaded monitor gets the same descriptor list, so restored quests link back to those
        // exact descriptors, as the Descriptor assertion shows.
        Assert.True(saves.loadSavable(loaded));
        // Three watchers come back: the two daily quests and the counter.
        Assert.Equal(3, loaded.ActiveWatcher.Count);
        Assert.Equal(1, ((QuestCompleteCounter)loaded.ActiveWatcher.Find(w => w is QuestCompleteCounter)).NbQuestComplete);
        Assert.Equal(2, loaded.CurrentDailyQuests.Count);
        Assert.True(Find<UseAnySkills_X_Time>(loaded.CurrentDailyQuests).IsClaimable());
        Assert.Equal(1, Find<Kill_X_Enemies>(loaded.CurrentDailyQuests).CurrentValue);
        Assert.Same(descriptors[1], Find<Kill_X_Enemies>(loaded.CurrentDailyQuests).Descriptor);
        loaded.NotifyProgression(TrackedProgressionValue.MonsterKilled);
        // One more kill brings the restored count from 1 to the target of 2.
        Assert.True(Find<Kill_X_Enemies>(loaded.CurrentDailyQuests).IsComplete());
    }

    [Fact]
    public void ADayLaterTheRefillDropsUnfinishedQuestsAndKeepsTheUnclaimedRewards()
    {
        TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        new GameObject("Save").AddComponent<SaveManager>();
        var monitor = new ProgressionMonitor
        {
            DailyQuestList = new List<DailyQuestDescriptor>
            {
                Quest("skills", ImplementedWatcher.UseAnySkills_X_Times, QuestUnlockMethod.Always),
                Quest("kills", ImplementedWatcher.Kill_X_Enemies, QuestUnlockMethod.Always),
            },
        };
        monitor.CheckDailyQuests();
        var skills = Find<UseAnySkills_X_Time>(monitor.CurrentDailyQuests);
        var kills = Find<Kill_X_Enemies>(monitor.CurrentDailyQuests);
        monitor.NotifyProgression(TrackedProgressionValue.SkillUsed);
        monitor.NotifyProgression(TrackedProgressionValue.SkillUsed);
        // The skills quest is done at 2 of 2 but unclaimed, and the kills quest stands at 1 of 2.
        monitor.NotifyProgression(TrackedProgressionValue.MonsterKilled);

        // Moving the last reset 25 hours back makes the time until the next reset non-positive, so
        // the next check refills.
        double yesterday = Extension.DateTimeExtension.GetUnixEpoch(DateTime.Now.AddHours(-25));
        TestSetup.Set(monitor, "m_lastDailyQuestReset", yesterday);
        Assert.True(monitor.GetTimeSpan() <= TimeSpan.Zero);
        monitor.CheckDailyQuests();

        // The finished skills quest survives the refill. The unfinished kills objective leaves the
        // watchers and is replaced by a new one at 0.
        Assert.Equal(2, monitor.CurrentDailyQuests.Count);
        Assert.Contains(skills, monitor.CurrentDailyQuests);
        Assert.DoesNotContain(kills, monitor.ActiveWatcher);
        Kill_X_Enemies fresh = Find<Kill_X_Enemies>(monitor.CurrentDailyQuests);
        Assert.Equal(0, fresh.CurrentValue);
        monitor.NotifyProgression(TrackedProgressionValue.MonsterKilled);
        Assert.Equal(1, fresh.CurrentValue);
        // The dropped objective gets no more events, so it stays at 1 while the new one counts.
        Assert.Equal(1, kills.CurrentValue);
        // The refill records a new reset time, which puts the next reset more than 23 hours away.
        Assert.True(monitor.GetTimeSpan() > TimeSpan.FromHours(23));
    }

    [Fact]
    public void AnOlderSaveLosesDailyQuestsWhoseDescriptorIsGoneAndAsksForARefill()
    {
        TestSetup.FreshPlayer();
        Assert.NotNull(GameDataBoot.GlobalData);
        SaveManager saves = new GameObject("Save").AddComponent<SaveManager>();
        var old = new MonitorSavable { m_saveVersion = (int)SaveManager.SaveVersionIndex.SV_0_4_1_RC7, m_lastDailyQuestsReset = 12345 };
        // The first watcher belongs to "retired", a descriptor that is not in the monitor's list.
        old.m_watchersList.Add(new SimpleObjectiveMonitorSavable(typeof(Kill_X_Enemies), 0, "retired", false, 5, 4));
        old.m_watchersList.Add(new SimpleObjectiveMonitorSavable(typeof(UseAnySkills_X_Time), 0, "skills", true, 2, 2));
        old.m_watchersList.Add(new SimpleObjectiveMonitorSavable(typeof(Kill_X_Enemies), 0, "kills", false, 5, 3));
        // Indexes 0, 2, 1 name retired, kills and skills in that order. With retired dropped, the
        // loaded order is kills then skills.
        old.m_currentDailyQuestIndexes.AddRange(new[] { 0, 2, 1 });
        using (FileStream file = File.Create(Path.Combine(Application.persistentDataPath, "Progression.sav")))
            new BinaryFormatter { SurrogateSelector = SerializedTypeSurrogate.CreateSelector() }.Serialize(file, old);

        var monitor = new ProgressionMonitor
        {
            DailyQuestList = new List<DailyQuestDescriptor>
            {
                Quest("skills", ImplementedWatcher.UseAnySkills_X_Times, QuestUnlockMethod.Always),
                Quest("kills", ImplementedWatcher.Kill_X_Enemies, QuestUnlockMethod.Always),
            },
        };
        Assert.True(saves.loadSavable(monitor));

        Assert.Equal(new[] { "kills", "skills" }, monitor.CurrentDailyQuests.ConvertAll(q => q.QuestGUID));
        // The kills progress of 3 and the skills claimed flag come back from the saved watchers.
        Assert.Equal(3, ((Kill_X_Enemies)monitor.CurrentDailyQuests[0]).CurrentValue);
        Assert.True(monitor.CurrentDailyQuests[1].HasBeenClaimed);
        // Only the two quests whose descriptors still exist become watchers.
        Assert.Equal(2, monitor.ActiveWatcher.Count);
        // The load sets the last reset to -1, which makes the time span non-positive so the next
        // check refills.
        Assert.Equal(-1, monitor.LastDailyQuestReset);
        Assert.True(monitor.GetTimeSpan() <= TimeSpan.Zero);
    }

    [Fact]
    public void ReachingACastleCompletesOnlyTheObjectiveThatAwaitsThatCastle()
    {
        TestSetup.FreshPlayer();
        new GameObject("Save").AddComponent<SaveManager>();
        // An empty descriptor list keeps daily quests out of this test.
        var monitor = new ProgressionMonitor { DailyQuestList = new List<DailyQuestDescriptor>() };
        var fireCastle = new Reache_Castle_Objective("castle-fire");
        var iceCastle = new Reache_Castle_Objective("castle-ice");
        monitor.AddWatcher(fireCastle);
        monitor.AddWatcher(iceCastle);

        // What the profile tells the monitor when a story castle is unlocked.
        monitor.NotifyProgression(TrackedProgressionValue.CastleReached, "castle-fire");

        // Only the objective whose id matches the event's "castle-fire" completes and reads
        // "Reached".
        Assert.True(fireCastle.IsClaimable());
        Assert.Equal("Reached", fireCastle.GetObjectiveProgressionLabel());
        Assert.False(iceCastle.IsComplete());
        Assert.Equal("Not Reached", iceCastle.GetObjectiveProgressionLabel());
    }
}

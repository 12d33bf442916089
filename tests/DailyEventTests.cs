using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WelroLor;
using Xunit;
using static HeroScaffold;

public class DailyEventTests
{
    /// <summary>The server's clock, which the online services give in the game.</summary>
    sealed class ServerClock : IServerTimeProvider
    {
        public DateTime Now = DateTime.MaxValue;
        public DateTime ServerTimeEstimation => Now;
    }

    /// <summary>
    /// Starts the event manager as the boot does: the event configuration shipped in Resources (one castle open on
    /// the given days), a save manager in the scene, and the server clock the online services would give.
    /// </summary>
    static (TimeLimitedEventManager, DailyLimitedCastle) StartEvents(string resources, byte days, ServerClock clock)
    {
        ShipAsset(resources, "Data/TimeLimitedEvent/TimeLimitedEventConfiguration",
            "{\"m_serializable\":{\"DailyLimitedCastlesData\":[{\"CastleGUID\":\"castle.frost\",\"DayBitfield\":" + days + "}]}}");
        return LoadingFrom(resources, () =>
        {
            var manager = new TimeLimitedEventManager();
            Set(manager, "m_serverTimeProvider", clock);
            var castle = (DailyLimitedCastle)TestSetup.Get<List<TimeLimitedEvent>>(manager, "m_timeLimitedEvents")[0];
            var castleData = ScriptableObject.CreateInstance<CastleData>();
            for (int i = 0; i < 2; i++)
                castleData.Quests.Add(ScriptableObject.CreateInstance<QuestData>());
            Set(castle, "m_castleData", castleData);
            return (manager, castle);
        });
    }

    static byte Days(params DayOfWeek[] days)
    {
        byte bits = 0;
        foreach (DayOfWeek day in days) bits |= (byte)(1 << (int)day);
        return bits;
    }

    [Fact]
    public void ADailyCastleOpensOnItsServerDaysAndKeepsItsQuestProgressInTheSave()
    {
        string data = TestSetup.FreshPlayer();
        new GameObject("Save").AddComponent<Rendavio.SaveManager>();
        var clock = new ServerClock();
        var (_, castle) = StartEvents(Path.Combine(data, "Resources"), Days(DayOfWeek.Monday, DayOfWeek.Tuesday), clock);

        Assert.False(castle.IsActive());                       // no server time yet
        clock.Now = new DateTime(2026, 12, 14, 18, 0, 0, DateTimeKind.Utc);   // a Monday
        Assert.True(castle.IsActive());
        Assert.Equal(TimeSpan.FromHours(30), castle.GetRemainingTime());      // until Wednesday 00:00 UTC
        Assert.True(castle.IsQuestUnlocked(0));
        Assert.False(castle.IsQuestUnlocked(1));

        castle.CompleteQuest(0, true, false, true);

        var (_, reloaded) = StartEvents(Path.Combine(data, "Resources"), Days(DayOfWeek.Monday, DayOfWeek.Tuesday), clock);
        Assert.True(reloaded.IsQuestCompleted(0));
        Assert.True(reloaded.IsQuestUnlocked(1));
        Assert.Equal((true, false, true), (reloaded.IsQuestObjectiveCompleted(0, 0), reloaded.IsQuestObjectiveCompleted(0, 1), reloaded.IsQuestObjectiveCompleted(0, 2)));
        clock.Now = clock.Now.AddDays(2);                      // Wednesday
        Assert.False(reloaded.IsActive());
        Assert.Equal(TimeSpan.Zero, reloaded.GetRemainingTime());
    }

    [Fact]
    public void DayAndQuestProgressRules()
    {
        string data = TestSetup.FreshPlayer();
        new GameObject("Save").AddComponent<Rendavio.SaveManager>();
        var clock = new ServerClock { Now = new DateTime(2026, 12, 18, 23, 30, 0, DateTimeKind.Utc) };  // a Friday
        var (_, castle) = StartEvents(Path.Combine(data, "Resources"),
            Days(DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Wednesday), clock);

        // Day lists: Monday first, and the consecutive runs (which wrap past Saturday).
        Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Wednesday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday }, castle.GetActiveDays_SortMondayFirst());
        Assert.Equal(new[] { DayOfWeek.Monday }, castle.GetActiveDays_SortMondayFirst_Consecutive());
        Assert.Equal(new[] { DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday, DayOfWeek.Monday }, castle.GetActiveDays_SortTodayFirst_Consecutive());
        Assert.Equal(new[] { DayOfWeek.Saturday, DayOfWeek.Sunday, DayOfWeek.Monday }, castle.GetActiveDays_SortTomorrowFirst_Consecutive());
        Assert.Equal(DayOfWeek.Saturday, castle.GetActiveDays_SortTomorrowFirst()[0]);
        // The run from Friday ends at Tuesday 00:00 UTC.
        castle.GetRemainingTime(out int d, out int h, out int m, out int s);
        Assert.Equal((3, 0, 30, 0), (d, h, m, s));

        // Objectives once earned are never lost on a replay; finishing the last quest unlocks nothing more.
        castle.CompleteQuest(0, false, true, false);
        castle.CompleteQuest(0, true, false, false);
        Assert.True(castle.IsQuestObjectiveCompleted(0, 0) && castle.IsQuestObjectiveCompleted(0, 1));
        Assert.False(castle.IsQuestObjectiveCompleted(0, 2));
        castle.CompleteQuest(1, false, false, false);
        Assert.True(castle.IsQuestCompleted(1));
        Assert.False(castle.IsQuestUnlocked(2));
        Assert.False(castle.IsQuestObjectiveCompleted(1, 0));

        // The day bitfield of the event data: one bit a day, set and cleared alone.
        var schedule = new DailyLimitedCastleData();
        schedule.AddDay(DayOfWeek.Sunday);
        schedule.AddDay(DayOfWeek.Saturday);
        schedule.AddDay(DayOfWeek.Saturday);
        schedule.RemoveDay(DayOfWeek.Sunday);
        Assert.Equal(Days(DayOfWeek.Saturday), schedule.DayBitfield);
        Assert.True(schedule.IsDayActive(DayOfWeek.Saturday));
        Assert.False(schedule.IsDayActive(DayOfWeek.Sunday));

        // Progress packs five bits a quest: the last of five quests does not spill into the others.
        var progress = new DailyLimitedCastleProgressionSaveData();
        progress.SetQuestObjectiveComplete(4, 2);
        progress.SetQuestUnlocked(3);
        Assert.Equal(1, progress.GetCompletedObjectiveCount(4));
        Assert.Equal(0, progress.GetCompletedObjectiveCount(3));
        Assert.False(progress.IsQuestCompleted(3));
        Assert.True(progress.IsQuestObjectiveComplete(4, 2));
    }
}

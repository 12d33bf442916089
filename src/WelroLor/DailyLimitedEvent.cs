/*
 * Decides when a weekly recurring event is open and lists its active days in several orders.
 * Activity comes from the event data's day bitfield, checked against the server's day of week. It
 * is false while the server time estimate is invalid. Each public GetActiveDays variant picks a
 * start day (Monday, today or tomorrow) and whether to stop at the first gap, then shares one walk
 * over the seven days. GetRemainingTime uses the today-first consecutive run to find when the
 * current streak of active days ends at midnight.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor
{
    public abstract class DailyLimitedEvent<T>: TimeLimitedEvent where T: DailyLimitedEventData, new()
    {
        protected T m_dailyLimitedEventData;

        public DailyLimitedEvent(T dailyLimitedEventData)
        {
            m_dailyLimitedEventData = dailyLimitedEventData;
        }

        public override bool IsActive()
        {
            // Without a valid estimate the server day is meaningless, so the event counts as
            // closed.
            if (TimeLimitedEventManager.IsServerTimeEstimationValid)
            {
                return m_dailyLimitedEventData.IsDayActive(TimeLimitedEventManager.ServerDayOfWeek);
            }
            else
            {
                return false;
            }
        }

        public List<DayOfWeek> GetActiveDays_SortMondayFirst()
        {
            List<DayOfWeek> activeDays = new List<DayOfWeek>();
            GetActiveDays_SortMondayFirst(activeDays);
            return activeDays;
        }

        /// <summary>
        /// Appends to the given list without clearing it, so a reused list must be emptied by the
        /// caller first.
        /// </summary>
        public void GetActiveDays_SortMondayFirst(List<DayOfWeek> activeDays)
        {
            GetActiveDays(activeDays, DayOfWeek.Monday);
        }

        public List<DayOfWeek> GetActiveDays_SortMondayFirst_Consecutive()
        {
            List<DayOfWeek> activeDays = new List<DayOfWeek>();
            GetActiveDays_SortMondayFirst_Consecutive(activeDays);
            return activeDays;
        }

        public void GetActiveDays_SortMondayFirst_Consecutive(List<DayOfWeek> activeDays)
        {
            GetActiveDays_Consecutive(activeDays, DayOfWeek.Monday);
        }

        public List<DayOfWeek> GetActiveDays_SortTomorrowFirst()
        {
            List<DayOfWeek> activeDays = new List<DayOfWeek>();
            GetActiveDays_SortTomorrowFirst(activeDays);
            return activeDays;
        }

        public void GetActiveDays_SortTomorrowFirst(List<DayOfWeek> activeDays)
        {
            GetActiveDays(activeDays, GetDayOfWeekFromRelativeIndex(TimeLimitedEventManager.ServerDayOfWeek, 1));
        }

        public List<DayOfWeek> GetActiveDays_SortTodayFirst_Consecutive()
        {
            List<DayOfWeek> activeDays = new List<DayOfWeek>();
            GetActiveDays_SortTodayFirst_Consecutive(activeDays);
            return activeDays;
        }

        public void GetActiveDays_SortTodayFirst_Consecutive(List<DayOfWeek> activeDays)
        {
            GetActiveDays_Consecutive(activeDays, TimeLimitedEventManager.ServerDayOfWeek);
        }

        public List<DayOfWeek> GetActiveDays_SortTomorrowFirst_Consecutive()
        {
            List<DayOfWeek> activeDays = new List<DayOfWeek>();
            GetActiveDays_SortTomorrowFirst_Consecutive(activeDays);
            return activeDays;
        }

        public void GetActiveDays_SortTomorrowFirst_Consecutive(List<DayOfWeek> activeDays)
        {
            GetActiveDays_Consecutive(activeDays, GetDayOfWeekFromRelativeIndex(TimeLimitedEventManager.ServerDayOfWeek, 1));
        }

        private void GetActiveDays(List<DayOfWeek> activeDays, DayOfWeek dayStart)
        {
            GetFilteredActiveDays(activeDays, dayStart, false);
        }

        private void GetActiveDays_Consecutive(List<DayOfWeek> activeDays, DayOfWeek dayStart)
        {
            GetFilteredActiveDays(activeDays, dayStart, true);
        }

        /// <summary>
        /// Walks offsets 0 to 6 from dayStart and adds each active day. With filterConsecutive, the
        /// first inactive day after at least one entry ends the walk, so inactive days before the
        /// first active one are skipped. Example with Monday, Tuesday and Friday active, starting
        /// Monday: the plain walk gives Mon, Tue, Fri, and the consecutive walk gives Mon, Tue. The
        /// check reads activeDays.Count, so a list that already holds items stops at the first
        /// inactive day.
        /// </summary>
        private void GetFilteredActiveDays(List<DayOfWeek> activeDays, DayOfWeek dayStart, bool filterConsecutive)
        {
            for (uint dayOffset = 0; dayOffset <= (TimeLimitedEventManager.DAY_OF_WEEK_COUNT - 1); ++dayOffset)
            {
                int dayIndex = (int)GetDayOfWeekFromRelativeIndex(dayStart, dayOffset);

                DayOfWeek day = (DayOfWeek)dayIndex;

                if (m_dailyLimitedEventData.IsDayActive(day))
                {
                    activeDays.Add(day);
                }
                else if (filterConsecutive && activeDays.Count > 0)
                {
                    break;
                }
            }
        }

        private DayOfWeek GetDayOfWeekFromRelativeIndex(DayOfWeek day, uint dayRelativeIndex)
        {
            // Wraps around the week. Example: Saturday (6) plus 1 gives 7 % 7 = 0, which is
            // Sunday.
            return (DayOfWeek)(((int)day + dayRelativeIndex) % TimeLimitedEventManager.DAY_OF_WEEK_COUNT);
        }

        private int GetDayRelativeIndex(DayOfWeek dayStart, DayOfWeek dayEnd)
        {
            // Counts days forward from dayStart to dayEnd within one week. Adding 7 keeps the
            // difference non-negative. Example: Friday (5) to Monday (1) gives (1 + 7 - 5) % 7 =
            // 3.
            return (((int)dayEnd + TimeLimitedEventManager.DAY_OF_WEEK_COUNT) - (int)dayStart) % TimeLimitedEventManager.DAY_OF_WEEK_COUNT;
        }

        public void GetRemainingTime(out int days, out int hours, out int minutes, out int seconds)
        {
            // Days holds whole days and the other parts hold the remainder, so hours stay below
            // 24.
            TimeSpan dailyLimitedEventTimeSpanRemaining = GetRemainingTime();

            days = dailyLimitedEventTimeSpanRemaining.Days;
            hours = dailyLimitedEventTimeSpanRemaining.Hours;
            minutes = dailyLimitedEventTimeSpanRemaining.Minutes;
            seconds = dailyLimitedEventTimeSpanRemaining.Seconds;
        }

        public TimeSpan GetRemainingTime()
        {
            if (!IsActive())
            {
                // An inactive event reports a zero span.
                return new TimeSpan();
            }

            DateTime currentDate = TimeLimitedEventManager.ServerTime;
            DayOfWeek currentDay = TimeLimitedEventManager.ServerDayOfWeek;

            // IsActive passed, so today is active. This list therefore starts with today and is
            // never empty.
            List<DayOfWeek> consecutiveActivePlayingDays = GetActiveDays_SortTodayFirst_Consecutive();
            DayOfWeek lastDayActive = consecutiveActivePlayingDays[consecutiveActivePlayingDays.Count - 1];

            int lastDayActiveRelativeIndex = GetDayRelativeIndex(currentDay, lastDayActive);

            // The end is the midnight after the run's last day. Example: Wednesday 15:00 with
            // Wednesday and Thursday active gives a relative index of 1. Adding 2 days gives
            // Friday 15:00, which truncates to Friday 00:00 and leaves 33 hours.
            DateTime endDate = currentDate.AddDays(lastDayActiveRelativeIndex + 1);
            // Drops the time of day and labels the result UTC. DateTime subtraction ignores Kind,
            // so the difference below depends only on the clock values.
            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0, DateTimeKind.Utc);

            return endDate - currentDate;
        }
    }
}

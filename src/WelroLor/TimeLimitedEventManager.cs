/*
 * Owns the list of time-limited events and their shared save, and exposes server time to them. The
 * constructor stores itself as the static Instance first, loads the save, then builds one event
 * per configured data entry and binds each to that save. InitializeUI is a separate later step
 * that asks every event to build its UI. Save writes the file. ResetSave first swaps in an empty
 * save, then writes it and rebinds every event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelroLor
{
    public sealed class TimeLimitedEventManager
    {
        public static TimeLimitedEventManager Instance          { get { return m_instance; } }

        public const int DAY_OF_WEEK_COUNT                      = 7;

        private static TimeLimitedEventManager                  m_instance                      = null;

        private TimeLimitedEventSave                            m_timeLimitedEventSave;

        private List<TimeLimitedEvent>                          m_timeLimitedEvents;

        private IServerTimeProvider                             m_serverTimeProvider;


        public TimeLimitedEventManager()
        {
            // Set first because the static server time properties read Instance.
            m_instance = this;

            m_timeLimitedEventSave = new TimeLimitedEventSave();
            m_timeLimitedEventSave.Load();

            m_timeLimitedEvents = new List<TimeLimitedEvent>();

            m_serverTimeProvider = new ServerTimeAccessor();

            // Must follow the save load above, since each event binds to that save in
            // SetupFromSave.
            Load();
        }

        public void InitializeUI()
        {
            foreach (TimeLimitedEvent timeLimitedEvent in m_timeLimitedEvents)
            {
                timeLimitedEvent.InitializeUI();
            }
        }
        private void Load()
        {
            TimeLimitedEventConfiguration timeLimitedEventConfiguration = TimeLimitedEventConfiguration.Load();

            foreach(TimeLimitedEventData dailyLimitedEventData in timeLimitedEventConfiguration.TimeLimitedEventsData)
            {
                TimeLimitedEvent dailyLimitedEvent = dailyLimitedEventData.GenerateTimeLimitedEvent();
                dailyLimitedEvent.SetupFromSave(m_timeLimitedEventSave);
                m_timeLimitedEvents.Add(dailyLimitedEvent);
            }
        }

        public void Save()
        {
            m_timeLimitedEventSave.Save();
        }

        public void ResetSave()
        {
            // Events hold references into the old save data, so each one is set up again against
            // the new object.
            m_timeLimitedEventSave = new TimeLimitedEventSave();
            m_timeLimitedEventSave.Save();

            foreach(TimeLimitedEvent event_ in m_timeLimitedEvents)
            {
                event_.SetupFromSave(m_timeLimitedEventSave);
            }
        }

        public static bool IsServerTimeEstimationValid
        {
            get
            {
                // DateTime.MaxValue from the provider is treated as having no estimate.
                return Instance.m_serverTimeProvider.ServerTimeEstimation != DateTime.MaxValue;
            }
        }

        public static DateTime ServerTime
        {
            get
            {
                return Instance.m_serverTimeProvider.ServerTimeEstimation;
            }
        }

        public static DayOfWeek ServerDayOfWeek
        {
            get
            {
                // Takes the day of week of the estimate as it is, with no time zone conversion.
                return ServerTime.DayOfWeek;
            }
        }
    }
}

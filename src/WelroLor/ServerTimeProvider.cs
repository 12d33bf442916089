/*
 * Estimates server time in the player's time zone. It takes TelmerelToolkit's network time in
 * seconds since the Unix epoch and adds the time-zone hours from an ITimeZoneProvider.
 * DateTime.MaxValue means unknown: it is returned while the toolkit, its time or the time zone is
 * missing. Reading the estimate with no server time calls Initialize, which allows only one
 * pending coroutine that asks the toolkit for country and time and then re-checks.
 */
using System;
using System.Collections;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Manages the fetching of date and time from an external source, accessible from the editor too.
    /// </summary>
    public sealed class ServerTimeProvider : IServerTimeProvider
    {
        #region Members.

        private ITimeZoneProvider    m_timeZoneProvider;
        private bool                m_serverTimeRequestSent;

        #endregion

        #region Methods.

        public ServerTimeProvider()
        {
            m_timeZoneProvider      = new TimeZoneProvider();
        }
        // ---------------------------------------- //
        public DateTime ServerTimeEstimation
        {
            get
            {
                // Example: a network time of 3600 and a time zone of 2 give the epoch plus one
                // hour, then plus two hours.
                if (HasServerTime && HasTimeZone)
                    return ServerTimeEstimationRaw.AddHours(m_timeZoneProvider.TimeZoneEstimation);
                
                // With a server time but no time zone, MaxValue is returned and no request is
                // made.
                if (!HasServerTime)
                    Initialize();

                return DateTime.MaxValue;
            }
        }
        // ---------------------------------------- //
        private DateTime ServerTimeEstimationRaw
        {
            get
            {
                TelmerelToolkit    toolkitInstance  = TelmerelToolkit.instance;
                if (toolkitInstance == null)
                    return DateTime.MaxValue;

                double              estimatedTime    = toolkitInstance.network_time();
                if (double.IsNaN(estimatedTime))
                    return DateTime.MaxValue;

                // Seconds are added to a UTC epoch, so the raw value is UTC before the zone offset
                // is applied.
                return DATE_TIME_EPOCH.AddSeconds(estimatedTime);
            }
        }
        // ---------------------------------------- //
        private bool HasServerTime          { get { return ServerTimeEstimationRaw != DateTime.MaxValue; } }
        /// <summary>
        /// The time zone counts as known once it differs from the int.MaxValue sentinel that
        /// TimeZoneProvider returns before the online profile is ready.
        /// </summary>
        private bool HasTimeZone            { get { return m_timeZoneProvider.TimeZoneEstimation != TIMEZONE_STANDARD; } }

        public bool Initialize()
        {
            // False means nothing was started: either there is no toolkit yet or a request is
            // already pending.
            if (TelmerelToolkit.instance == null || m_serverTimeRequestSent)
                return false;

            // A coroutine is started only when no server time is available yet; true is returned
            // either way.
            if (!RefreshServerTime())
                SingletonMonoBehaviour<MainProcess>.Instance.StartCoroutine(SendServerTimeRequest());

            return true;
        }
        // ---------------------------------------- //
        public IEnumerator SendServerTimeRequest()
        {
            // Make sure only one request is pending at a time.
            m_serverTimeRequestSent         = true;

            // The flag is cleared only after the toolkit coroutine finishes; until then,
            // Initialize keeps returning false.
            yield return SingletonMonoBehaviour<MainProcess>.Instance.StartCoroutine(
                TelmerelToolkit.instance.network_countryAndTime_init());

            RefreshServerTime();
            m_serverTimeRequestSent         = false;
            yield return null;
        }
        // ---------------------------------------- //
        private bool RefreshServerTime()
        {
            bool    isTimeFetched = HasServerTime;

            if (isTimeFetched)
                SetServerTime();

            return isTimeFetched;
        }
        // ---------------------------------------- //
        private void SetServerTime()
        {

        }

        #endregion

        #region Inner objects.

        private static DateTime DATE_TIME_EPOCH         = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Sentinel for no time zone yet, equal to TimeZoneProvider's constant.
        /// </summary>
        private const float TIMEZONE_STANDARD           = int.MaxValue;

        #endregion
    }
}

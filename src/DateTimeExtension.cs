/*
 * Converts a DateTime to Unix time in seconds, kept as a double so that fractions of a second
 * survive.
 */
using System;

namespace Extension
{
    public static class DateTimeExtension
    {
        private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static double GetUnixEpoch(this DateTime dateTime)
        {
            // ToUniversalTime treats an Unspecified kind as local time, so such a value is shifted
            // by the local offset before subtracting.
            return (dateTime.ToUniversalTime() - s_epoch).TotalSeconds;
        }
    }
}

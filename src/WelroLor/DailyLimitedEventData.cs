/*
 * Stores which days of the week a daily event runs on, one bit per day in DayBitfield. The bit
 * index equals the DayOfWeek value, so Sunday is bit 0 and Saturday is bit 6. AddDay, RemoveDay
 * and SetDay set or clear bits, and IsDayActive tests one. Example: Monday and Friday give 2 + 32
 * = 34.
 */
using UnityEngine;
using System;

namespace WelroLor
{
    [Serializable]
    public abstract class DailyLimitedEventData : TimeLimitedEventData
    {
        public byte    DayBitfield;

        protected DailyLimitedEventData()
        {
        }

        // ---

        public void AddDay(DayOfWeek dayOfWeek)
        {
            SetDay(dayOfWeek, true);
        }

        public void RemoveDay(DayOfWeek dayOfWeek)
        {
            SetDay(dayOfWeek, false);
        }

        public void SetDay(DayOfWeek dayOfWeek, bool isActive)
        {
            SetDay(GetDayOfWeekBitIndex(dayOfWeek), isActive);
        }

        private void SetDay(byte dayIndex, bool isActive)
        {
            if (isActive)
            {
                DayBitfield |= GetDayOfWeekByteValue(dayIndex);
            }
            else
            {
                // The mask is inverted as an int and cast back to a byte, so only the chosen day's
                // bit is cleared.
                DayBitfield &= (byte)~GetDayOfWeekByteValue(dayIndex);
            }
        }

        public bool IsDayActive(DayOfWeek dayOfWeek)
        {
            return (DayBitfield & GetDayOfWeekByteValue(dayOfWeek)) != 0 ? true : false;
        }

        private byte GetDayOfWeekBitIndex(DayOfWeek dayOfWeek)
        {
            return (byte)dayOfWeek;
        }

        private byte GetDayOfWeekByteValue(DayOfWeek dayOfWeek)
        {
            return GetDayOfWeekByteValue((byte)dayOfWeek);
        }

        private byte GetDayOfWeekByteValue(byte dayIndex)
        {
            // Mathf.Pow works in float, and for indexes 0 to 6 the result is exact, from 1 up to
            // 64.
            return (byte)Mathf.Pow(2, dayIndex);
        }
    }
}

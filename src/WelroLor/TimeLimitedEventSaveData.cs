/*
 * Root of the saved event data, holding the daily castle progress. The constructor creates that
 * section empty, so a fresh save has no null part.
 */
using UnityEngine;
using Rendavio;
using System;

namespace WelroLor
{
    [Serializable]
    public sealed class TimeLimitedEventSaveData : SavableData
    {
        [SerializeField]
        private DailyLimitedCastleSaveData  m_dailyLimitedCastle;

        public TimeLimitedEventSaveData()
        {
            m_dailyLimitedCastle = new DailyLimitedCastleSaveData();
        }

        public DailyLimitedCastleSaveData DailyLimitedCastle { get { return m_dailyLimitedCastle; } }
    }
}

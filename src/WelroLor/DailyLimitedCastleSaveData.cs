/*
 * Holds each daily castle's progress record in a serializable dictionary keyed by castle id.
 * DailyLimitedCastle.SetupFromSave checks HasSaveData before creating a record.
 * GetDailyLimitedCastleProgression indexes the dictionary directly, so the key must already be
 * present.
 */
using UnityEngine;
using System;

namespace WelroLor
{
    [Serializable]
    public sealed class DailyLimitedCastleSaveData
    {
        [SerializeField]
        private SerializableDictionary<string, DailyLimitedCastleProgressionSaveData>
                        m_dailyLimitedCastleProgressions;

        public DailyLimitedCastleSaveData()
        {
            // Created in the constructor so a fresh save starts with an empty, non-null map.
            m_dailyLimitedCastleProgressions = new SerializableDictionary<string, DailyLimitedCastleProgressionSaveData>();
        }

        public bool HasSaveData(string castleId)
        {
            return m_dailyLimitedCastleProgressions.ContainsKey(castleId);
        }

        public DailyLimitedCastleProgressionSaveData GetDailyLimitedCastleProgression(string castleId)
        {
            return m_dailyLimitedCastleProgressions[castleId];
        }

        public DailyLimitedCastleProgressionSaveData CreateDailyLimitedCastleProgression(string castleId)
        {
            // The object returned is the same one stored in the map, so changes made through it
            // become part of the save data.
            DailyLimitedCastleProgressionSaveData dailyLimitedCastleProgressionSaveData = new DailyLimitedCastleProgressionSaveData();
            m_dailyLimitedCastleProgressions.Add(castleId, dailyLimitedCastleProgressionSaveData);
            return dailyLimitedCastleProgressionSaveData;
        }
    }
}

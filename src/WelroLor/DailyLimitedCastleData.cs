/*
 * Serialized config entry naming a daily castle by GUID, turned into a DailyLimitedCastle on
 * demand.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public class DailyLimitedCastleData : DailyLimitedEventData
    {
        public string CastleGUID;

        public DailyLimitedCastleData()
        {
        }

        public override TimeLimitedEvent GenerateTimeLimitedEvent()
        {
            return new DailyLimitedCastle(this);
        }
    }
}

/*
 * Condition that passes when the report's player has the configured affliction, which is set by
 * name through SetParameter.
 */
namespace WelroLor
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Reports always when player is afflicted with parameter affliction
    /// </summary>
    public sealed class AffixCondition_isPlayerAfflicted : AffixCondition_isCharacterAfflicted
    {
        public AfflictionType Affliction;

        public override bool SetParameter(string parameter)
        {
            try
            {
                Affliction = (AfflictionType)Enum.Parse(typeof(AfflictionType), parameter);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool IsReached(IBaseAffixEventReport report)
        {
            if (report == null)
                throw new ArgumentNullException("report");

            // Unlike the enemy variant, this works with any report type, because every report
            // exposes a player.
            return IsCharacterAfflicted(report.Player, Affliction);
        }
    }
}

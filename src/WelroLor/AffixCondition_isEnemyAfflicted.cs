/*
 * Condition that passes when the enemy carried by the event report has the configured affliction.
 * The affliction is set by name through SetParameter. Only reports that carry an enemy are
 * accepted.
 */
namespace WelroLor
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Reports always when target is afflicted with parameter affliction
    /// </summary>
    public sealed class AffixCondition_isEnemyAfflicted : AffixCondition_isCharacterAfflicted
    {
        public AfflictionType Affliction;

        public override bool SetParameter(string parameter)
        {
            try
            {
                // Enum.Parse here is case-sensitive and also accepts numeric strings. A bad name
                // leaves Affliction unchanged and returns false.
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

            bool isReached = false;
            IAffixEventReportWithEnemy enemyReport = report as IAffixEventReportWithEnemy;
            // A report without an enemy, such as AffixEventReport_Base, throws instead of failing
            // the condition.
            if (enemyReport == null)
            {
                throw new ArgumentException("report is not a IAffixEventReportWithEnemy! " + report.GetType());
            }

            isReached = IsCharacterAfflicted(enemyReport.Enemy, Affliction);

            return isReached;
        }
    }
}

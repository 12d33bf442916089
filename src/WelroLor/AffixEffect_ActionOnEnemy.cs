/*
 * Effect that runs a character action from the player but aims it at the enemy in the event
 * report. Initialize works out once whether the action's form is a target form or a zone form.
 * StartAffixEffect records the enemy and the player. The overridden StartAction then points the
 * form at that enemy before the base class starts the action. Reports without an enemy are
 * rejected with an exception.
 */
namespace WelroLor
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Spawn an action focused on player's enemy
    /// When the report is with enemy, the given action is focused on it
    /// </summary>
    public class AffixEffect_ActionOnEnemy : AffixEffect_ActionOnCharacter
    {
        /// <summary>
        /// Unknown covers any other form; such actions start without being aimed.
        /// </summary>
        private enum FormType
        {
            Unknown,
            Target,
            Zone
        }

        private FormType m_formType;
        private Targetable m_focusedTarget;
        private GameCharacter m_player;

        /// <summary>
        /// Part of the player lifecycle
        /// </summary>
        public override void Initialize()
        {
            // base.Initialize builds the action that ActionRef returns, so it must run before the
            // form is inspected.
            base.Initialize();

            //	determine the type of Form
            System.Object actionForm = ActionRef.ActionForm;

            if (actionForm is TargetForm)
            {
                m_formType = FormType.Target;
            }
            else if (actionForm is ZoneEffectForm)
            {
                m_formType = FormType.Zone;
            }
            else
            {
                m_formType = FormType.Unknown;
            }
        }

        public override void StartAffixEffect(IBaseAffixEventReport report)
        {
            if (report == null)
                throw new ArgumentNullException("report");

            IAffixEventReportWithEnemy enemyReport = report as IAffixEventReportWithEnemy;
            if (enemyReport == null)
            {
                throw new ArgumentException("report is not a IAffixEventReportWithTarget! " + report.GetType());
            }

            // Both fields must be set before InitializeAndStartAction, because it calls the
            // overridden StartAction, which reads them.
            m_focusedTarget = enemyReport.Enemy.GetTargetable();
            m_player = enemyReport.Player;

            InitializeAndStartAction(enemyReport.Player);
        }

        protected override void StartAction(GameCharacter actionSource)
        {
            // Stops StartAction when StartAffixEffect has not recorded a target.
            if (null == m_focusedTarget)
                throw new System.Exception("m_focusedTarget not set!");

            //	depending on the type focus the form on the target
            FocusFormOnTarget();

            base.StartAction(actionSource);
        }

        private void FocusFormOnTarget()
        {
            System.Object actionForm = ActionRef.ActionForm;

            switch (m_formType)
            {
                case FormType.Target:
                {
                    TargetForm targetForm = (TargetForm)actionForm;
                    targetForm.SetSpecificTarget(m_focusedTarget);
                }
                break;
                case FormType.Zone:
                {
                    ZoneEffectForm zoneForm = (ZoneEffectForm)actionForm;
                    // The zone offset is the vector from the player to the enemy. A player at
                    // (0,0,0) and an enemy at (3,0,4) give an offset of (3,0,4). The form is also
                    // marked as not attached.
                    zoneForm.m_positionOffset = m_focusedTarget.transform.position - m_player.transform.position;
                    zoneForm.m_attached = false;
                }
                break;
                case FormType.Unknown:
                default:
                    return;
            }
        }
    }
}

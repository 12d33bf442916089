namespace WelroLor
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Creates an action focused on the player
    /// </summary>
    public class AffixEffect_ActionOnPlayer : AffixEffect_ActionOnCharacter
    {
        public override void StartAffixEffect(IBaseAffixEventReport report)
        {
            if (report == null)
                throw new ArgumentNullException("report");
            // The player is both the source and the focus of the action.
            InitializeAndStartAction(report.Player);
        }
    }
}

/*
 * Effect that holds a health percentage and exposes it unscaled as PowerRatio, so 50 reads as 50,
 * not 0.5. Duration and range are fixed at zero, and StartAffixEffect does nothing.
 */
namespace WelroLor
{
    using System;
    using UnityEngine;

    public class AffixEffect_RevivePlayer : BaseAffixEffect
    {
        [Range(1f, 100f)]
        public float HealthPercentage = 50f;

        public override float DurationRatio
        {
            get { return 0f; }
            set { }
        }

        public override float PowerRatio
        {
            get { return HealthPercentage; }
            set { HealthPercentage = value; }
        }

        public override float RangeRatio
        {
            get { return 0f; }
            set { }
        }

        public override void StartAffixEffect(IBaseAffixEventReport report)
        {
        }
    }
}

/*
 * Effect that raises the player's duration modifier for one affliction type each time it fires.
 * DurationPercentageGain is a percentage, and PowerRatio exposes it as a fraction.
 */
namespace WelroLor
{
    using UnityEngine;

    /// <summary>
    /// Increases the duration of the given affliction type on the player
    /// </summary>
    public class AffixEffect_IncreaseDurationOfAfflictions : BaseAffixEffect
    {
        public AfflictionType m_afflictionType = AfflictionType.Dot;

        [Range(1f, 1000f)]
        public float DurationPercentageGain = 1f;

        public override float DurationRatio
        {
            get { return 0f; }
            set {}
        }

        public override float PowerRatio
        {
            get { return DurationPercentageGain * 0.01f; }
            // Setting 0.25 stores 25, which reads back as 0.25.
            set { DurationPercentageGain = value * 100f; }
        }

        public override float RangeRatio
        {
            get { return 0f; }
            set {}
        }

        public override void StartAffixEffect(IBaseAffixEventReport report)
        {
            AfflictionDataModifiers afflictionDataModifiers = report.Player.GetAfflictionDataModifiers(m_afflictionType);
            // The gain is added rather than assigned, so it stacks on every firing: 25 percent
            // fired twice adds 0.5. The changed modifiers are written back through the setter.
            afflictionDataModifiers.Duration += DurationPercentageGain * 0.01f;
            report.Player.SetAfflictionDataModifiers(m_afflictionType, afflictionDataModifiers);
        }
    }
}

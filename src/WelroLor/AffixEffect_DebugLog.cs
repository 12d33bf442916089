/*
 * Test effect whose ratios always read 1 and ignore assigned values, and whose StartAffixEffect
 * does nothing, so triggering it has no effect.
 */
namespace WelroLor
{
    /// <summary>
    /// Used to test the affix system
    /// </summary>
    public class AffixEffect_DebugLog : BaseAffixEffect
    {
        public string AdditionalMsg = string.Empty;
        public override float DurationRatio { get { return 1f; } set {} }
        public override float PowerRatio { get { return 1f; } set { } }
        public override float RangeRatio { get { return 1f; } set { } }

        public override void StartAffixEffect(IBaseAffixEventReport report)
        {
        }
    }
}

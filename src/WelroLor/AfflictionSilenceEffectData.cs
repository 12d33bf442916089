/*
 * Configuration asset for a silence affliction. Its fetters default to the magical action type's
 * fetter value, and GenerateAffliction builds an AfflictionSilence.
 */
namespace WelroLor
{
    public sealed class AfflictionSilenceEffectData : AfflictionEffectData
    {
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent((byte)MightyActionFettersComponent.GetActionFetterByteValue(ActionEffectTypes.Magical));

        public override AfflictionType GetAfflictionType()
        {
            return AfflictionType.Silence;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData)
        {
            return new AfflictionSilence(afflictionData, this);
        }
    }
}

/*
 * Configuration asset for an immobilize affliction. Its fetters default to the movement action
 * type's fetter value, and GenerateAffliction builds an AfflictionImmobilize bound to this asset.
 */
namespace WelroLor
{
    public sealed class AfflictionImmobilizeEffectData : AfflictionEffectData 
    {
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent((byte)MightyActionFettersComponent.GetActionFetterByteValue(ActionEffectTypes.Movement));

        public override AfflictionType GetAfflictionType()
        {
            return AfflictionType.Immobilize;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData)
        {
            return new AfflictionImmobilize(afflictionData, this);
        }
    }
}

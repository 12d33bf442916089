/*
 * Applies a one-shot cooldown change to all of a character's skills. The base Start fires the
 * started watchers and cosmetics. Then a stack is added and Stop is called at once, which removes
 * it. Because the count returns to zero, the base Stop notifies the stopped watchers, clears them
 * and ends the cosmetics within the same Start call.
 */
namespace WelroLor
{
    public sealed class AfflictionCooldownModifier : SimpleAffliction<AfflictionCooldownModifierEffectData>
    {
        public AfflictionCooldownModifier(AfflictionData afflictionData, AfflictionCooldownModifierEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData)
        {
        }

        public override float GetProgress()
        {
            // Progress is fixed at 1 because the effect completes inside Start.
            return 1f;
        }

        public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, AfflictionDataModifiers afflictionDataModifiers)
        {
            base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, afflictionDataModifiers);
            character.ModifyAllSkillCooldown(m_AfflictionEffectData.m_Value, m_AfflictionEffectData.m_IsValueRelative);
            m_StackCount++;
            Stop(character);
        }

        public override void Stop(GameCharacter character)
        {
            // Decrementing first lets base.Stop see zero stacks and run its teardown.
            m_StackCount--;
            base.Stop(character);
        }
    }
}

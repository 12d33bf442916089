namespace WelroLor
{

    /// <summary>
    /// Base class of the conditions that checks certain affliction on any game char
    /// </summary>
    public abstract class AffixCondition_isCharacterAfflicted : BaseAffixCondition
    {
        /// <summary>
        /// returns true if the character is afflicted with the specific type
        /// </summary>
        protected bool IsCharacterAfflicted(GameCharacter character, AfflictionType affliction)
        {
            // The character must not be null; this does not guard against a null character.
            return character.AfflictionComponent.IsAfflicted(affliction);
        }
    }
}

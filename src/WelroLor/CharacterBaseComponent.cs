/*
 * Base for components of a BaseCharacter, keeping a typed reference to that character.
 */
namespace WelroLor
{
    public abstract class CharacterBaseComponent : CharacterComponent
    {
        public BaseCharacter character;

        public CharacterBaseComponent( BaseCharacter character ) : base( character )
        {
            this.character = character;
        }
    }
}

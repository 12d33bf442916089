/*
 * Base for components of a GameCharacter, keeping a typed reference to that character for
 * subclasses.
 */
using UnityEngine;

namespace WelroLor
{
    public abstract class CharacterGameComponent : CharacterComponent
    {
        public GameCharacter character;

        public CharacterGameComponent( GameCharacter character ) : base( character )
        {
            this.character = character;
        }
    }
}

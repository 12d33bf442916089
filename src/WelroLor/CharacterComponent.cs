/*
 * Base for character components, caching the character's GameObject and Transform once at
 * construction for subclasses.
 */
using UnityEngine;

namespace WelroLor
{
    public abstract class CharacterComponent
    {
        public GameObject gameObject;
        public Transform transform;

        public CharacterComponent( BaseCharacter character )
        {
            gameObject = character.gameObject;
            transform = character.transform;
        }
    }
}

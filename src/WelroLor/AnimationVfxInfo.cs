/*
 * Asset that pairs a character name with that character's animation VFX data.
 */
using Rendavio;

namespace WelroLor
{
    public class AnimationVfxInfo : MightyScriptableObject
    {
        public string m_characterName;
        public AnimationVfxData m_vfx; 
	};
}

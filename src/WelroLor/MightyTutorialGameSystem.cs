/*
 * Equips only m_tutorialSkill: InitializeTutorialSkill writes it into slot 0 of the profile's
 * EquippedSkills array and sets every later slot to null, and an empty array throws on index 0.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public sealed class MightyTutorialGameSystem : MightyStoryGameSystem
    {
        [SerializeField] private SkillData m_tutorialSkill;

        public void InitializeTutorialSkill()
        {
            var equippedSkills = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.EquippedSkills;

            equippedSkills[0] = m_tutorialSkill;

            for (var i = 1; i < equippedSkills.Length; ++i)
            {
                equippedSkills[i] = null;
            }
        }
    }
}

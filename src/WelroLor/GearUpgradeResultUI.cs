/*
 * Fills two UI text fields with a gear level and an upgrade bonus through fixed format strings;
 * SetLevel is the only entry point and needs both Text references assigned in the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    [Obsolete("New UX: the popup stats and card are now updated directly")]
    public class GearUpgradeResultUI : MonoBehaviour
    {
        [SerializeField] Text m_levelText;
        [SerializeField] Text m_levelUpgradeText;

        /// <summary>
        /// For example, SetLevel(5, 2) shows "Level 5" and "+2".
        /// </summary>
        static string s_levelTextFormat = "Level {0}";
        static string s_levelUpgradeTextFormat = "+{0}";

        public void SetLevel(int currentGearLevel, int bonus)
        {
            m_levelText.text = string.Format(s_levelTextFormat, currentGearLevel);
            m_levelUpgradeText.text = string.Format(s_levelUpgradeTextFormat, bonus);
        }
    }
}

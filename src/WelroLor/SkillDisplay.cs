/*
 * Fills a skill panel from a SkillData with its icon, its level as "Lv.N" (level 3 gives "Lv.3")
 * and its formatted description. The skill menu's detail popup uses it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class SkillDisplay : MonoBehaviour
	{
		[SerializeField] private Image m_skillIcon;
		[SerializeField] private Text m_skillLevelText;
		[SerializeField] private Text m_skillDescriptionText;

		public void Refresh(SkillData skillData)
		{
			m_skillIcon.sprite = skillData.m_icon;
			m_skillLevelText.text = string.Format("Lv.{0}", skillData.m_level);
			m_skillDescriptionText.text = skillData.GetFormattedDescription();
		}
	}
}

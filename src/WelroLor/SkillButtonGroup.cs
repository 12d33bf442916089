/*
 * On wake-up, builds three skill buttons from one prefab, one under each assigned area, and passes
 * per-frame updates and highlight start and stop on to each of them.
 */
using UnityEngine;

namespace WelroLor
{
	public sealed class SkillButtonGroup : Rendavio.MonoBehaviourExtended
	{
		private const int SKILL_BUTTON_COUNT = 3;

		//-- PREFABS

		[Header("UI Prefabs")]
		[SerializeField]
		private GameObject m_skillButtonPrefab;

		//-- UI ELEMENTS

		[Header("UI Elements")]
		[SerializeField]
		private RectTransform[] m_skillButtonAreas = new RectTransform[SKILL_BUTTON_COUNT];

		private SkillButton[] m_skillButtons = new SkillButton[SKILL_BUTTON_COUNT];
		public SkillButton[] SkillButtons { get => m_skillButtons; }

		void Awake()
		{
			for (int i = 0; i < m_skillButtons.Length; i++)
			{
				// m_skillButtonAreas must hold at least three areas and the prefab must carry a
				// SkillButton. Parenting with worldPositionStays false makes the button take on
				// the area's layout.
				GameObject lSkillButtonGo = GameObject.Instantiate(m_skillButtonPrefab);
				lSkillButtonGo.transform.SetParent(m_skillButtonAreas[i], false);
				m_skillButtons[i] = lSkillButtonGo.GetComponent<SkillButton>();
			}
		}

		public override void ManualUpdate()
		{
			for (int i = 0; i < m_skillButtons.Length; i++)
			{
				m_skillButtons[i].ManualUpdate();
			}
		}

		public void StartHighlight()
		{
			for (int i = 0; i < m_skillButtons.Length; i++)
			{
				m_skillButtons[i].StartHighlight();
			}
		}

		public void StopHighlight()
		{
			for (int i = 0; i < m_skillButtons.Length; i++)
			{
				m_skillButtons[i].StopHighlight();
			}
		}
	}
}

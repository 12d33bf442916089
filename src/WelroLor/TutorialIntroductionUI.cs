/*
 * Drives a tutorial intro panel through its CanvasGroup. Showing makes it visible and enabling
 * lets it catch input; these are separate calls, and hiding undoes both.
 */
using UnityEngine;

namespace WelroLor
{
	[UnityEngine.RequireComponent(typeof(UnityEngine.CanvasGroup))]
	public sealed class TutorialIntroductionUI : Rendavio.MonoBehaviourExtended
	{
		[System.NonSerialized]
		private CanvasGroup m_CanvasGroup;

		void Awake()
		{
			m_CanvasGroup = GetComponent<CanvasGroup>();
		}

		public void ShowIntroduction()
		{
			m_CanvasGroup.alpha = 1;
		}

		public void EnableIntroduction()
		{
			m_CanvasGroup.blocksRaycasts = true;
		}

		public void HideIntroduction()
		{
			m_CanvasGroup.blocksRaycasts = false;
			m_CanvasGroup.alpha = 0;
		}
	}
}

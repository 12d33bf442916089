/*
 * Switches between a "pick a summon" view and a summon details view, depending on whether
 * MenuStoryQuest currently returns summon data. It does this by swapping the alphas of two
 * CanvasGroups.
 */
using UnityEngine;
using Rendavio;
using UnityEngine.UI;

namespace WelroLor
{
	public class MenuStoryQuestSummonButton : MonoBehaviourExtended
	{
		[SerializeField]
		protected CanvasGroup m_PickSummonElements;
		[SerializeField]
		protected CanvasGroup m_SummonPickedElements;

		[SerializeField]
		protected Text m_SummonLevelLabel;
		[SerializeField]
		protected Text m_SummonNameLabel;
		[SerializeField]
		protected Text m_SummonMetascoreLabel;
		[SerializeField]
		protected Image m_SummonIcon;


		void Awake()
		{			
		}

		public void Refresh()
		{
			var menuStoryQuest = SingletonMonoBehaviour<MenuStoryQuest>.Instance;
			var summonData = menuStoryQuest.GetSummonData();
			// Only alpha changes here, so the hidden group's raycast blocking stays as it was set
			// in the scene.
			if (summonData == null)
			{
				m_PickSummonElements.alpha = 1;
				m_SummonPickedElements.alpha = 0;
			}
			else
			{
				m_PickSummonElements.alpha = 0;
				m_SummonPickedElements.alpha = 1;

				// Rich-text size tags render "LVL" small and the level number large in the same
				// label.
				m_SummonLevelLabel.text   = string.Format( "<size=50>LVL</size><size=100>{0:G}</size>", summonData.SummonLevel );
				m_SummonNameLabel.text    = summonData.SummonName;
				// Invariant culture with F0 rounds to a whole number with no separators; e.g.
				// 1234.6 becomes "1235".
				m_SummonMetascoreLabel.text = string.Format( System.Globalization.CultureInfo.InvariantCulture, "{0:F0}", summonData.GetMetascore() ); 
			}
		}

	}

}

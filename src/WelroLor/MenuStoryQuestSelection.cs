/*
 * Binds each story quest button to the castle data and difficulty currently held by the
 * MenuStoryQuest singleton, using the button's position in the list as its quest index.
 */
using UnityEngine;
using Rendavio;
using UnityEngine.UI;

namespace WelroLor
{
	public class MenuStoryQuestSelection : MenuQuestSelection<MenuStoryQuestButton> 
	{		
		protected override void InitializeQuestButton(MenuStoryQuestButton questButton, int questButtonIndex)
		{
			MenuStoryQuest menuStoryQuest = SingletonMonoBehaviour<MenuStoryQuest>.Instance;
			questButton.Initialize(this, menuStoryQuest.m_castleData, questButtonIndex, menuStoryQuest.m_castleDifficulty);
		}

		public override void RefreshQuestButtons()
		{
			MenuStoryQuest menuStoryQuest = SingletonMonoBehaviour<MenuStoryQuest>.Instance;
			// Refresh reuses the same index-as-quest mapping, so button order must match the
			// castle's quest order; e.g. the third button always shows quest 2.
			for( int questButtonIndex = 0, questButtonCount = m_questButtons.Count; questButtonIndex < questButtonCount; ++questButtonIndex )
			{
				m_questButtons[questButtonIndex].Refresh( this, menuStoryQuest.m_castleData, questButtonIndex, menuStoryQuest.m_castleDifficulty );
			}
		}
	}
}

/*
 * Shows the completion state of a story quest's objective buttons and opens a tooltip with an
 * objective's description when one is pressed. Awake collects the child Buttons and their Images
 * in matching order. A Refresh overload then sets the first three buttons' sprite and tint from
 * the player profile and stores the objective list. OnObjectiveTooltipPressed later reads that
 * list by the same index. The CanvasGroup's alpha and raycast blocking give three states: hidden,
 * visible but inert, and clickable.
 */
using UnityEngine;
using Rendavio;
using System.Collections.Generic;
using UnityEngine.UI;

namespace WelroLor
{
	[RequireComponent(typeof(CanvasGroup))]
	public class MenuStoryQuestObjectives : MonoBehaviourExtended
	{
		Button[] m_ObjectiveButtons;
		public Button[] ObjectiveButtons { get { return m_ObjectiveButtons; } }

		Image[] m_objectiveImages;

		CanvasGroup m_ObjectivesCanvas;

		List<StoryObjective> m_objectives;

		[SerializeField]
		Sprite m_onSprite;
		[SerializeField]
		Sprite m_offSprite;
		[SerializeField]
		Color m_offColor = Color.white;

		void Awake()
		{
			m_ObjectiveButtons = GetComponentsInChildren<Button>();
			m_ObjectivesCanvas = GetComponent<CanvasGroup> ();
			// Images are kept at the same index as their buttons, so RefreshObjectiveButton can
			// address both with one index.
			m_objectiveImages = new Image[m_ObjectiveButtons.Length];
			for( int buttonIndex = 0; buttonIndex < m_ObjectiveButtons.Length; ++buttonIndex)
			{
				m_objectiveImages[buttonIndex] = m_ObjectiveButtons[buttonIndex].gameObject.GetComponent<Image>();	
			}
		}

		public void HideButtons()
		{
			m_ObjectivesCanvas.alpha = 0.0f;
			m_ObjectivesCanvas.blocksRaycasts = false;
		}

		/// <summary>
		/// Keeps the objectives visible but stops them from receiving clicks.
		/// </summary>
		public void DisableButtons()
		{
			m_ObjectivesCanvas.alpha = 1.0f;
			m_ObjectivesCanvas.blocksRaycasts = false;
		}

		public void EnableButtons()
		{
			m_ObjectivesCanvas.alpha = 1.0f;
			m_ObjectivesCanvas.blocksRaycasts = true;
		}

		/// <summary>
		/// Hides the panel when questIndex is past the end of the castle's quest list or global
		/// data is not yet created. It also hides it when the quest is still locked. The loop count
		/// is fixed at 3, so at least three child buttons are needed or RefreshObjectiveButton
		/// throws.
		/// </summary>
		public void Refresh( CastleData castleData, int questIndex, StoryCastleDifficulty difficulty )
		{
			if( questIndex >= castleData.Quests.Count || !MightyGlobalData.IsCreated() )
			{
				HideButtons();
				return;
			}
				
			string castleId = castleData.Guid;
			MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
			if( playerProfile.IsStoryQuestUnlocked(castleId, difficulty,questIndex) )
			{
				EnableButtons();
				for ( int objectiveIndex = 0, objectiveCount = 3; objectiveIndex < objectiveCount; ++objectiveIndex ) 
				{
					bool isCompleted = playerProfile.IsStoryQuestObjectiveUnlocked( castleId, difficulty, questIndex, objectiveIndex );
					RefreshObjectiveButton( objectiveIndex, isCompleted );
				}

				// The objective list is only replaced in the unlocked branch, so a hidden panel
				// keeps the previous quest's list.
				m_objectives = castleData.Quests[questIndex].DungeonObjectives;
			}
			else
			{
				HideButtons();
			}
		}

		/// <summary>
		/// Unlike the other overload, this one does not check whether the quest is unlocked and
		/// never calls EnableButtons, so the canvas keeps whatever visibility it had.
		/// </summary>
		public void Refresh( string castleId, byte questIndex, StoryCastleDifficulty difficulty, List<StoryObjective> objectives )
		{
			if( questIndex < 0 || !MightyGlobalData.IsCreated() )
			{
				HideButtons();
				return;
			}

			MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
			for ( int objectiveIndex = 0, objectiveCount = 3; objectiveIndex < objectiveCount; ++objectiveIndex ) 
			{
				bool isCompleted = playerProfile.IsStoryQuestObjectiveUnlocked( castleId, difficulty, questIndex, objectiveIndex );
				RefreshObjectiveButton( objectiveIndex, isCompleted );
			}
				
			m_objectives = objectives;

		}

		public void RefreshObjectiveButton( int buttonIndex, bool isCompleted )
		{
			if( buttonIndex < 0 || buttonIndex >= m_ObjectiveButtons.Length )
			{
				throw new System.Exception( "No button for index " + buttonIndex );
			}

			// A completed objective gets the on sprite at full white; otherwise it gets the off
			// sprite tinted with m_offColor.
			Sprite theSprite = isCompleted ? m_onSprite : m_offSprite ;
			Color theColor = isCompleted ? Color.white : m_offColor;;
			m_objectiveImages[buttonIndex].sprite = theSprite;
			m_objectiveImages[buttonIndex].color = theColor;
			m_objectiveImages[buttonIndex].raycastTarget = true;
		}
			
		/// <summary>
		/// objectiveIndex indexes both the stored objectives and the buttons, so a Refresh that
		/// stored a list must have run first.
		/// </summary>
		public void OnObjectiveTooltipPressed( int objectiveIndex )
		{			
			MightyMenuSystem.Instance.SharedAudio.PlayButtonReleased();
			string description = m_objectives[objectiveIndex].m_storyDescription;
			Button objectiveButton = ObjectiveButtons[objectiveIndex];
			MightyMenuSystem.Instance.ShowTooltip(description, objectiveButton.transform.position);

		}		
	}
}

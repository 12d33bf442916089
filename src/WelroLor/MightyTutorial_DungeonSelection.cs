/*
 * A scripted tutorial for the dungeon-selection flow, run by a private state machine. The machine
 * steps from waiting for the menu system, to the footer Quest button, the Campaign button, a story
 * castle, a quest button and the briefing Play button, and then completes. At each guided step,
 * entering the state does four things: it puts the shared tutorial button over the real control,
 * activates it, subscribes a click handler and disables menu inputs. Leaving the state undoes this
 * in reverse and usually sends a tracking event. The click handler then forwards the click to the
 * real control and moves to the next state.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// Primary tutorial that is ready only after the MightyMenuSystem singleton exists; the step
	/// logic lives in the nested TutorialFSM.
	/// </summary>
	public sealed class MightyTutorial_DungeonSelection : MightyTutorial
	{
		public MightyTutorial_DungeonSelection( MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting ) : base( managerReference, shouldSkipSceneInitilizationWaiting ) { }


		//! Inherited from MightyTutorial
		public override bool IsPrimaryTutorial()
		{
			// Marks this as a primary tutorial, which matches the TutorialPrimary value used for
			// its id.
			return true;
		}


		//! Inherited from MightyTutorial
		public override bool IsTutorialReady()
		{
			// The FSM reads MightyMenuSystem.Instance in almost every state, so the tutorial
			// cannot run before that singleton is created.
			return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated();
		}


		//! Inherited from MightyTutorial
		public override int GetTutorialId()
		{
			// The id comes from the TutorialPrimary enum value, cast to int.
			return (int)TutorialPrimary.DungeonSelection;
		}


		//! Inherited from MightyTutorial
		protected override FlexibleFSM CreateFSM( bool shouldSkipSceneInitilizationWaiting )
		{
			// The flag passes through unchanged so the FSM can choose its initial state.
			return new TutorialFSM( this, shouldSkipSceneInitilizationWaiting );
		}


		//! Internal implementation of the tutorial step management
		sealed class TutorialFSM : FlexibleFSM
		{


#region FSM methods


			//! Constructor
			public TutorialFSM( MightyTutorial_DungeonSelection tutorialRef, bool shouldSkipSceneInitilizationWaiting ) : base()
			{
				m_tutorialRef = tutorialRef;

				// Build states
				CreateStatesFromEnum( typeof( TutorialState ) );

				// Skipping the scene wait starts straight at the auto-complete check, without
				// waiting for the menu system's initialization callback.
				if( shouldSkipSceneInitilizationWaiting )
				{
					InitialState = (int)TutorialState.LookForAutoComplete;
				}
				else
				{
					InitialState = (int)TutorialState.WaitMenuSystemInitialization;
				}
			}


			/// <summary>
			/// Each state's handlers are named after its TutorialState value with an OnEnter,
			/// OnLeave or OnUpdate prefix.
			/// </summary>
			void OnEnterWaitMenuSystemInitialization()
			{
				// Setup event callback for detecting the menu system is initialized
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.RegisterConsumableCallback( OnMenuSystemInitialized );
			}


			/// <summary>
			/// Fired once through the watcher's consumable callback and moves on to the
			/// auto-complete check.
			/// </summary>
			void OnMenuSystemInitialized()
			{
				State = (int)TutorialState.LookForAutoComplete;
			}


			/// <summary>
			/// Chooses between jumping straight to completion and starting the first guided step.
			/// </summary>
			void OnEnterLookForAutoComplete()
			{
				if( m_tutorialRef.ShouldAutoCompleteTutorial() )
				{
					// Jump to closing step
					State = (int)TutorialState.TutorialCompleted;
				}
				else
				{
					// Continue
					State = (int)TutorialState.OpenQuestMenu;
				}
			}


			void OnEnterOpenQuestMenu()
			{
				MightyMenuSystem menuSystemInstance = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

				// The tutorial button covers the real footer Quest button, so the player's tap
				// reaches OnFooterQuestButtonPressed instead.
				tutorialButton.Attach( menuSystemInstance.FooterButtonReferences.QuestButton.transform );
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener( OnFooterQuestButtonPressed );

				// Inputs are disabled so the player can only interact through the tutorial button;
				// every OnLeave handler re-enables them.
				menuSystemInstance.DisableInputs();
			}


			/// <summary>
			/// Undoes OnEnterOpenQuestMenu step by step, and also removes the listener so a later
			/// step does not fire this handler.
			/// </summary>
			void OnLeaveOpenQuestMenu()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener( OnFooterQuestButtonPressed );

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}


			// Player pressed the button to open the Quest menu
			void OnFooterQuestButtonPressed()
			{
				// The real button's onClick is invoked by hand because the tutorial button took
				// the tap; the state then changes, which runs OnLeaveOpenQuestMenu.
				MightyMenuSystem menuSystemInstance = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				menuSystemInstance.FooterButtonReferences.QuestButton.onClick.Invoke();

				State = (int)TutorialState.OpenCampaignMenu;
			}


			void OnEnterOpenCampaignMenu()
			{
				MightyMenuSystem menuSystemInstance = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

				tutorialButton.Attach( menuSystemInstance.CampaignButton.transform );
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener( OnCampaignButtonPressed );

				menuSystemInstance.DisableInputs();
			}


			void OnLeaveOpenCampaignMenu()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener( OnCampaignButtonPressed );

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
				// The tracking event is sent on leave, so it fires when the step is left for any
				// reason, not only after a click.
				MightyTutorialTracking.SendTutorialEvent( MightyTutorialTracking.TutorialStep.SelectCampaignMenu, MightyTutorialTracking.TutorialStepType.Forced );
			}


			// Player pressed the button to open the Campaign menu
			void OnCampaignButtonPressed()
			{
				MightyMenuSystem menuSystemInstance = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				menuSystemInstance.CampaignButton.onClick.Invoke();

				// The campaign menu may not be visible yet, so the next state waits for it instead
				// of guiding the player at once.
				State = (int)TutorialState.WaitCampaignMenuAppearance;
			}


			/// <summary>
			/// The callback only sets a flag, and OnUpdateWaitCampaignMenuAppearance turns that
			/// flag into a state change.
			/// </summary>
			void OnEnterWaitCampaignMenuAppearance()
			{
				MightyMenuSystem menuSystemInstance = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				menuSystemInstance.TutorialWatcherComponent.RegisterConsumableCallback( OnCampaignMenuAppeared );
				menuSystemInstance.DisableInputs();
			}


			void OnUpdateWaitCampaignMenuAppearance()
			{
				// The flag is set only by OnCampaignMenuAppeared and is not cleared here.
				if( m_waitCampaignMenuAppearanceTriggered )
				{
					State = (int)TutorialState.SelectDungeon;
				}
			}


			void OnLeaveWaitCampaignMenuAppearance()
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}


			void OnCampaignMenuAppeared()
			{
				m_waitCampaignMenuAppearanceTriggered = true;
			}


			void OnEnterSelectDungeon()
			{
				MightyMenuSystem menuSystemInstance = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// CastleIndex from the tutorial data picks which entry of m_storyCastles the
				// player is guided to; the same index is read again when the button is pressed.
				int storyCastleIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_DungeonSelection.CastleIndex;

				// The root of the footer Quest button's hierarchy serves as the mask parent for
				// the 3D-anchored tutorial button.
				Transform tutorialMask = menuSystemInstance.FooterButtonReferences.QuestButton.transform.root;

				Vector2 cornerMin, cornerMax;
				// The castle is a 3D object, so its 2D bounds are read as two corners and passed
				// to AttachTo3D rather than Attach.
				menuSystemInstance.MightyMetagame.m_storyCastles[storyCastleIndex].menuCastle.GetTransform2D( out cornerMin, out cornerMax );

				tutorialButton.AttachTo3D( tutorialMask, cornerMin, cornerMax );
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener( OnDungeonButtonPressed );

				menuSystemInstance.DisableInputs();
			}


			void OnLeaveSelectDungeon()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener( OnDungeonButtonPressed );

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
				MightyTutorialTracking.SendTutorialEvent( MightyTutorialTracking.TutorialStep.SelectCastle, MightyTutorialTracking.TutorialStepType.Forced );
			}


			// Player pressed the dungeon button
			void OnDungeonButtonPressed()
			{
				MightyMenuSystem menuSystemInstance = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				menuSystemInstance.SharedAudio.PlayButtonReleased( false );

				int storyCastleIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_DungeonSelection.CastleIndex;
				// Opens quest selection for the same castle index that OnEnterSelectDungeon
				// highlighted.
				menuSystemInstance.ShowQuestSelection( menuSystemInstance.MightyMetagame.m_storyCastles[storyCastleIndex].castleData );

				State = (int)TutorialState.WaitQuestSelectionMenuAppearance;
			}


			/// <summary>
			/// Calls the appeared handler at once, so this state passes straight to SelectQuest
			/// with no waiting.
			/// </summary>
			void OnEnterWaitQuestSelectionMenuAppearance()
			{
				OnQuestSelectionMenuAppeared();
			}


			void OnLeaveWaitQuestSelectionMenuAppearance()
			{
			}


			void OnQuestSelectionMenuAppeared()
			{
				State = (int)TutorialState.SelectQuest;
			}


			void OnEnterSelectQuest()
			{
				MightyMenuSystem menuSystemInstance = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

				Transform tutorialMask = menuSystemInstance.FooterButtonReferences.QuestButton.transform.root;

				// QuestIndex picks the quest button to highlight; OnQuestButtonPressed reads the
				// same index to invoke that button.
				int questIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_DungeonSelection.QuestIndex;
				Button questButtonReference = SingletonMonoBehaviour<MenuStoryQuest>.Instance.QuestSelectionMenu.GetQuestButton( questIndex );

				RectTransform buttonRectTransform = questButtonReference.transform as RectTransform;
				// For example, a button at screen (500,300) with rect min (-80,-20) and max
				// (80,20) gives corners (420,280) and (580,320); on a 1000x600 screen these become
				// viewport corners (0.42,0.467) and (0.58,0.533).
				Vector2 buttonScreenPos = Camera.main.WorldToScreenPoint( buttonRectTransform.position );
				Vector2 cornerA = buttonScreenPos + buttonRectTransform.rect.min;
				Vector2 cornerB = buttonScreenPos + buttonRectTransform.rect.max;

				// Compute the corner rect inside the mask that will cover the button
				Vector2 cornerMin = Camera.main.ScreenToViewportPoint( new Vector2( Mathf.Min( cornerA.x, cornerB.x ), Mathf.Min( cornerA.y, cornerB.y ) ) );
				// Min and max are taken per axis so cornerMin is the lower-left corner even if the
				// rect's sign flips the order of cornerA and cornerB.
				Vector2 cornerMax = Camera.main.ScreenToViewportPoint( new Vector2( Mathf.Max( cornerA.x, cornerB.x ), Mathf.Max( cornerA.y, cornerB.y ) ) );

				tutorialButton.AttachTo3D( tutorialMask, cornerMin, cornerMax );
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener( OnQuestButtonPressed );

				menuSystemInstance.DisableInputs();
			}


			void OnLeaveSelectQuest()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener( OnQuestButtonPressed );

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
				MightyTutorialTracking.SendTutorialEvent( MightyTutorialTracking.TutorialStep.EnterDungeon1, MightyTutorialTracking.TutorialStepType.Forced );
			}


			// Player pressed the quest button
			void OnQuestButtonPressed()
			{
				int questIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_DungeonSelection.QuestIndex;
				SingletonMonoBehaviour<MenuStoryQuest>.Instance.QuestSelectionMenu.GetQuestButton( questIndex ).onClick.Invoke();

				// The state goes directly to StartQuest, which attaches to the briefing menu's
				// Play button.
				State = (int)TutorialState.StartQuest;
			}


			/// <summary>
			/// Uses the quest menu's watcher rather than the menu system's, and follows the same
			/// register, disable and re-enable pattern as the other wait states.
			/// </summary>
			void OnEnterWaitQuestBriefingMenuAppearance()
			{
				MenuStoryQuest questMenu = SingletonMonoBehaviour<MenuStoryQuest>.Instance;
				questMenu.TutorialWatcherComponent.RegisterConsumableCallback( OnQuestBriefingMenuAppeared );
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
			}


			void OnLeaveWaitQuestBriefingMenuAppearance()
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}


			void OnQuestBriefingMenuAppeared()
			{
				State = (int)TutorialState.StartQuest;
			}


			void OnEnterStartQuest()
			{
				MenuStoryQuest questMenu = SingletonMonoBehaviour<MenuStoryQuest>.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

				// Attach works on a UI transform here, unlike the castle and quest steps, which
				// use AttachTo3D with viewport corners.
				tutorialButton.Attach( questMenu.QuestBriefingMenu.PlayButton.transform );
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener( OnStartQuestButtonPressed );

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
			}


			void OnLeaveStartQuest()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener( OnStartQuestButtonPressed );

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
				MightyTutorialTracking.SendTutorialEvent( MightyTutorialTracking.TutorialStep.Dungeon1Start, MightyTutorialTracking.TutorialStepType.Forced );
			}


			void OnStartQuestButtonPressed()
			{
				// Starts the quest through the real Play button first, then finishes the tutorial.
				SingletonMonoBehaviour<MenuStoryQuest>.Instance.QuestBriefingMenu.PlayButton.onClick.Invoke();
				State = (int)TutorialState.TutorialCompleted;
			}


			void OnEnterTutorialCompleted()
			{
				// Hands completion back to the owning tutorial so the manager can record it.
				m_tutorialRef.CompleteTutorial();
			}


#endregion FSM methods


			//! References
			MightyTutorial_DungeonSelection m_tutorialRef;

			//! Depending of the case that initialized the tutorial, we'll need to check if the menu appeared or not
			bool m_waitCampaignMenuAppearanceTriggered;
		}


#region Helper methods


		//! Helper method to know if the tutorial should be automatically completed
		bool ShouldAutoCompleteTutorial()
		{
			// Read only by the LookForAutoComplete state to choose between skipping to completion
			// and starting the guided steps.
			return true;
		}


#endregion Helper methods


		//! Inner state machine states
		private enum TutorialState
		{
			/// <summary>
			/// Values are cast to int as FSM state ids, starting at zero; reordering the members
			/// changes every state number.
			/// </summary>
			WaitMenuSystemInitialization = 0,
			LookForAutoComplete,
			OpenQuestMenu,
			OpenCampaignMenu,
			WaitCampaignMenuAppearance,
			SelectDungeon,
			WaitQuestSelectionMenuAppearance,
			SelectQuest,
			WaitQuestBriefingMenuAppearance,
			StartQuest,
			TutorialCompleted
		}
	}
}

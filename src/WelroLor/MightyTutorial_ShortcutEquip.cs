/*
 * Secondary tutorial that, after the menu system is ready, follows the drop-opening screen and
 * guides the player to equip the first gear card it shows. The nested TutorialFSM waits for the
 * menu system, then for drop opening to finish its start initialization. It completes at once if
 * the drop-opening object is inactive. Otherwise it waits while the player opens the chest freely,
 * then highlights the first card and then the equip button of the gear details popup. Each
 * highlight state pairs an OnEnter that attaches the tutorial button, adds a listener and disables
 * inputs with an OnLeave that undoes them.
 */
using Rendavio;

using UnityEngine;
using UnityEngine.Events;

namespace WelroLor
{
	public sealed class MightyTutorial_ShortcutEquip : MightyTutorial
	{
		private enum TutorialState
		{
			WaitMenuSystemInitialization,
			WaitDropOpeningInitialization,
			OpenChest,
			WaitGearDropsAppearance,
			SelectGearDrop,
			EquipGear,
			TutorialCompleted
		}
	
		public MightyTutorial_ShortcutEquip(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting) : base(managerReference, shouldSkipSceneInitilizationWaiting)
		{

		}

		public override bool IsPrimaryTutorial()
		{
			return false;
		}
		
		public override bool IsTutorialReady()
		{
			return false;
		}
		
		public override int GetTutorialId()
		{
			return (int)TutorialSecondary.ShortcutEquip;
		}
		
		protected override FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting)
		{
			return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
		}
		
		private sealed class TutorialFSM : FlexibleFSM
		{
			private MightyTutorial_ShortcutEquip m_tutorialRef;

			public TutorialFSM(MightyTutorial_ShortcutEquip tutorialRef, bool shouldSkipSceneInitilizationWaiting)
			{
				m_tutorialRef = tutorialRef;
			
				CreateStatesFromEnum(typeof(TutorialState));
				// Unlike the gacha tutorial, the skip flag is ignored and the machine always
				// starts by waiting for the menu system.
				InitialState = (int)TutorialState.WaitMenuSystemInitialization;
			}
			
			private void OnEnterWaitMenuSystemInitialization()
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
			}
			
			private void OnMenuSystemInitialized()
			{
				State = (int)TutorialState.WaitDropOpeningInitialization;
			}
			
			private void OnEnterWaitDropOpeningInitialization()
			{
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
				// If initialization has already run, the handler is called directly instead of
				// waiting on a watcher callback.
				if(dropOpening.IsStartInitializationDone())
				{
					OnDropOpeningInitialized();
				}
				else
				{
					dropOpening.TutorialWatcherComponent.RegisterConsumableCallback(OnDropOpeningInitialized);
				}
			}
			
			private void OnDropOpeningInitialized()
			{
				if(!SingletonMonoBehaviour<MightyDropOpening>.Instance.gameObject.activeSelf)
				{
					// There is no loot to open, tutorial is already over
					State = (int)TutorialState.TutorialCompleted;
				}
				else
				{
					// Let the player continue opening the loot
					State = (int)TutorialState.OpenChest;
				}
			}

			private void OnEnterOpenChest()
			{
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
				// No highlight or input lock here: the player opens the chest themselves, and the
				// watcher's one-shot callback advances the flow.
				dropOpening.TutorialWatcherComponent.RegisterConsumableCallback(OnChestOpened);
			}
			
			private void OnChestOpened()
			{
				State = (int)TutorialState.WaitGearDropsAppearance;
			}

			private void OnEnterWaitGearDropsAppearance()
			{
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
				dropOpening.TutorialWatcherComponent.RegisterConsumableCallback(OnGearDropsAppeared);
				// Inputs stay locked from the chest opening until the gear cards have appeared and
				// the card highlight takes over.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
			}
			
			private void OnLeaveWaitGearDropsAppearance()
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}
			
			private void OnGearDropsAppeared()
			{
				State = (int)TutorialState.SelectGearDrop;
			}
			
			private void OnEnterSelectGearDrop()
			{
				MightyCard gearDrop = FindGearDrop();
			
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(gearDrop.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnGearDropButtonPressed);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
			}
			
			private void OnLeaveSelectGearDrop()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnGearDropButtonPressed);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}
			
			private void OnGearDropButtonPressed()
			{
				// Resolves the card again at click time and forwards the press to its real button,
				// which is expected to bring up GearDetailsPopup for the next state.
				MightyCard gearDrop = FindGearDrop();
				gearDrop.Button.onClick.Invoke();
				
				State = (int)TutorialState.EquipGear;
			}

			private MightyCard FindGearDrop()
			{
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
				return dropOpening.MightyCardButtons[0]; // Always first card
			}
			
			private void OnEnterEquipGear()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// Targets the equip button of the GearDetailsPopup singleton, so that popup must
				// already exist when this state is entered.
				tutorialButton.Attach(GearDetailsPopup.Instance.EquipButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnEquipButtonPressed);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
			}
			
			private void OnLeaveEquipGear()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnEquipButtonPressed);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}
			
			private void OnEquipButtonPressed()
			{
				// Performs the real equip action before marking the tutorial complete.
				GearDetailsPopup.Instance.EquipButton.onClick.Invoke();
				
				State = (int)TutorialState.TutorialCompleted;
			}
			
			private void OnEnterTutorialCompleted()
			{
				m_tutorialRef.CompleteTutorial();
			}
		}
	}
}

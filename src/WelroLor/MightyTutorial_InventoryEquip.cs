/*
 * Runs the inventory-equip tutorial, a primary tutorial that guides the player from the campaign
 * button through the hero page and equipment page to equipping a weapon, with each step a state of
 * a private FlexibleFSM subclass. From the hero step on, each step attaches the shared tutorial
 * button over one real UI button and disables menu inputs. A click on it forwards the click by
 * invoking that button's onClick before assigning the next State. The matching leave handler
 * detaches the button, re-enables inputs and sends a Forced tracking event for the step.
 * ShouldAutoCompleteTutorial is checked on entry and again when the campaign button is pressed;
 * when it holds, the tutorial completes and the bypassed steps are reported as Silent events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rendavio;

namespace WelroLor {
	public sealed class MightyTutorial_InventoryEquip : MightyTutorial {
		public MightyTutorial_InventoryEquip(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting)
		: base(managerReference, shouldSkipSceneInitilizationWaiting) {
			// Do nothing
		}

		public override bool IsPrimaryTutorial() {
			return true;
		}

		public override bool IsTutorialReady() {
			// Readiness depends only on the MightyMenuSystem singleton existing, and every state
			// handler reads its Instance without checking it.
			return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated();
		}

		public override int GetTutorialId() {
			return (int)TutorialPrimary.InventoryEquip;
		}

		protected override FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting) {
			return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
		}

		// Helper functions
		private bool ShouldAutoCompleteTutorial() {
			// Decides from the player's equipped gear: the result is true as soon as any checked
			// slot holds gear whose IsUpgradeable returns true.
			MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			List<Gear> gearCollection = profile.Stash.StashedGear;

			// Slots 1 through 8 are checked, since i starts at 1 and stops before 9, so slot value
			// 0 is never looked at. For example, if only the slot-3 gear is upgradeable, slots 1
			// and 2 are checked, true is returned at i = 3, and slots 4 to 8 are skipped; false
			// comes back only when none of the eight qualifies.
			for(int i = 1, count = 9; i < count; i++) {
				GearSlot gearSlot = (GearSlot)i;
				Gear gearEquipped = profile.Stash.GetEquippedGear(gearSlot);

				if(gearEquipped.IsUpgradeable()) {
					return true;
				}
			}

			return false;
		}
		
		// State machine for the tutorial
		// Each state represents specific step in the tutorial with relevant focus and logic
		private sealed class TutorialFSM : FlexibleFSM {
			// State
			private enum TutorialState {
				WaitMenuSystemInitialization,
				LookForAutoComplete,
				TryEnterCampaignMenu,
				OpenHeroMenu,
				OpenEquipmentMenu,
				OpenWeaponMenu,
				WaitWeaponMenuAppearance,
				SelectWeapon,
				EquipWeapon,
				TutorialCompleted
			}

			// Variables
			private MightyTutorial_InventoryEquip m_tutorialRef;

			// Functions
			public TutorialFSM(MightyTutorial_InventoryEquip tutorialRef, bool shouldSkipSceneInitilizationWaiting) {
				// The reference lets state handlers reach the tutorial manager, its data and
				// button, and call CompleteTutorial and ShouldAutoCompleteTutorial on the owning
				// tutorial.
				m_tutorialRef = tutorialRef;

				// Set up states
				CreateStatesFromEnum(typeof(TutorialState));

				// Set initial state
				if(shouldSkipSceneInitilizationWaiting) {
					// With the skip flag set, the machine starts at LookForAutoComplete and the
					// menu-system wait is bypassed.
					InitialState = (int)TutorialState.LookForAutoComplete;
				} else {
					InitialState = (int)TutorialState.WaitMenuSystemInitialization;
				}
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 1 - Wait Menu System Initialization
			private void OnEnterWaitMenuSystemInitialization() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				// The menu system's watcher later calls OnMenuSystemInitialized, which moves on to
				// the auto-complete check.
				menuSystem.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
			}

			private void OnMenuSystemInitialized() {
				State = (int)TutorialState.LookForAutoComplete;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 2 - Check if required equipment exists

			private void OnEnterLookForAutoComplete() {
				// Check if tutorial condition is met
				if(m_tutorialRef.ShouldAutoCompleteTutorial()) {
					// Auto complete tutorial and skip to the end
					State = (int)TutorialState.TutorialCompleted;
				} else {
					// Move to open campaign state
					State = (int)TutorialState.TryEnterCampaignMenu;
				}
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 3 - Open Campaign Menu

			private void OnEnterTryEnterCampaignMenu() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

				// Attach tutorial button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// Unlike the later steps, this one disables no inputs and hides the tutorial
				// button right after activating it. OnLeaveTryEnterCampaignMenu detaches it and
				// removes the listener without sending a tracking event.
				tutorialButton.Attach(menuSystem.CampaignButton.transform);
				tutorialButton.Activate();

				tutorialButton.Hide();

				// Register callback
				tutorialButton.ButtonClickedEvent.AddListener(OnCampaignButtonPressed);
			}

			private void OnLeaveTryEnterCampaignMenu() {
				// Deactivate and remove button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnCampaignButtonPressed);
			}

			private void OnCampaignButtonPressed() {
				// Auto play the current tutorial
				if(m_tutorialRef.ShouldAutoCompleteTutorial()) {
					// The condition is checked again at press time. When it holds, the five equip
					// steps being bypassed are reported as Silent in the order the guided path
					// reports them as Forced (hero, gear, slot, item, equip), followed by a Forced
					// SelectCampaignMenu event.
					MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GearEquipTutorialTapHero, MightyTutorialTracking.TutorialStepType.Silent);
					MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GearEquipTutorialTapGear, MightyTutorialTracking.TutorialStepType.Silent);
					MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GearEquipTutorialTapSlot, MightyTutorialTracking.TutorialStepType.Silent);
					MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GearEquipTutorialTapItem, MightyTutorialTracking.TutorialStepType.Silent);
					MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GearEquipTutorialTapEquip, MightyTutorialTracking.TutorialStepType.Silent);

					MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SelectCampaignMenu, MightyTutorialTracking.TutorialStepType.Forced);

					
					// The real campaign button's click is forwarded and the tutorial completes. In
					// the other branch no click is forwarded, and the machine moves on to the hero
					// step.
					SingletonMonoBehaviour<MightyMenuSystem>.Instance.CampaignButton.onClick.Invoke();
					State = (int)TutorialState.TutorialCompleted;
				} else {
					State = (int)TutorialState.OpenHeroMenu;
				}
			}
			
			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 4 - Open Hero Menu from Footer

			private void OnEnterOpenHeroMenu() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				
				// Attach tutorial button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// The footer's hero button gets the tutorial button, and a click on it is handled
				// by OnFooterHeroButtonPressed.
				tutorialButton.Attach(menuSystem.FooterButtonReferences.HeroButton.transform);
				tutorialButton.Activate();

				// Register callback
				tutorialButton.ButtonClickedEvent.AddListener(OnFooterHeroButtonPressed);

				// Attach contextual message
				MightyTutorialContextualMessage contextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;
				// The message text comes from the Primary_InventoryEquip entry of the tutorial
				// data. Show is called with 0.0f, and OnLeaveOpenHeroMenu hides the message again.
				contextualMessage.NextMessage = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryEquip.Message_EquipNewGear;
				contextualMessage.Attach();

				// Show message right away
				contextualMessage.Show(0.0f);

				// Disable inputs before player is finished
				menuSystem.DisableInputs();
			}

			private void OnLeaveOpenHeroMenu() {
				// Deactivate and remove button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnFooterHeroButtonPressed);

				// Hide contextual message
				MightyTutorialContextualMessage contextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;
				contextualMessage.Hide();

				// Re-enable inputs
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();

				// The Forced event is sent only when leaving the step, after the button, message
				// and inputs have been restored.
				MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GearEquipTutorialTapHero, MightyTutorialTracking.TutorialStepType.Forced);
			}

			private void OnFooterHeroButtonPressed() {
				// Since menu inputs were disabled while the tutorial button was shown, the hero
				// button's own handlers run only through this forwarded onClick.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.HeroButton.onClick.Invoke();
				State = (int)TutorialState.OpenEquipmentMenu;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 4 - Open Equipment Menu from BigCard

			private void OnEnterOpenEquipmentMenu() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

				// Attach tutorial button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// The hero page's EquipButton is the next target, and its click is forwarded in
				// OnEquipmentButtonPressed.
				tutorialButton.Attach(menuSystem.HeroPage.EquipButton.transform);
				tutorialButton.Activate();

				// Register callback
				tutorialButton.ButtonClickedEvent.AddListener(OnEquipmentButtonPressed);

				// Disable inputs before player is finished
				menuSystem.DisableInputs();
			}

			private void OnLeaveOpenEquipmentMenu() {
				// Deactivate and remove button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnEquipmentButtonPressed);

				// Re-enable inputs
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();

				MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GearEquipTutorialTapGear, MightyTutorialTracking.TutorialStepType.Forced);
			}

			private void OnEquipmentButtonPressed() {
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.HeroPage.EquipButton.onClick.Invoke();
				State = (int)TutorialState.OpenWeaponMenu;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 5 - Open Weapon Menu

			private void OnEnterOpenWeaponMenu() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				// Attach tutorial button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// The chest button is found as the first Button among AnchorChest's children.
				// OnWeaponMenuButtonPressed repeats the same lookup, so both refer to the same
				// button as long as that hierarchy is unchanged.
				Button chestButton = SingletonMonoBehaviour<MightyMenuSystem>.Instance.HeroPage.AnchorChest
					.GetComponentInChildren<Button>();
				
				tutorialButton.Attach(chestButton.transform);
				tutorialButton.Activate();

				// Register callback
				tutorialButton.ButtonClickedEvent.AddListener(OnWeaponMenuButtonPressed);

				// Disable inputs before player is finished
				menuSystem.DisableInputs();
			}

			private void OnLeaveOpenWeaponMenu() {
				// Deactivate and remove button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnWeaponMenuButtonPressed);

				// Re-enable inputs
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();

				MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GearEquipTutorialTapSlot, MightyTutorialTracking.TutorialStepType.Forced);
			}

			private void OnWeaponMenuButtonPressed() {
				Button chestButton = SingletonMonoBehaviour<MightyMenuSystem>.Instance.HeroPage.AnchorChest
					.GetComponentInChildren<Button>();
				chestButton.onClick.Invoke();
				// Rather than attaching to the next page at once, the machine waits for the menu
				// watcher to report that the weapon menu has appeared.
				State = (int)TutorialState.WaitWeaponMenuAppearance;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 8 - Wait Equipment Menu Appearance

			private void OnEnterWaitWeaponMenuAppearance() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				// Inputs stay off until the watcher calls OnWeaponMenuAppeared, and
				// OnLeaveWaitWeaponMenuAppearance turns them back on.
				menuSystem.TutorialWatcherComponent.RegisterConsumableCallback(OnWeaponMenuAppeared);

				// Disable inputs before player is finished
				menuSystem.DisableInputs();
			}

			private void OnLeaveWaitWeaponMenuAppearance() {
				// Re-enable inputs
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}

			private void OnWeaponMenuAppeared() {
				State = (int)TutorialState.SelectWeapon;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 6 - Select Weapon in Equipment Menu

			private void OnEnterSelectWeapon() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				// WeaponIndex from the tutorial data picks the equipment-page card.
				// OnWeaponButtonPressed reads the same value, so the forwarded click lands on the
				// card that was highlighted.
				int cardIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryEquip.WeaponIndex;

				// Attach tutorial button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(menuSystem.EquipmentPage.GetCardButton(cardIndex).transform);
				tutorialButton.Activate();

				// Register callback
				tutorialButton.ButtonClickedEvent.AddListener(OnWeaponButtonPressed);

				// Disable inputs before player is finished
				menuSystem.DisableInputs();
			}

			private void OnLeaveSelectWeapon() {
				// Deactivate and remove button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnWeaponButtonPressed);

				// Re-enable inputs
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();

				MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GearEquipTutorialTapItem, MightyTutorialTracking.TutorialStepType.Forced);
			}

			private void OnWeaponButtonPressed() {
				int cardIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryEquip.WeaponIndex;
				Button cardButton = SingletonMonoBehaviour<MightyMenuSystem>.Instance.EquipmentPage.GetCardButton(cardIndex);
				cardButton.onClick.Invoke();

				State = (int)TutorialState.EquipWeapon;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 7 - Equip New Weapon

			private void OnEnterEquipWeapon() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

				// Attach tutorial button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// The final target is the Equip button in the equipment page's contextual menu.
				tutorialButton.Attach(menuSystem.EquipmentPage.ContextualMenuButtonReferences.EquipButton.transform);
				tutorialButton.Activate();

				// Register callback
				tutorialButton.ButtonClickedEvent.AddListener(OnEquipWeaponButtonPressed);

				// Disable inputs before player is finished
				menuSystem.DisableInputs();
			}

			private void OnLeaveEquipWeapon() {
				// Deactivate and remove button
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnEquipWeaponButtonPressed);

				// Re-enable inputs
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();

				// This is the last Forced event of the guided path, matching the last Silent event
				// sent when the steps are bypassed.
				MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.GearEquipTutorialTapEquip, MightyTutorialTracking.TutorialStepType.Forced);
			}

			private void OnEquipWeaponButtonPressed() {
				// The real Equip handler runs through the forwarded click before the state change,
				// and entering TutorialCompleted then calls CompleteTutorial.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EquipmentPage.ContextualMenuButtonReferences.EquipButton.onClick.Invoke();
				State = (int)TutorialState.TutorialCompleted;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 8 - Tutorial completed

			private void OnEnterTutorialCompleted() {
				// Complete tutorial
				m_tutorialRef.CompleteTutorial();
			}
		}
	}
}

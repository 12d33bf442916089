/*
 * Drives the first-dungeon rewards tutorial as a primary tutorial whose steps are the states of a
 * private FlexibleFSM subclass. Each entry handler either registers a callback with a watcher on
 * MightyMenuSystem, MightyDropOpening or the level-up popup, or hooks the shared tutorial button,
 * and that callback advances the machine by assigning State. The shown transitions run from
 * menu-system initialization to drop-opening initialization, then to opening the chest, waiting
 * for the footer, and completion. Entry handlers that disable menu inputs are paired with leave
 * handlers that enable them again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rendavio;

namespace WelroLor {
	public sealed class MightyTutorial_FirstDungeonRewards : MightyTutorial {
		public MightyTutorial_FirstDungeonRewards(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting)
		: base(managerReference, shouldSkipSceneInitilizationWaiting) {
			// Do nothing
		}

		public override bool IsPrimaryTutorial() {
			return true;
		}

		public override bool IsTutorialReady() {
			// Readiness depends only on the MightyMenuSystem singleton existing, and the state
			// handlers read its Instance without checking it.
			return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated();
		}

		public override int GetTutorialId() {
			return (int)TutorialPrimary.FirstDungeonRewards;
		}

		/// <summary>
		/// The flag is passed on; when set, this FSM skips WaitMenuSystemInitialization.
		/// </summary>
		protected override FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting) {
			return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
		}
		
		// State machine for the tutorial
		// Each state represents specific step in the tutorial with relevant focus and logic
		private sealed class TutorialFSM : FlexibleFSM {
			// State
			private enum TutorialState {
				WaitMenuSystemInitialization,
				WaitDropOpeningInitialization,
				WaitGearDropsAppearance,
				SkipGearDrops,
				WaitLevelUpAppearance,
				SkipLevelUp,
				OpenChest,
				WaitFooterAppearance,
				TutorialCompleted
			}

			// Variables
			private MightyTutorial_FirstDungeonRewards m_tutorialRef;

			// Functions
			public TutorialFSM(MightyTutorial_FirstDungeonRewards tutorialRef, bool shouldSkipSceneInitilizationWaiting) {
				// The reference lets state handlers reach the manager's tutorial button and call
				// CompleteTutorial on the owning tutorial. With the skip flag set, the machine
				// starts at WaitDropOpeningInitialization and the menu-system wait is never
				// entered.
				m_tutorialRef = tutorialRef;

				// Set up states
				CreateStatesFromEnum(typeof(TutorialState));

				// Set initial state
				InitialState = shouldSkipSceneInitilizationWaiting
					? (int)TutorialState.WaitDropOpeningInitialization
					: (int)TutorialState.WaitMenuSystemInitialization;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// SpecialReward Wait State 1 - Wait Menu System Initialization

			private void OnEnterWaitMenuSystemInitialization() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				// The menu system's watcher later calls OnMenuSystemInitialized, which moves on to
				// waiting for the drop-opening screen.
				menuSystem.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
			}

			private void OnMenuSystemInitialized() {
				State = (int)TutorialState.WaitDropOpeningInitialization;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// SpecialReward Wait State 1.5 - Wait DropOpening Initialization
			private void OnEnterWaitDropOpeningInitialization() {
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
				// When start initialization has already finished, the handler is called directly
				// and the machine advances at once instead of waiting on a watcher notification;
				// otherwise OnDropOpeningInitialized is registered with the drop-opening watcher.
				if (dropOpening.IsStartInitializationDone()) {
					OnDropOpeningInitialized();
				} else {
					dropOpening.TutorialWatcherComponent.RegisterConsumableCallback(OnDropOpeningInitialized);
				}
			}

			private void OnDropOpeningInitialized() {
				// From drop-opening initialization the machine goes straight to OpenChest, passing
				// over the gear-drop and level-up entries of the enum.
				State = (int)TutorialState.OpenChest;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// SpecialReward Wait State 2 - Wait Level up Appearance

			private void OnEnterWaitLevelUpAppearance() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				LevelUpPopup levelUpPopup = menuSystem.LevelUpPopup;
				levelUpPopup.TutorialWatcherComponent.RegisterConsumableCallback(OnLevelUpAppeared);

				// Menu inputs stay off while waiting for the popup, and
				// OnLeaveWaitLevelUpAppearance turns them back on.
				menuSystem.DisableInputs();
			}

			private void OnLeaveWaitLevelUpAppearance() {
				// Enable inputs
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}

			private void OnLevelUpAppeared() {
				State = (int)TutorialState.SkipLevelUp;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// SpecialReward State 3 - Skip level up

			private void OnEnterSkipLevelUp() {
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				LevelUpPopup levelUpPopup = menuSystem.LevelUpPopup;
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;

				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// The shared tutorial button is placed over the popup's NextButton with its click
				// routed to OnLevelUpSkipped; OnLeaveSkipLevelUp deactivates, detaches and removes
				// that listener again.
				tutorialButton.Attach(levelUpPopup.NextButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnLevelUpSkipped);

				// - Disable inputs
				menuSystem.DisableInputs();
			}

			private void OnLeaveSkipLevelUp() {
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnLevelUpSkipped);

				// Enable inputs
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}

			private void OnLevelUpSkipped() {
				// Because menu inputs are disabled during this step, the popup's own NextButton
				// handlers are run by invoking its onClick before the state changes to OpenChest.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.LevelUpPopup.NextButton.onClick.Invoke();
				State = (int)TutorialState.OpenChest;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// SpecialReward State 4 - Open Chest

			private void OnEnterOpenChest() {
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;

				// This step disables no inputs and OnLeaveOpenChest does nothing, so the chest
				// screen stays interactive until the drop-opening watcher calls OnChestOpened.
				dropOpening.TutorialWatcherComponent.RegisterConsumableCallback(OnChestOpened);
			}

			private void OnLeaveOpenChest() {
			}

			private void OnChestOpened() {
				State = (int)TutorialState.WaitFooterAppearance;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 1 - Wait Footer Appearance

			private void OnEnterWaitFooterAppearance() {
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
				dropOpening.TutorialWatcherComponent.RegisterConsumableCallback(OnFooterAppeared);

				// Inputs stay disabled until the footer appears; OnLeaveWaitFooterAppearance
				// re-enables them before completion.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
			}

			private void OnLeaveWaitFooterAppearance() {
				// Enable inputs
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}

			private void OnFooterAppeared() {
				// Entering TutorialCompleted calls CompleteTutorial on the owning tutorial.
				State = (int)TutorialState.TutorialCompleted;
			}

			// --------------------------------------------------------------------
			// STATE METHODS
			// --------------------------------------------------------------------
			// State 2 - Tutorial Completed

			private void OnEnterTutorialCompleted() {
				// Complete tutorial
				m_tutorialRef.CompleteTutorial();
			}
		}
	}
}

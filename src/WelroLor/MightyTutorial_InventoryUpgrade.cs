/*
 * Drives a primary tutorial that leads the player from the quest briefing's Play button to
 * upgrading one piece of equipped gear. A nested state machine holds one state per step. Each
 * step's enter handler pins the manager's shared tutorial button over a real UI button, adds a
 * click listener and usually blocks other menu input. The press handler forwards the click to the
 * real button and picks the next state, and the leave handler undoes the setup and often sends a
 * tracking event. A metascore check before and right after the Play press can jump straight to
 * completion.
 */
using Rendavio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Counts as a primary tutorial. It becomes ready once the first castle's story quest is done
    /// on NORMAL, and it hands all step logic to the nested TutorialFSM built in CreateFSM.
    /// </summary>
    public sealed class MightyTutorial_InventoryUpgrade : MightyTutorial
    {
        /// <summary>
        /// Values are listed in the order of the full path, and CreateStatesFromEnum turns every
        /// value into a state. A run can shortcut: LookForAutoComplete or the Play press can go
        /// straight to TutorialCompleted, and OptimizeEquipment passes itself by when no equipped
        /// piece needs it.
        /// </summary>
        private enum TutorialState
        {
            WaitMenuSystemInitialization,
            LookForAutoComplete,
            TryStartQuest,
            ShowMetascoreWarning,
            OpenEquipmentMenu,
            OptimizeEquipment,
            OpenGearSlotMenu,
            WaitGearSlotMenuAppearance,
            SelectGear,
            ShowGearInfo,
            SelectUpgradeMode,
            UpgradeGear,
            TutorialCompleted,
        }



        /// <summary>
        /// Owns the step sequence. No code here calls the OnEnter and OnLeave handlers directly,
        /// and each handler's name repeats a TutorialState name exactly, so renaming a state
        /// without its handlers breaks the pairing.
        /// </summary>
        private sealed class TutorialFSM : FlexibleFSM
        {
            /// <summary>
            /// Back reference used to reach the manager's shared TutorialButton and tutorial data,
            /// and to run the outer ShouldAutoCompleteTutorial and CompleteTutorial.
            /// </summary>
            private MightyTutorial_InventoryUpgrade m_tutorialRef;
            private GearSlot m_gearSlot;
            /// <summary>
            /// Set when OpenGearSlotMenu is entered and cleared on leave, so it is only valid while
            /// that state is active, which is when OnGearSlotMenuButtonPressed reads it.
            /// </summary>
            private Button m_gearSlotButton;



            public TutorialFSM(MightyTutorial_InventoryUpgrade tutorialRef, bool shouldSkipSceneInitilizationWaiting)
            {
                m_tutorialRef = tutorialRef;

                // States must exist before InitialState is set, since the initial value is one of
                // the enum-created states.
                CreateStatesFromEnum(typeof(TutorialState));
                InitialState = (int)TutorialState.WaitMenuSystemInitialization;
            }



            // WAIT MENU SYSTEM INITIALIZATION
            private void OnEnterWaitMenuSystemInitialization()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // Nothing else happens in this state; the machine stays parked until the menu
                // system's watcher calls OnMenuSystemInitialized.
                menuSystem.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
            }



            private void OnMenuSystemInitialized()
            {
                State = (int)TutorialState.LookForAutoComplete;
            }



            // LOOK FOR AUTO COMPLETE
            private void OnEnterLookForAutoComplete()
            {
                // Checked before anything is shown, so a player whose metascore already makes the
                // dungeon easier than Hard never sees a single highlighted button.
                if (m_tutorialRef.ShouldAutoCompleteTutorial())
                {
                    // All five steps that the full path would report one by one are sent here as
                    // Silent. Analytics then see the same step set whichever way the tutorial
                    // ends.
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.Dungeon3PressPlay, MightyTutorialTracking.TutorialStepType.Silent);
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.UpgradeTutorialUpgradeMenu, MightyTutorialTracking.TutorialStepType.Silent);
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.UpgradeTutorialSelectItem, MightyTutorialTracking.TutorialStepType.Silent);
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.UpgradeTutorialPressInfo, MightyTutorialTracking.TutorialStepType.Silent);
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.UpgradeTutorialPressUpgrade, MightyTutorialTracking.TutorialStepType.Silent);

                    State = (int)TutorialState.TutorialCompleted;
                    return;
                }

                State = (int)TutorialState.TryStartQuest;
            }



            // TRY START QUEST
            private void OnEnterTryStartQuest()
            {
                MenuStoryQuestBriefing briefingMenu = MenuStoryQuest.Instance.QuestBriefingMenu;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                // Unlike every later step, this one leaves menu input enabled and hides the button
                // after activating it. Its press handler still filters clicks itself through the
                // visibility checks below.
                tutorialButton.Attach(briefingMenu.PlayButton.transform);
                tutorialButton.Activate();
                tutorialButton.Hide();

                // The TutorialButton is one shared object across all states. Each AddListener in
                // an enter handler has a matching RemoveListener in the leave handler; without it,
                // listeners pile up and an old handler would fire on a later step's click.
                tutorialButton.ButtonClickedEvent.AddListener(OnStartQuestButtonPressed);
            }



            private void OnLeaveTryStartQuest()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate();
                tutorialButton.Detach();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnStartQuestButtonPressed);
            }



            private void OnStartQuestButtonPressed()
            {
                MenuStoryQuestBriefing briefingMenu = MenuStoryQuest.Instance.QuestBriefingMenu;

                CanvasGroup canvasGroup = briefingMenu.GetComponent<CanvasGroup>();
                // Ignores the press while the briefing menu is inactive, or while its CanvasGroup
                // exists but is non-interactable or lets raycasts through. The `canvasGroup &&`
                // test uses Unity's object-to-bool conversion, so a missing group skips the extra
                // checks.
                if (!briefingMenu.gameObject.activeInHierarchy || (canvasGroup && (!canvasGroup.interactable || !canvasGroup.blocksRaycasts)))
                {
                    return;
                }

                // Forwards the press to the real Play button first, so the quest flow starts
                // whatever the tutorial decides next.
                briefingMenu.PlayButton.onClick.Invoke();

                // Metascore is checked a second time right after Play. If it now passes, the
                // tutorial logs Dungeon3Start as Forced and ends without showing the upgrade
                // steps.
                if (m_tutorialRef.ShouldAutoCompleteTutorial())
                {
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.Dungeon3Start, MightyTutorialTracking.TutorialStepType.Forced);
                    State = (int)TutorialState.TutorialCompleted;
                    return;
                }

                // Otherwise the dungeon counts as Hard or Impossible, and the next step points at
                // the difficulty popup's upgrade button.
                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.Dungeon3PressPlay, MightyTutorialTracking.TutorialStepType.Forced);
                State = (int)TutorialState.ShowMetascoreWarning;
            }



            // SHOW METASCORE WARNING
            private void OnEnterShowMetascoreWarning()
            {
                Button upgradeButton = MenuStoryQuest.Instance.QuestBriefingMenu.Visual.QuestDifficultyPopup.ChallengingUpgradeButton;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                
                tutorialButton.Attach(upgradeButton.transform);
                tutorialButton.Activate();

                tutorialButton.ButtonClickedEvent.AddListener(OnUpgradeButtonPressed);

                // From here on, every enter handler that highlights a button also calls
                // DisableInputs, and the matching leave handler calls EnableInputs. Keep the two
                // calls paired when adding a step, or menu input stays blocked.
                MightyMenuSystem.Instance.DisableInputs();
            }



            private void OnLeaveShowMetascoreWarning()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate();
                tutorialButton.Detach();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnUpgradeButtonPressed);

                MightyMenuSystem.Instance.EnableInputs();

                // Step events in the guided path go out from leave handlers as Forced, once the
                // player has moved past the highlighted button.
                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.UpgradeTutorialUpgradeMenu, MightyTutorialTracking.TutorialStepType.Forced);
            }



            private void OnUpgradeButtonPressed()
            {
                Button upgradeButton = MenuStoryQuest.Instance.QuestBriefingMenu.Visual.QuestDifficultyPopup.ChallengingUpgradeButton;
                // The state is changed only after the real button's click has run, so the
                // equipment menu navigation is already under way when OpenEquipmentMenu attaches
                // to the hero page.
                upgradeButton.onClick.Invoke();

                State = (int)TutorialState.OpenEquipmentMenu;
            }



            // OPEN EQUIPMENT MENU
            private void OnEnterOpenEquipmentMenu()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Attach(menuSystem.HeroPage.EquipButton.transform);
                tutorialButton.Activate();

                tutorialButton.ButtonClickedEvent.AddListener(OnEquipmentButtonPressed);

                menuSystem.DisableInputs();
            }



            private void OnLeaveOpenEquipmentMenu()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate();
                tutorialButton.Detach();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnEquipmentButtonPressed);

                MightyMenuSystem.Instance.EnableInputs();
            }



            private void OnEquipmentButtonPressed()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                menuSystem.HeroPage.EquipButton.onClick.Invoke();

                State = (int)TutorialState.OptimizeEquipment;
            }



            // OPTIMIZE EQUIPMENT
            private void OnEnterOptimizeEquipment()
            {
                // Skipping sets State from inside the enter handler and returns before any
                // listener is added or input disabled, so nothing here needs undoing for this
                // state.
                if (!ShouldOptimizeEquipment())
                {
                    State = (int)TutorialState.OpenGearSlotMenu;
                    return;
                }

                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Attach(menuSystem.HeroPage.OptimizeButton.transform);
                tutorialButton.Activate();

                tutorialButton.ButtonClickedEvent.AddListener(OnOptimizeButtonPressed);

                menuSystem.DisableInputs();
            }



            private void OnLeaveOptimizeEquipment()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate();
                tutorialButton.Detach();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnOptimizeButtonPressed);

                MightyMenuSystem.Instance.EnableInputs();
            }



            private void OnOptimizeButtonPressed()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // Optimizing swaps in different gear before FindGearSlotToUpgrade runs in the next
                // state, so the slot chosen there reflects the optimized loadout.
                menuSystem.HeroPage.OptimizeButton.onClick.Invoke();

                State = (int)TutorialState.OpenGearSlotMenu;
            }



            /// <summary>
            /// Returns true as soon as any equipped piece in slots 1 to 8 is not upgradeable; false
            /// means all eight can be upgraded.
            /// </summary>
            private bool ShouldOptimizeEquipment()
            {
                MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
                List<Gear> unequippedGears = playerProfile.Stash.StashedGear;

                // We need to check if we have at least one piece not upgradeable because BeatDungeon3 already gives us all excellent gear
                int firstSlot = 1;
                int lastSlot = 9;
                // lastSlot is exclusive, so the loop casts 1 through 8 to GearSlot. IsUpgradeable
                // is called on each result with no null check, so each of those slots is expected
                // to hold gear.
                for (int slotIndex = firstSlot; slotIndex < lastSlot; slotIndex ++)
                {
                    GearSlot gearSlot = (GearSlot)slotIndex;
                    Gear equippedGear = playerProfile.Stash.GetEquippedGear(gearSlot);

                    if (!equippedGear.IsUpgradeable())
                    {
                        return true;
                    }
                }

                return false;
            }



            // OPEN GEAR SLOT MENU
            private void OnEnterOpenGearSlotMenu()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;

                // The chosen slot decides which hero-page anchor's button gets highlighted and
                // then clicked by OnGearSlotMenuButtonPressed.
                m_gearSlot = FindGearSlotToUpgrade();
                m_gearSlotButton = GetGearSlotButton(m_gearSlot);

                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Attach(m_gearSlotButton.transform);
                tutorialButton.Activate();

                tutorialButton.ButtonClickedEvent.AddListener(OnGearSlotMenuButtonPressed);

                menuSystem.DisableInputs();
            }



            private void OnLeaveOpenGearSlotMenu()
            {
                m_gearSlotButton = null;

                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate();
                tutorialButton.Detach();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnGearSlotMenuButtonPressed);

                MightyMenuSystem.Instance.EnableInputs();
            }



            private void OnGearSlotMenuButtonPressed()
            {
                // Uses the button cached on enter instead of looking it up again, so the click
                // goes to the same slot that was highlighted.
                m_gearSlotButton.onClick.Invoke();

                State = (int)TutorialState.WaitGearSlotMenuAppearance;
            }



            /// <summary>
            /// Picks the upgradeable equipped piece with the lowest Metascore across slots 1 to 8.
            /// The strict greater-than keeps the earlier slot on ties: with slot 1 at 120, slot 3
            /// at 90 and slot 5 at 90, the result is slot 3.
            /// </summary>
            private GearSlot FindGearSlotToUpgrade()
            {
                MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
                List<Gear> unequippedGears = playerProfile.Stash.StashedGear;

                int firstSlot = 1;
                int lastSlot = 9;
                Gear selectedGear = null;
                for (int slotIndex = firstSlot; slotIndex < lastSlot; slotIndex++)
                {
                    GearSlot gearSlot = (GearSlot)slotIndex;
                    Gear equippedGear = playerProfile.Stash.GetEquippedGear(gearSlot);

                    if (equippedGear.IsUpgradeable())
                    {
                        if (selectedGear == null || selectedGear.Metascore > equippedGear.Metascore)
                        {
                            selectedGear = equippedGear;
                        }
                    }
                }

                // When no slot holds upgradeable gear, selectedGear is still null here.
                return selectedGear.GearSlot;
            }



            private Button GetGearSlotButton(GearSlot gearSlot)
            {
                MenuHero heroMenu = MightyMenuSystem.Instance.HeroPage;
                GameObject gearSlotGameObject = null;
                // Each of the eight handled slots maps to one hero-page anchor, and MainHand uses
                // AnchorHandLeft. Any other value leaves gearSlotGameObject null.
                switch (gearSlot)
                {
                    case GearSlot.Helmet: gearSlotGameObject = heroMenu.AnchorHelmet; break;
                    case GearSlot.Shoulder: gearSlotGameObject = heroMenu.AnchorShoulder; break;
                    case GearSlot.Chest: gearSlotGameObject = heroMenu.AnchorChest; break;
                    case GearSlot.Gauntlets: gearSlotGameObject = heroMenu.AnchorGauntlet; break;
                    case GearSlot.Pants: gearSlotGameObject = heroMenu.AnchorPants; break;
                    case GearSlot.Boots: gearSlotGameObject = heroMenu.AnchorBoot; break;
                    case GearSlot.MainHand: gearSlotGameObject = heroMenu.AnchorHandLeft; break;
                    case GearSlot.OffHand: gearSlotGameObject = heroMenu.AnchorOffHand; break;

                    default: break;
                }

                // Takes the first Button found in the anchor's hierarchy, so each anchor should
                // carry one slot button.
                return gearSlotGameObject.GetComponentInChildren<Button>();
            }



            // WAIT GEAR SLOT MENU APPEARANCE
            private void OnEnterWaitGearSlotMenuAppearance()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // No button is highlighted while waiting; input stays blocked until the watcher
                // reports the gear slot menu and OnGearSlotMenuAppeared moves on to SelectGear.
                menuSystem.TutorialWatcherComponent.RegisterConsumableCallback(OnGearSlotMenuAppeared);

                menuSystem.DisableInputs();
            }



            private void OnLeaveWaitGearSlotMenuAppearance()
            {
                MightyMenuSystem.Instance.EnableInputs();
            }



            private void OnGearSlotMenuAppeared()
            {
                State = (int)TutorialState.SelectGear;
            }



            // SELECT GEAR
            private void OnEnterSelectGear()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // GearIndex comes from tutorial data, not from the slot chosen earlier. The press
                // handler reads the same value, so the card that is highlighted is the card that
                // gets clicked.
                int gearIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryUpgrade.GearIndex;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Attach(menuSystem.EquipmentPage.GetCardButton(gearIndex).transform);
                tutorialButton.Activate();

                tutorialButton.ButtonClickedEvent.AddListener(OnGearButtonPressed);

                menuSystem.DisableInputs();
            }



            private void OnLeaveSelectGear()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate();
                tutorialButton.Detach();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnGearButtonPressed);

                MightyMenuSystem.Instance.EnableInputs();

                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.UpgradeTutorialSelectItem, MightyTutorialTracking.TutorialStepType.Forced);
            }



            private void OnGearButtonPressed()
            {
                int gearIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryUpgrade.GearIndex;
                Button gearButton = MightyMenuSystem.Instance.EquipmentPage.GetCardButton(gearIndex);
                gearButton.onClick.Invoke();

                State = (int)TutorialState.ShowGearInfo;
            }



            // SHOW GEAR INFO
            private void OnEnterShowGearInfo()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                // The Info button belongs to the equipment page's contextual menu, which the card
                // click in the previous step is expected to have opened.
                tutorialButton.Attach(menuSystem.EquipmentPage.ContextualMenuButtonReferences.InfoButton.transform);
                tutorialButton.Activate();

                tutorialButton.ButtonClickedEvent.AddListener(OnGearInfoButtonPressed);

                menuSystem.DisableInputs();
            }



            private void OnLeaveShowGearInfo()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate();
                tutorialButton.Detach();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnGearInfoButtonPressed);

                MightyMenuSystem.Instance.EnableInputs();

                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.UpgradeTutorialPressInfo, MightyTutorialTracking.TutorialStepType.Forced);
            }



            private void OnGearInfoButtonPressed()
            {
                MightyMenuSystem.Instance.EquipmentPage.ContextualMenuButtonReferences.InfoButton.onClick.Invoke();

                State = (int)TutorialState.SelectUpgradeMode;
            }



            // SELECT UPGRADE MODE
            private void OnEnterSelectUpgradeMode()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                // Targets GearDetailsPopup's one-level upgrade option, reached through the popup's
                // singleton Instance.
                tutorialButton.Attach(GearDetailsPopup.Instance.GearDetailsUpgradeModule.ButtonOneLevel.transform);
                tutorialButton.Activate();

                tutorialButton.ButtonClickedEvent.AddListener(OnUpgradeModeButtonPressed);

                menuSystem.DisableInputs();
            }



            private void OnLeaveSelectUpgradeMode()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate();
                tutorialButton.Detach();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnUpgradeModeButtonPressed);

                MightyMenuSystem.Instance.EnableInputs();
            }



            private void OnUpgradeModeButtonPressed()
            {
                GearDetailsPopup.Instance.GearDetailsUpgradeModule.ButtonOneLevel.onClick.Invoke();

                State = (int)TutorialState.UpgradeGear;
            }



            // UPGRADE GEAR
            private void OnEnterUpgradeGear()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                // The highlight is attached to ButtonUpgrade's own transform, while the press
                // handler invokes the onClick of its UpgradeButtonReference.
                tutorialButton.Attach(GearDetailsPopup.Instance.GearDetailsUpgradeModule.ButtonUpgrade.transform);
                tutorialButton.Activate();

                tutorialButton.ButtonClickedEvent.AddListener(OnUpgradeGearButtonPressed);

                menuSystem.DisableInputs();
            }



            private void OnLeaveUpgradeGear()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate();
                tutorialButton.Detach();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnUpgradeGearButtonPressed);

                MightyMenuSystem.Instance.EnableInputs();

                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.UpgradeTutorialPressUpgrade, MightyTutorialTracking.TutorialStepType.Forced);
            }



            private void OnUpgradeGearButtonPressed()
            {
                GearDetailsPopup.Instance.GearDetailsUpgradeModule.ButtonUpgrade.UpgradeButtonReference.onClick.Invoke();

                State = (int)TutorialState.TutorialCompleted;
            }



            // COMPLETED
            private void OnEnterTutorialCompleted()
            {
                // Reached from the auto-complete check, from the Play press, or after the upgrade
                // click. The tutorial is marked complete first, then the Android back button
                // component is enabled.
                m_tutorialRef.CompleteTutorial();

                MainProcess.Instance.AndroidBackButton.enabled = true;
            }
        }



        public MightyTutorial_InventoryUpgrade(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting)
            : base(managerReference, shouldSkipSceneInitilizationWaiting)
        {
        }



        public override bool IsPrimaryTutorial()
        {
            return true;
        }



        public override bool IsTutorialReady()
        {
            // Both singletons are used below, so the tutorial reports not-ready until both exist
            // instead of touching a missing instance.
            if (!MightyMenuSystem.IsCreated() || !MightyGlobalData.IsCreated())
            {
                return false;
            }

            MightyGlobalData globalData = MightyGlobalData.Instance;
            // Ready only once the player has completed the story quest that the literal arguments
            // pick in castle 0 on NORMAL difficulty.
            return globalData.PlayerProfile.IsStoryQuestCompleted(globalData.StoryData.GetCastle(0).CastleId, StoryCastleDifficulty.NORMAL, 1);
        }



        public override int GetTutorialId()
        {
            return (int)TutorialPrimary.InventoryUpgrade;
        }



        protected override FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting)
        {
            return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
        }



        /// <summary>
        /// Compares the player's metascore with the NORMAL metascore of the tutorial's target
        /// quest. It returns true for any difficulty result other than Hard or Impossible, meaning
        /// the upgrade lesson is not needed.
        /// </summary>
        private bool ShouldAutoCompleteTutorial()
        {
            uint upgradeMetascoreGap;

            MightyPlayerProfile playerProfile  = MightyGlobalData.Instance.PlayerProfile;

            float playerMetascore = playerProfile.Metascore;

            // The castle index is read from the DungeonSelection tutorial data, while the quest
            // index is read from this tutorial's own data.
            CastleData castle = MightyGlobalData.Instance.StoryData.GetCastle(TutorialManager.TutorialsData.Primary_DungeonSelection.CastleIndex);
            QuestData quest = castle.GetQuest((byte)TutorialManager.TutorialsData.Primary_InventoryUpgrade.QuestIndex);
            uint questMetascore = quest.GetMetascore(StoryCastleDifficulty.NORMAL);

            // The float metascore is truncated when cast to uint, so 1234.9 is compared as 1234.
            MightyMenuSystem.DungeonMetascoreDifficulty difficultyMetascoreDelta = MightyMenuSystem.ComputeDungeonMetascoreDifficulty(questMetascore, (uint)playerMetascore, out upgradeMetascoreGap);

            return difficultyMetascoreDelta != MightyMenuSystem.DungeonMetascoreDifficulty.Hard && difficultyMetascoreDelta != MightyMenuSystem.DungeonMetascoreDifficulty.Impossible;
        }
    }
}

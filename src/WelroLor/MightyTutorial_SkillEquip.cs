/*
 * Runs the skill-equip tutorial as a state machine. Once the menu system is up, it either finishes
 * at once because the configured skill slot already holds a skill, or it waits for the campaign
 * button and then guides the player through the hero menu, the skills menu, a collection skill,
 * the equip button and a selection slot. Each guided step works the same way. Its Enter method
 * attaches the shared tutorial button over the real control and disables menu inputs. A tap
 * forwards the click to the real control and sets the next state. Its Leave method undoes all of
 * this and sends a Forced tracking event.
 */
using UnityEngine;
using UnityEngine.Events;

using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Triggers the first step of skill equipping training, if the player finished the first dungeon.
    /// </summary>
    public sealed class MightyTutorial_SkillEquip : MightyTutorial
    {
        #region States.

        /// <summary>
        /// States in the order the guided flow normally visits them; their integer casts are the
        /// values State and InitialState are set to.
        /// </summary>
        private enum TutorialState
        {
            /// <summary>
            /// Entry state unless scene-initialization waiting is skipped; it waits for the menu
            /// system's tutorial watcher callback.
            /// </summary>
            WaitMenuSystemInitialization,
            /// <summary>
            /// Decides between finishing at once and running the guided flow.
            /// </summary>
            LookForAutoComplete,
            /// <summary>
            /// Idle state that only watches the campaign button and the level-up popup's Next
            /// button.
            /// </summary>
            TryEnterCampaignMenu,
            OpenHeroMenu,
            OpenSkillMenu,
            SelectCollectionSkill,
            OpenSkillDetailsPopup,
            EquipSkill,
            SelectSelectionSkill,
            /// <summary>
            /// Terminal state; entering it calls CompleteTutorial on the owning tutorial.
            /// </summary>
            TutorialCompleted
        }

        #endregion

        #region FSM.

        /// <summary>
        /// Holds the per-state logic and reaches menus, tutorial buttons and data through the
        /// owning tutorial and MightyMenuSystem.Instance.
        /// </summary>
        private sealed class TutorialFSM : FlexibleFSM
        {
            #region Members.

            /// <summary>
            /// Owning tutorial, used for its TutorialManager, ShouldAutoCompleteTutorial and
            /// CompleteTutorial.
            /// </summary>
            private MightyTutorial_SkillEquip m_tutorialRef;

            #endregion

            public TutorialFSM(MightyTutorial_SkillEquip tutorialRef, bool shouldSkipSceneInitilizationWaiting)
            {
                m_tutorialRef = tutorialRef;
                // Builds one state per TutorialState member; the OnEnter/OnLeave methods below
                // carry the same member names, so renaming a state means renaming its methods too.
                CreateStatesFromEnum(typeof(TutorialState));

                // When the caller already knows the scene is set up, the wait for the watcher
                // callback is skipped and the first state is the auto-complete check.
                if (shouldSkipSceneInitilizationWaiting)
                    InitialState = (int) TutorialState.LookForAutoComplete;
                else
                    InitialState = (int) TutorialState.WaitMenuSystemInitialization;
            }

            #region On Enter, On Leave methods.

            private void OnEnterWaitMenuSystemInitialization()
            {
                // MightyMenuSystem.Instance is read directly here, so the menu system must already
                // exist; IsTutorialReady checks that before the tutorial can run.
                MightyMenuSystem.Instance.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
            }
            // ---------------------------------------- //
            private void OnMenuSystemInitialized()
            {
                // Moving here runs the auto-complete check in OnEnterLookForAutoComplete.
                State = (int)TutorialState.LookForAutoComplete;
            }
            // ---------------------------------------- //
            private void OnEnterLookForAutoComplete()
            {
                // Example: with SkillSlotIndex 1 and a skill already in EquippedSkills[1], the
                // tutorial ends without showing anything; otherwise it waits for the campaign
                // button.
                if (m_tutorialRef.ShouldAutoCompleteTutorial())
                    State = (int) TutorialState.TutorialCompleted;
                else
                    State = (int) TutorialState.TryEnterCampaignMenu;
            }
            // ---------------------------------------- //
            private void OnEnterTryEnterCampaignMenu()
            {
                // Two hidden tutorial buttons are obtained here, one over the campaign button and
                // one over the level-up popup's Next button.
                WatchForCampaign();
                WatchForLevelUp();
            }
            // ---------------------------------------- //
            private void OnLeaveTryEnterCampaignMenu()
            {
                // Releases the tutorial buttons obtained through GetTutorialButton while this
                // state was active.
                m_tutorialRef.TutorialManager.ReleaseTutorialButtons();
            }
            // ---------------------------------------- //
            private void OnCampaignButtonPressed()
            {
                // The skill may have been equipped since LookForAutoComplete ran, so the check is
                // repeated. If it passes, the five guided steps are reported as Silent, in the
                // same order as the Forced events the Leave methods would send.
                if (m_tutorialRef.ShouldAutoCompleteTutorial())
                {
                    // Track events as skipped.
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SkillEquipTutorialTapHero, MightyTutorialTracking.TutorialStepType.Silent);
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SkillEquipTutorialTapSkills, MightyTutorialTracking.TutorialStepType.Silent);
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SkillEquipTutorialSkillSelected, MightyTutorialTracking.TutorialStepType.Silent);
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SkillEquipTutorialSkillEquip, MightyTutorialTracking.TutorialStepType.Silent);
                    MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SkillEquipTutorialSlotSelect, MightyTutorialTracking.TutorialStepType.Silent);
                    // Forwards the intercepted tap to the real campaign button before completing,
                    // so the player still reaches the screen they tapped.
                    MightyMenuSystem.Instance.CampaignButton.onClick.Invoke();
                    State = (int)TutorialState.TutorialCompleted;
                }
                else
                    State = (int) TutorialState.OpenHeroMenu;
            }
            // ---------------------------------------- //
            private void WatchForCampaign()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // Obtained through GetTutorialButton rather than the shared TutorialButton;
                // OnLeaveTryEnterCampaignMenu and TrackLevelUp release such buttons with
                // ReleaseTutorialButtons.
                MightyTutorialButton campaignButton = m_tutorialRef.TutorialManager.GetTutorialButton();
                campaignButton.Attach(menuSystem.CampaignButton.transform);
                campaignButton.Activate();
                // Activated but hidden, so nothing is drawn over the campaign button; its click
                // listener is what moves the FSM on.
                campaignButton.Hide();
                // OnCampaignButtonPressed decides between completing at once and starting the
                // guided flow.
                campaignButton.ButtonClickedEvent.AddListener(OnCampaignButtonPressed);
            }
            // ---------------------------------------- //
            private void WatchForLevelUp()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                LevelUpPopup popup = menuSystem.LevelUpPopup;
                MightyTutorialButton levelupButton = m_tutorialRef.TutorialManager.GetTutorialButton();
                // Covers the Next button of the level-up popup so that a tap on it reaches
                // TrackLevelUp.
                levelupButton.Attach(popup.NextButton.transform);
                levelupButton.Activate();
                levelupButton.Hide();
                // Uses the onButtonClick delegate, which passes the button, rather than
                // ButtonClickedEvent.
                levelupButton.onButtonClick += TrackLevelUp;
            }
            // ---------------------------------------- //
            private void TrackLevelUp(MightyTutorialButton button)
            {
                // Reports the tap and forwards it to the real Next button. It then releases the
                // tutorial buttons and re-creates only the campaign watcher, so the level-up
                // watcher is gone after one tap.
                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.LevelupNext, MightyTutorialTracking.TutorialStepType.Forced);
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                LevelUpPopup popup = menuSystem.LevelUpPopup;
                popup.NextButton.onClick.Invoke();
                // Releasing also drops the campaign watcher, which is why WatchForCampaign is
                // called again right after.
                m_tutorialRef.TutorialManager.ReleaseTutorialButtons();
                WatchForCampaign();
            }
            // ---------------------------------------- //
            private void OnEnterOpenHeroMenu()
            {
                // From here on, the manager's TutorialButton is reused by every guided state; each
                // Leave method deactivates it, detaches it and removes its listener so the next
                // Enter starts clean.
                MightyMenuSystem       menuSystem   = MightyMenuSystem.Instance;
                MightyTutorialButton   tutorialButton        = m_tutorialRef.TutorialManager.TutorialButton;
                MightyTutorialContextualMessage contextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;

                tutorialButton.Attach(menuSystem.FooterButtonReferences.HeroButton.transform);
                tutorialButton.Activate();
                tutorialButton.ButtonClickedEvent.AddListener(OnFooterHeroButtonPressed);

                // This is the only step that shows a contextual message; its text comes from
                // Message_EquipNewSkill, and OnLeaveOpenHeroMenu hides it again.
                contextualMessage.NextMessage = m_tutorialRef.TutorialManager.TutorialsData.Primary_SkillEquip.Message_EquipNewSkill;
                contextualMessage.Attach();
                contextualMessage.Show(0f);

                // Menu inputs stay disabled for the length of the step and are re-enabled in the
                // matching Leave method.
                menuSystem.DisableInputs();
            }
            // ---------------------------------------- //
            private void OnLeaveOpenHeroMenu()
            {
                MightyTutorialButton     tutorialButton        = m_tutorialRef.TutorialManager.TutorialButton;
                MightyTutorialContextualMessage contextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;

                // Teardown mirrors OnEnterOpenHeroMenu: the button is turned off and detached, the
                // listener removed, the message hidden and inputs turned back on.
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnFooterHeroButtonPressed);

                contextualMessage.Hide();

                MightyMenuSystem.Instance.EnableInputs();

                // Forced event for this step; OnCampaignButtonPressed sends the same step as
                // Silent when the tutorial is skipped.
                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SkillEquipTutorialTapHero, MightyTutorialTracking.TutorialStepType.Forced);
            }
            // ---------------------------------------- //
            private void OnFooterHeroButtonPressed()
            {
                // The tutorial button only intercepts the tap, and invoking the real hero button
                // is what opens the hero page. This happens before the state change, so the Leave
                // and next Enter methods run after the menu has reacted.
                MightyMenuSystem.Instance.FooterButtonReferences.HeroButton.onClick.Invoke();

                State =(int)TutorialState.OpenSkillMenu;
            }
            // ---------------------------------------- //
            private void OnEnterOpenSkillMenu()
            {
                MightyTutorialsData         tutorialsData   = m_tutorialRef.TutorialManager.TutorialsData;
                MightyMenuSystem            menuSystem      = MightyMenuSystem.Instance;
                // HeroPage.SkillButton is read after OnFooterHeroButtonPressed has invoked the
                // hero button.
                UnityEngine.UI.Button       skillsButton    = menuSystem.HeroPage.SkillButton;
                MightyTutorialButton        tutorialButton  = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Attach(skillsButton.transform);
                tutorialButton.Activate();
                tutorialButton.ButtonClickedEvent.AddListener(OnHeroSkillButtonPressed);

                menuSystem.DisableInputs();
            }
            // ---------------------------------------- //
            private void OnLeaveOpenSkillMenu()
            {
                MightyTutorialButton     tutorialButton        = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnHeroSkillButtonPressed);

                MightyMenuSystem.Instance.EnableInputs();

                // Forced TapSkills event, matching the second Silent event sent on skip.
                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SkillEquipTutorialTapSkills, MightyTutorialTracking.TutorialStepType.Forced);
            }
            // ---------------------------------------- //
            private void OnHeroSkillButtonPressed()
            {
                MightyTutorialsData         tutorialsData   = m_tutorialRef.TutorialManager.TutorialsData;
                MightyMenuSystem            menuSystem      = MightyMenuSystem.Instance;
                UnityEngine.UI.Button       skillButton     = menuSystem.HeroPage.SkillButton;
                // Opens the skills menu, whose collection buttons the next state targets.
                skillButton.onClick.Invoke();

                State = (int)TutorialState.SelectCollectionSkill;
            }
            // ---------------------------------------- //
            private void OnEnterSelectCollectionSkill()
            {
                MightyTutorialsData         tutorialsData   = m_tutorialRef.TutorialManager.TutorialsData;
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // With ignoreParentGroups false, the skills CanvasGroup follows the settings of
                // its parent groups during this step; OnLeaveSelectCollectionSkill sets it back to
                // true.
                menuSystem.MenuSkills.CanvasMain.ignoreParentGroups = false;

                // SkillSlotIndex picks the collection button, so the default 1 gives
                // CollectionSkillButtons[1]. The same index is used for SelectionSkillButtons and
                // EquippedSkills, so each list needs an entry at that index.
                UnityEngine.UI.Button skillSelectButton  = menuSystem.MenuSkills.CollectionSkillButtons[tutorialsData.Primary_SkillEquip.SkillSlotIndex].GetComponent<UnityEngine.UI.Button>();

                MightyTutorialButton selectionTutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                selectionTutorialButton.Attach(skillSelectButton.transform);
                selectionTutorialButton.Activate();
                selectionTutorialButton.ButtonClickedEvent.AddListener(OnCollectionSkillSelected);
                menuSystem.DisableInputs();
            }
            // ---------------------------------------- //
            private void OnLeaveSelectCollectionSkill()
            {
                MightyTutorialButton     tutorialButton        = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnCollectionSkillSelected);
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                menuSystem.EnableInputs();
                // Restores true, the value outside the skill steps; each later Enter sets it to
                // false again.
                menuSystem.MenuSkills.CanvasMain.ignoreParentGroups = true;

                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SkillEquipTutorialSkillSelected, MightyTutorialTracking.TutorialStepType.Forced);
            }
            // ---------------------------------------- //
            private void OnCollectionSkillSelected()
            {
                MightyTutorialsData         tutorialsData   = m_tutorialRef.TutorialManager.TutorialsData;

                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                UnityEngine.UI.Button skillSelectButton  = menuSystem.MenuSkills.CollectionSkillButtons[tutorialsData.Primary_SkillEquip.SkillSlotIndex].GetComponent<UnityEngine.UI.Button>();
                // The button is looked up again with the same index rather than kept from the
                // Enter method.
                skillSelectButton.onClick.Invoke();

                // The next step targets the contextual menu's equip button.
                State = (int) TutorialState.OpenSkillDetailsPopup;
            }
            // ---------------------------------------- //
            private void OnEnterOpenSkillDetailsPopup()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // Same canvas-group toggle as SelectCollectionSkill, applied while the contextual
                // equip button is targeted.
                menuSystem.MenuSkills.CanvasMain.ignoreParentGroups = false;
                MightyTutorialButton     tutorialButton        = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Attach(menuSystem.MenuSkills.ContextualMenuEquipButton.transform);
                tutorialButton.Activate();
                tutorialButton.ButtonClickedEvent.AddListener(OnSkillDetailsPopupOpened);

                menuSystem.DisableInputs();
            }
            // ---------------------------------------- //
            private void OnLeaveOpenSkillDetailsPopup()
            {
                MightyTutorialButton     tutorialButton        = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnSkillDetailsPopupOpened);
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                menuSystem.EnableInputs();
                menuSystem.MenuSkills.CanvasMain.ignoreParentGroups = true;

                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SkillEquipTutorialSkillEquip, MightyTutorialTracking.TutorialStepType.Forced);
            }
            // ---------------------------------------- //
            private void OnSkillDetailsPopupOpened()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // After invoking the contextual equip button, the flow moves straight to
                // SelectSelectionSkill.
                menuSystem.MenuSkills.ContextualMenuEquipButton.onClick.Invoke();

                State = (int) TutorialState.SelectSelectionSkill;
            }
            // ---------------------------------------- //
            private void OnEnterEquipSkill()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                menuSystem.MenuSkills.CanvasMain.ignoreParentGroups = false;

                MightyTutorialButton     tutorialButton        = m_tutorialRef.TutorialManager.TutorialButton;

                // Targets DetailPopupEquipButton; a tap there forwards the click and moves to
                // SelectSelectionSkill.
                tutorialButton.Attach(menuSystem.MenuSkills.DetailPopupEquipButton.transform);
                tutorialButton.Activate();
                tutorialButton.ButtonClickedEvent.AddListener(OnEquipSkillButtonPressed);
                menuSystem.DisableInputs();
            }
            // ---------------------------------------- //
            private void OnLeaveEquipSkill()
            {
                MightyTutorialButton     tutorialButton        = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnEquipSkillButtonPressed);
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                menuSystem.EnableInputs();
                menuSystem.MenuSkills.CanvasMain.ignoreParentGroups = true;
            }
            // ---------------------------------------- //
            private void OnEquipSkillButtonPressed()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                UnityEngine.UI.Button defaultSkillSelectButton  = menuSystem.MenuSkills.DetailPopupEquipButton;
                defaultSkillSelectButton.onClick.Invoke();

                State = (int) TutorialState.SelectSelectionSkill;
            }
            // ---------------------------------------- //
            private void OnEnterSelectSelectionSkill()
            {
                MightyTutorialsData         tutorialsData   = m_tutorialRef.TutorialManager.TutorialsData;

                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                menuSystem.MenuSkills.CanvasMain.ignoreParentGroups = false;

                // Targets SelectionSkillButtons at SkillSlotIndex, the same index used for the
                // collection button and for EquippedSkills.
                UnityEngine.UI.Button skillSelectButton  = menuSystem.MenuSkills.SelectionSkillButtons[tutorialsData.Primary_SkillEquip.SkillSlotIndex].GetComponent<UnityEngine.UI.Button>();

                MightyTutorialButton selectionTutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                selectionTutorialButton.Attach(skillSelectButton.transform);
                selectionTutorialButton.Activate();
                selectionTutorialButton.ButtonClickedEvent.AddListener(OnSelectionSkillSelected);
                menuSystem.DisableInputs();
            }
            // ---------------------------------------- //
            private void OnLeaveSelectSelectionSkill()
            {
                MightyTutorialButton     tutorialButton        = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnSelectionSkillSelected);
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                menuSystem.EnableInputs();
                menuSystem.MenuSkills.CanvasMain.ignoreParentGroups = true;

                // Last Forced tracking event, matching the fifth Silent event sent in
                // OnCampaignButtonPressed.
                MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.SkillEquipTutorialSlotSelect, MightyTutorialTracking.TutorialStepType.Forced);
            }
            // ---------------------------------------- //
            private void OnSelectionSkillSelected()
            {
                MightyTutorialsData         tutorialsData   = m_tutorialRef.TutorialManager.TutorialsData;

                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                UnityEngine.UI.Button skillSelectButton  = menuSystem.MenuSkills.SelectionSkillButtons[tutorialsData.Primary_SkillEquip.SkillSlotIndex].GetComponent<UnityEngine.UI.Button>();
                // Forwards the tap to the selection slot button, then ends the flow.
                skillSelectButton.onClick.Invoke();

                State = (int) TutorialState.TutorialCompleted;
            }
            // ---------------------------------------- //
            private void OnEnterTutorialCompleted()
            {
                // All three ways of finishing end here: the guided path and the two auto-complete
                // checks.
                m_tutorialRef.CompleteTutorial();
            }

            #endregion

        }
        #endregion

        /// <summary>
        /// The skip flag has the same meaning as in TutorialFSM's constructor.
        /// </summary>
        public MightyTutorial_SkillEquip(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting): base(managerReference, shouldSkipSceneInitilizationWaiting) { }

        #region Methods

        #region Framework.

        /// <summary>
        /// Tells if this is a primary tutorial or not (if it is, then this tutorial will prevent others from starting).
        /// </summary>
        public override bool IsPrimaryTutorial()
        {
            return true;
        }
        // ---------------------------------------- //
        /// <summary>
        /// Tells if this tutorial can be played.
        /// </summary>
        public override bool IsTutorialReady()
        {
            // Not ready until both singletons exist, because the check below and the FSM read
            // them.
            if (!MightyMenuSystem.IsCreated() || !MightyGlobalData.IsCreated())
                return false;

            MightyGlobalData    globalData  = MightyGlobalData.Instance;

            // Ready once quest 0 of the castle at index 0 in StoryData is completed on NORMAL
            // difficulty.
            return globalData.PlayerProfile.IsStoryQuestCompleted(globalData.StoryData.GetCastle(0).CastleId, StoryCastleDifficulty.NORMAL, 0);
        }
        // ---------------------------------------- //
        public override int GetTutorialId()
        {
            return (int)TutorialPrimary.SkillEquip;
        }
        #endregion

        #region Inner objects.

        /// <summary>
        /// Creates a new custom FSM.
        /// </summary>
        protected override Rendavio.FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting)
        {
            // Each call builds a fresh FSM bound to this tutorial.
            return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
        }
        // ---------------------------------------- //
        private bool ShouldAutoCompleteTutorial()
        {
            int equipSlotIndex          = m_managerReference.TutorialsData.Primary_SkillEquip.SkillSlotIndex;
            // True when the slot the tutorial would fill already holds a skill; EquippedSkills
            // must have an entry at SkillSlotIndex, which is 1 by default.
            return MightyGlobalData.Instance.PlayerProfile.EquippedSkills[equipSlotIndex] != null;
        }

        #endregion

        #endregion
    }
}

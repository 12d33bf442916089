/*
 * Runs the daily quest primary tutorial, which leads the player from the main menu into the daily
 * quest menu and through claiming every completed daily quest. MightyTutorial_DailyQuest decides
 * when the tutorial may start and supplies a TutorialFSM. That FSM waits for the menu system,
 * checks whether anything is left to claim, waits for a tap on the campaign or daily quest button,
 * opens the daily quest menu, then claims rewards until none remain. Each leave handler undoes
 * what its enter handler attached, and the tutorial jumps to TutorialCompleted whenever no
 * displayed quest is complete.
 */
using Rendavio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelroLor
{
	public sealed class MightyTutorial_DailyQuest : MightyTutorial
	{
		private enum TutorialState
		{
			WaitMenuSystemInitialization,
			LookForAutoComplete,
			TryEnterCampaignMenuOrDailyQuestMenu,
			OpenDailyQuestMenu,
			ClaimRewards,
			TutorialCompleted
		}

		private sealed class TutorialFSM : FlexibleFSM
		{
			private MightyTutorial_DailyQuest m_tutorialRef;

			/// <summary>
			/// Set only when the daily quest menu was reached through the campaign button; it makes
			/// ClaimRewards show its instruction message on entry.
			/// </summary>
			private bool m_startedFromCampaignButton;

			/// <summary>
			/// Progress bar transforms of the completed quests found by the latest refresh; rebuilt
			/// on every refresh and cleared when ClaimRewards is left.
			/// </summary>
			private List<Transform> m_claimButtons = new List<Transform>(5);

			/// <summary>
			/// When scene initialization waiting is skipped, the FSM starts at the auto-complete
			/// check and does not wait for the menu system's milestone callback.
			/// </summary>
			public TutorialFSM(MightyTutorial_DailyQuest tutorialRef, bool shouldSkipSceneInitilizationWaiting)
			{
				m_tutorialRef = tutorialRef;
				CreateStatesFromEnum(typeof(TutorialState));
				if (shouldSkipSceneInitilizationWaiting)
				{
					InitialState = (int)TutorialState.LookForAutoComplete;
				}
				else
				{
					InitialState = (int)TutorialState.WaitMenuSystemInitialization;
				}
			}

			private void OnEnterWaitMenuSystemInitialization()
			{
				// The watcher keeps a single callback, so this replaces anything else registered
				// there, and it fires at most once.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
			}

			private void OnMenuSystemInitialized()
			{
				base.State = (int)TutorialState.LookForAutoComplete;
			}

			/// <summary>
			/// If no displayed daily quest is complete there is nothing to claim, so the tutorial
			/// completes at once.
			/// </summary>
			private void OnEnterLookForAutoComplete()
			{
				if (m_tutorialRef.ShouldAutoCompleteTutorial())
				{
					base.State = (int)TutorialState.TutorialCompleted;
				}
				else
				{
					base.State = (int)TutorialState.TryEnterCampaignMenuOrDailyQuestMenu;
				}
			}

			/// <summary>
			/// Both tutorial buttons are attached hidden over the real buttons, so the menu looks
			/// unchanged while the taps are routed to this FSM.
			/// </summary>
			private void OnEnterTryEnterCampaignMenuOrDailyQuestMenu()
			{
				MightyMenuSystem mightyMenuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				MightyTutorialButton campaignTutorialButton = m_tutorialRef.TutorialManager.GetTutorialButton();
				campaignTutorialButton.Attach(mightyMenuSystem.CampaignButton.transform);
				campaignTutorialButton.Activate();
				campaignTutorialButton.Hide();
				campaignTutorialButton.ButtonClickedEvent.AddListener(OnCampaignButtonPressed);
				MightyTutorialButton dailyQuestTutorialButton = m_tutorialRef.TutorialManager.GetTutorialButton();
				dailyQuestTutorialButton.Attach(mightyMenuSystem.DailyQuestButton.transform);
				dailyQuestTutorialButton.Activate();
				dailyQuestTutorialButton.Hide();
				dailyQuestTutorialButton.ButtonClickedEvent.AddListener(OnDailyQuestButtonPressed);
			}

			private void OnLeaveTryEnterCampaignMenuOrDailyQuestMenu()
			{
				m_tutorialRef.TutorialManager.ReleaseTutorialButtons();
			}

			/// <summary>
			/// With nothing to claim, the real campaign click is forwarded, this tutorial
			/// completes, StartPrimaryTutorial(false) is called on the manager and the milestone
			/// watcher fires. Otherwise the campaign click is not forwarded, and the player is
			/// steered to the daily quest button instead.
			/// </summary>
			private void OnCampaignButtonPressed()
			{
				if (m_tutorialRef.ShouldAutoCompleteTutorial())
				{
					SingletonMonoBehaviour<MightyMenuSystem>.Instance.CampaignButton.onClick.Invoke();
					base.State = (int)TutorialState.TutorialCompleted;
					m_tutorialRef.m_managerReference.StartPrimaryTutorial(false);
					SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.OnTutorialMilestoneReached();
				}
				else
				{
					m_startedFromCampaignButton = true;
					base.State = (int)TutorialState.OpenDailyQuestMenu;
				}
			}

			/// <summary>
			/// A single visible tutorial button highlights the daily quest button and a message is
			/// shown. The menu's inputs stay disabled until OnLeaveOpenDailyQuestMenu enables them
			/// again.
			/// </summary>
			private void OnEnterOpenDailyQuestMenu()
			{
				MightyMenuSystem mightyMenuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(mightyMenuSystem.DailyQuestButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnDailyQuestButtonPressed);
				Transform menuRoot = SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.QuestButton.transform.root;
				MightyTutorialContextualMessage tutorialContextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;
				tutorialContextualMessage.NextMessage = m_tutorialRef.TutorialManager.TutorialsData.Primary_DailyQuest.Message_OpenDailyQuestMenu;
				tutorialContextualMessage.Attach(menuRoot);
				tutorialContextualMessage.Show(0f);
				mightyMenuSystem.DisableInputs();
			}

			private void OnLeaveOpenDailyQuestMenu()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnDailyQuestButtonPressed);
				MightyTutorialContextualMessage tutorialContextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;
				tutorialContextualMessage.Hide();
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}

			/// <summary>
			/// The real click runs before the state change, so the daily quest menu's own handler
			/// has already run by the time ClaimRewards searches its entries.
			/// </summary>
			private void OnDailyQuestButtonPressed()
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DailyQuestButton.onClick.Invoke();
				if (m_tutorialRef.ShouldAutoCompleteTutorial())
				{
					base.State = (int)TutorialState.TutorialCompleted;
				}
				else
				{
					base.State = (int)TutorialState.ClaimRewards;
				}
			}

			/// <summary>
			/// The input layer is attached to the first child of the menu root and reports taps on
			/// other buttons to OnOtherButtonPressed. DQTutorialStart is sent here and
			/// DQTutorialEnd on leaving, so each pair brackets one pass through this state.
			/// </summary>
			private void OnEnterClaimRewards()
			{
				Transform menuRoot = SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.QuestButton.transform.root;
				MightyTutorialInputLayer tutorialInputLayer = m_tutorialRef.TutorialManager.TutorialInputLayer;
				tutorialInputLayer.Attach(menuRoot.GetChild(0));
				tutorialInputLayer.Activate();
				tutorialInputLayer.onButtonClickAttempt += OnOtherButtonPressed;
				if (m_startedFromCampaignButton)
				{
					MightyTutorialContextualMessage tutorialContextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;
					tutorialContextualMessage.NextMessage = m_tutorialRef.TutorialManager.TutorialsData.Primary_DailyQuest.Message_ClaimRewards;
					tutorialContextualMessage.Attach(menuRoot);
					tutorialContextualMessage.Show(m_tutorialRef.TutorialManager.TutorialsData.Primary_DailyQuest.Message_ClaimRewardsDuration);
				}
				RefreshDailyQuestToClaim();
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
				MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.DQTutorialStart);
			}

			/// <summary>
			/// Reverses OnEnterClaimRewards: it removes the input layer, the message and all claim
			/// buttons, and enables menu inputs again.
			/// </summary>
			private void OnLeaveClaimRewards()
			{
				MightyTutorialInputLayer obj = m_tutorialRef.TutorialManager.TutorialInputLayer;
				obj.Detach();
				obj.Deactivate();
				obj.onButtonClickAttempt -= OnOtherButtonPressed;
				MightyTutorialContextualMessage tutorialContextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;
				tutorialContextualMessage.Hide();
				m_tutorialRef.TutorialManager.ReleaseTutorialButtons();
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
				m_claimButtons.Clear();
				MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.DQTutorialEnd);
			}

			/// <summary>
			/// The parent quest entry is found from the tutorial button, and that entry's real
			/// claim button is clicked. The scan then runs again. For example, if two entries are
			/// complete and each claim makes its quest no longer complete, the second tap leaves
			/// none and completes the tutorial.
			/// </summary>
			private void OnClaimButtonPressed(MightyTutorialButton mightyTutorialButton)
			{
				DailyQuestEntry componentInParent = mightyTutorialButton.GetComponentInParent<DailyQuestEntry>();
				componentInParent.ClaimButton.onClick.Invoke();
				if (!RefreshDailyQuestToClaim())
				{
					base.State = (int)TutorialState.TutorialCompleted;
				}
			}

			/// <summary>
			/// Taps inside a LevelUpPopup are passed through so the popup keeps working. Any other
			/// tap is not forwarded; the claim reminder is shown again instead.
			/// </summary>
			private void OnOtherButtonPressed(Button button)
			{
				if ((bool)button.GetComponentInParent<LevelUpPopup>())
				{
					button.onClick.Invoke();
					return;
				}
				Transform menuRoot = SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.QuestButton.transform.root;
				MightyTutorialContextualMessage tutorialContextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;
				tutorialContextualMessage.NextMessage = m_tutorialRef.TutorialManager.TutorialsData.Primary_DailyQuest.Message_ClaimRewards;
				tutorialContextualMessage.Attach(menuRoot);
				tutorialContextualMessage.Show(m_tutorialRef.TutorialManager.TutorialsData.Primary_DailyQuest.Message_ClaimRewardsDuration);
			}

			/// <summary>
			/// Releases the previous tutorial buttons first so that repeated refreshes do not stack
			/// buttons. It then attaches one hidden button per progress bar found and returns
			/// whether any was found.
			/// </summary>
			private bool RefreshDailyQuestToClaim()
			{
				m_tutorialRef.TutorialManager.ReleaseTutorialButtons();
				m_claimButtons.Clear();
				FindClaimButtons(ref m_claimButtons);
				foreach (Transform claimButton in m_claimButtons)
				{
					MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.GetTutorialButton();
					tutorialButton.Attach(claimButton);
					tutorialButton.Activate();
					tutorialButton.Hide();
					tutorialButton.onButtonClick += OnClaimButtonPressed;
				}
				return m_claimButtons.Count > 0;
			}

			/// <summary>
			/// Only active, non-null entries showing a complete quest count; for each one, the
			/// descendant named ProgressBar becomes the tap target.
			/// </summary>
			private void FindClaimButtons(ref List<Transform> claimButtonsResult)
			{
				List<DailyQuestEntry> questEntries = SingletonMonoBehaviour<MightyMenuSystem>.Instance.DailyQuestMenu.DailySection.QuestEntries;
				foreach (DailyQuestEntry entry in questEntries)
				{
					if (!(entry == null) && entry.gameObject.activeInHierarchy && entry.DisplayedQuest != null && entry.DisplayedQuest.IsComplete())
					{
						claimButtonsResult.Add(entry.transform.FindDeepChild("ProgressBar"));
					}
				}
			}

			private void OnEnterTutorialCompleted()
			{
				m_tutorialRef.CompleteTutorial();
			}
		}

		public MightyTutorial_DailyQuest(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting)
			: base(managerReference, shouldSkipSceneInitilizationWaiting)
		{
		}

		public override bool IsPrimaryTutorial()
		{
			return true;
		}

		/// <summary>
		/// Ready only when quest 2 of castle 0 on normal difficulty is completed, no reward packs
		/// are pending, and at least one current daily quest is claimable.
		/// </summary>
		public override bool IsTutorialReady()
		{
			if (!SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() || !SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
			{
				return false;
			}
			MightyGlobalData globalData = SingletonMonoBehaviour<MightyGlobalData>.Instance;
			if (globalData.PlayerProfile.IsStoryQuestCompleted(globalData.StoryData.GetCastle(0).CastleId, StoryCastleDifficulty.NORMAL, 2) && globalData.PlayerProfile.RewardPacks.Count == 0)
			{
				return AnyClaimableQuest();
			}
			return false;
		}

		/// <summary>
		/// Refreshes the daily quests before checking, and tests IsClaimable where the FSM's checks
		/// test IsComplete.
		/// </summary>
		private bool AnyClaimableQuest()
		{
			if (!SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
			{
				return false;
			}
			ProgressionMonitor progressionMonitor = SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor;
			progressionMonitor.CheckDailyQuests();
			List<ProgressionObjective> currentDailyQuests = progressionMonitor.CurrentDailyQuests;
			foreach (ProgressionObjective quest in currentDailyQuests)
			{
				if (quest.IsClaimable())
				{
					return true;
				}
			}
			return false;
		}

		public override int GetTutorialId()
		{
			return (int)TutorialPrimary.DailyQuest;
		}

		protected override FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting)
		{
			return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
		}

		/// <summary>
		/// Returns false as soon as one of the first min(quest count, menu entry count) daily
		/// quests is complete; true means there is nothing to claim. Example: with 3 quests but 2
		/// menu entries, only quests 0 and 1 are checked.
		/// </summary>
		private bool ShouldAutoCompleteTutorial()
		{
			MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
			ProgressionMonitor progressionMonitor = SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor;
			progressionMonitor.CheckDailyQuests();
			List<ProgressionObjective> currentDailyQuests = progressionMonitor.CurrentDailyQuests;
			int entryCount = menuSystem.DailyQuestMenu.DailySection.QuestEntries.Count;
			int questCount = currentDailyQuests.Count;
			for (int questIndex = 0; questIndex < questCount && questIndex < entryCount; questIndex++)
			{
				ProgressionObjective progressionObjective = currentDailyQuests[questIndex];
				if (progressionObjective.IsComplete())
				{
					return false;
				}
			}
			return true;
		}
	}
}

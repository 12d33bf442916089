using Rendavio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelroLor
{
	/// <summary>
	/// Primary tutorial that shows the player how to open the daily quest menu and claim finished
	/// quests. It ends early whenever no displayed quest is complete.
	/// </summary>
	public sealed class MightyTutorial_DailyQuest : MightyTutorial
	{
		/// <summary>
		/// The FSM moves to states by their integer values, so these members must keep this order.
		/// </summary>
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

			private bool m_startedFromCampaignButton;

			private List<Transform> m_claimButtons = new List<Transform>(5);

			/// <summary>
			/// When waiting is skipped, the tour starts at LookForAutoComplete, which is state 1.
			/// </summary>
			public TutorialFSM(MightyTutorial_DailyQuest tutorialRef, bool shouldSkipSceneInitilizationWaiting)
			{
				m_tutorialRef = tutorialRef;
				CreateStatesFromEnum(typeof(TutorialState));
				InitialState = 0;
				if (shouldSkipSceneInitilizationWaiting)
				{
					InitialState = 1;
				}
				else
				{
					InitialState = 0;
				}
			}

			private void OnEnterWaitMenuSystemInitialization()
			{
				// The tour waits for the menu system to report its first milestone before it
				// checks the quests.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
			}

			private void OnMenuSystemInitialized()
			{
				base.State = 1;
			}

			private void OnEnterLookForAutoComplete()
			{
				if (m_tutorialRef.ShouldAutoCompleteTutorial())
				{
					base.State = 5;
				}
				else
				{
					base.State = 2;
				}
			}

			/// <summary>
			/// Invisible tutorial buttons on both the campaign and daily quest buttons catch the
			/// player's first tap on either one.
			/// </summary>
			private void OnEnterTryEnterCampaignMenuOrDailyQuestMenu()
			{
				MightyMenuSystem mightyMenuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.GetTutorialButton();
				tutorialButton.Attach(mightyMenuSystem.CampaignButton.transform);
				tutorialButton.Activate();
				tutorialButton.Hide();
				tutorialButton.ButtonClickedEvent.AddListener(OnCampaignButtonPressed);
				MightyTutorialButton tutorialButton2 = m_tutorialRef.TutorialManager.GetTutorialButton();
				tutorialButton2.Attach(mightyMenuSystem.DailyQuestButton.transform);
				tutorialButton2.Activate();
				tutorialButton2.Hide();
				tutorialButton2.ButtonClickedEvent.AddListener(OnDailyQuestButtonPressed);
			}

			private void OnLeaveTryEnterCampaignMenuOrDailyQuestMenu()
			{
				m_tutorialRef.TutorialManager.ReleaseTutorialButtons();
			}

			private void OnCampaignButtonPressed()
			{
				if (m_tutorialRef.ShouldAutoCompleteTutorial())
				{
					// The tour is skipped here, so the campaign click is passed on to the real
					// button and the next primary tutorial is started. Firing the milestone
					// afterwards lets that tutorial's waiting callback run.
					SingletonMonoBehaviour<MightyMenuSystem>.Instance.CampaignButton.onClick.Invoke();
					base.State = 5;
					m_tutorialRef.m_managerReference.StartPrimaryTutorial(false);
					SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.OnTutorialMilestoneReached();
				}
				else
				{
					m_startedFromCampaignButton = true;
					base.State = 3;
				}
			}

			private void OnEnterOpenDailyQuestMenu()
			{
				MightyMenuSystem mightyMenuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(mightyMenuSystem.DailyQuestButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnDailyQuestButtonPressed);
				Transform transform = SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.QuestButton.transform.root;
				MightyTutorialContextualMessage tutorialContextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;
				tutorialContextualMessage.NextMessage = m_tutorialRef.TutorialManager.TutorialsData.Primary_DailyQuest.Message_OpenDailyQuestMenu;
				tutorialContextualMessage.Attach(transform);
				tutorialContextualMessage.Show(0f);
				// Menu input stays blocked so that only the highlighted daily quest button
				// responds; OnLeaveOpenDailyQuestMenu enables it again.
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

			private void OnDailyQuestButtonPressed()
			{
				// The real menu opens first, so the auto-complete check below sees the entries
				// that are now shown.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DailyQuestButton.onClick.Invoke();
				if (m_tutorialRef.ShouldAutoCompleteTutorial())
				{
					base.State = 5;
				}
				else
				{
					base.State = 4;
				}
			}

			private void OnEnterClaimRewards()
			{
				Transform transform = SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.QuestButton.transform.root;
				MightyTutorialInputLayer tutorialInputLayer = m_tutorialRef.TutorialManager.TutorialInputLayer;
				// The input layer covers the first child of the root, so taps elsewhere go to
				// OnOtherButtonPressed.
				tutorialInputLayer.Attach(transform.GetChild(0));
				tutorialInputLayer.Activate();
				tutorialInputLayer.onButtonClickAttempt += OnOtherButtonPressed;
				if (m_startedFromCampaignButton)
				{
					MightyTutorialContextualMessage tutorialContextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;
					tutorialContextualMessage.NextMessage = m_tutorialRef.TutorialManager.TutorialsData.Primary_DailyQuest.Message_ClaimRewards;
					tutorialContextualMessage.Attach(transform);
					tutorialContextualMessage.Show(m_tutorialRef.TutorialManager.TutorialsData.Primary_DailyQuest.Message_ClaimRewardsDuration);
				}
				RefreshDailyQuestToClaim();
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
				MightyTutorialTracking.SendTutorialEvent(MightyTutorialTracking.TutorialStep.DQTutorialStart);
			}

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

			private void OnClaimButtonPressed(MightyTutorialButton mightyTutorialButton)
			{
				DailyQuestEntry componentInParent = mightyTutorialButton.GetComponentInParent<DailyQuestEntry>();
				componentInParent.ClaimButton.onClick.Invoke();
				// The quest list is rebuilt after each claim, and the tour ends once nothing is
				// left to claim.
				if (!RefreshDailyQuestToClaim())
				{
					base.State = 5;
				}
			}

			private void OnOtherButtonPressed(Button button)
			{
				// A level-up popup that appears after a claim must still accept taps, or the
				// player could not dismiss it.
				if ((bool)button.GetComponentInParent<LevelUpPopup>())
				{
					button.onClick.Invoke();
					return;
				}
				Transform transform = SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.QuestButton.transform.root;
				MightyTutorialContextualMessage tutorialContextualMessage = m_tutorialRef.TutorialManager.TutorialContextualMessage;
				tutorialContextualMessage.NextMessage = m_tutorialRef.TutorialManager.TutorialsData.Primary_DailyQuest.Message_ClaimRewards;
				tutorialContextualMessage.Attach(transform);
				tutorialContextualMessage.Show(m_tutorialRef.TutorialManager.TutorialsData.Primary_DailyQuest.Message_ClaimRewardsDuration);
			}

			private bool RefreshDailyQuestToClaim()
			{
				// Buttons from earlier passes are released before new ones are attached, so a
				// claimed quest keeps no stale handler.
				m_tutorialRef.TutorialManager.ReleaseTutorialButtons();
				m_claimButtons.Clear();
				FindClaimButtons(ref m_claimButtons);
				foreach (Transform item in m_claimButtons)
				{
					MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.GetTutorialButton();
					tutorialButton.Attach(item);
					tutorialButton.Activate();
					tutorialButton.Hide();
					tutorialButton.onButtonClick += OnClaimButtonPressed;
				}
				return m_claimButtons.Count > 0;
			}

			private void FindClaimButtons(ref List<Transform> claimButtonsResult)
			{
				List<DailyQuestEntry> questEntries = SingletonMonoBehaviour<MightyMenuSystem>.Instance.DailyQuestMenu.DailySection.QuestEntries;
				foreach (DailyQuestEntry item in questEntries)
				{
					// Only active entries that show a completed quest are collected, and the
					// tutorial button is attached to each entry's "ProgressBar" child.
					if (!(item == null) && item.gameObject.activeInHierarchy && item.DisplayedQuest != null && item.DisplayedQuest.IsComplete())
					{
						claimButtonsResult.Add(item.transform.FindDeepChild("ProgressBar"));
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

		public override bool IsTutorialReady()
		{
			if (!SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() || !SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
			{
				return false;
			}
			MightyGlobalData instance = SingletonMonoBehaviour<MightyGlobalData>.Instance;
			// The tour is offered only after quest 2 of the first castle is completed on normal
			// difficulty, with no reward packs waiting, and while a daily quest can be claimed.
			if (instance.PlayerProfile.IsStoryQuestCompleted(instance.StoryData.GetCastle(0).CastleId, StoryCastleDifficulty.NORMAL, 2) && instance.PlayerProfile.RewardPacks.Count == 0)
			{
				return AnyClaimableQuest();
			}
			return false;
		}

		private bool AnyClaimableQuest()
		{
			if (!SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
			{
				return false;
			}
			ProgressionMonitor progressionMonitor = SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor;
			progressionMonitor.CheckDailyQuests();
			List<ProgressionObjective> currentDailyQuests = progressionMonitor.CurrentDailyQuests;
			foreach (ProgressionObjective item in currentDailyQuests)
			{
				if (item.IsClaimable())
				{
					return true;
				}
			}
			return false;
		}

		public override int GetTutorialId()
		{
			return 6;
		}

		protected override FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting)
		{
			return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
		}

		/// <summary>
		/// Returns true, meaning the tour is skipped, when none of the first N daily quests is
		/// complete, where N is the smaller of the quest count and the displayed entry count. For
		/// example, with 3 quests and 2 entries only the first two quests are checked.
		/// </summary>
		private bool ShouldAutoCompleteTutorial()
		{
			MightyMenuSystem instance = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
			ProgressionMonitor progressionMonitor = SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor;
			progressionMonitor.CheckDailyQuests();
			List<ProgressionObjective> currentDailyQuests = progressionMonitor.CurrentDailyQuests;
			int count = instance.DailyQuestMenu.DailySection.QuestEntries.Count;
			int count2 = currentDailyQuests.Count;
			int num = 0;
			ProgressionObjective progressionObjective = null;
			for (num = 0; num < count2 && num < count; num++)
			{
				progressionObjective = currentDailyQuests[num];
				if (progressionObjective.IsComplete())
				{
					return false;
				}
			}
			return true;
		}
	}
}

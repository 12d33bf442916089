/*
 * Runs the end-of-level screen. It reveals the level's objective buttons one at a time, then
 * counts the reward pack's experience, soft currency and hard currency up from the player's
 * previous totals, and waits for the next button before handing control back through a callback.
 * StartLevelComplete must come first because it creates the state machine and leaves it idle.
 * OpenRewardPack must run before the experience state, because that state reads the totals
 * snapshot and the PlayerProfile that OpenRewardPack sets. StartFlow then registers for
 * ManualUpdate and starts the animation. The nested state machine reads the outer class's fields
 * directly and ends through OnFlowEnded.
 */
using System;
using System.Collections.Generic;
using WelroLor;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;
using NumberFormatter = Rendavio.NumberFormatter;

namespace WelroLor
{
	/// <summary>
	/// Level complete UI.
	/// </summary>
	public class LevelCompleteUI : MonoBehaviour, IManualUpdatable
	{
		/// <summary>
		/// Instantiated once per StartLevelComplete under ObjectivesTransform. Its root must carry
		/// a RectTransform and a MenuQuestObjectives component.
		/// </summary>
		[SerializeField]
		GameObject QuestObjectivesPrefab;
		[SerializeField]
		Transform ObjectivesTransform;

		/// <summary>
		/// Reward entries created during the flow go under RewardsLayout, one for each animated
		/// resource, using the matching icon sprite below.
		/// </summary>
		[Header("Rewards")]
		[SerializeField]
		Transform RewardsLayout;
		[SerializeField]
		Sprite m_rewardIconExperience;
		[SerializeField]
		Sprite m_rewardIconSoftCurrency;
		[SerializeField]
		Sprite m_rewardIconHardCurrency;
		/// <summary>
		/// Each instance needs an Image on child 0 and a Text on child 1, because AddPrefab looks
		/// them up by child index.
		/// </summary>
		[SerializeField]
		GameObject m_rewardPrefab;

		/// <summary>
		/// Disabled until the flow reaches WaitForObjectivesPopupInput. Its click listener is
		/// rebound on every StartFlow.
		/// </summary>
		[SerializeField]
		Button m_nextButton;

		[NonSerialized]
		public RewardPack RewardPack;

		/// <summary>
		/// Profile totals from before the reward is credited, which the animation starts from. The
		/// experience animation also advances m_oldLevel as levels are crossed.
		/// </summary>
		private uint m_oldGold;
		private uint m_oldHard;
		private uint m_oldExp;
		private uint m_oldLevel;

		/// <summary>
		/// Amounts taken from RewardPack in OpenRewardPack. Each is counted onto the matching old
		/// total.
		/// </summary>
		private uint m_collectedSoftCurrency;
		private uint m_collectedHard;
		private uint m_collectedExperience;

		[NonSerialized]
		public MenuQuestObjectives MenuQuestObjectives;

		[NonSerialized]
		public List<StoryObjective> StoryObjectives;

		/// <summary>
		/// Assigned only in OpenRewardPack and dereferenced by the experience animation.
		/// </summary>
		private MightyPlayerProfile PlayerProfile;

		private DungeonCompleteFSM m_dungeonCompleteFSM;

		private Action m_endCallback;

		/// <summary>
		/// The state machine built here stays idle, so nothing animates until StartFlow. A null
		/// questObjectives leaves StoryObjectives unchanged and skips the objectives refresh.
		/// </summary>
		public void StartLevelComplete(RewardPack rewardPack, Action endCallback, List<MenuQuestObjectives.QuestObjectiveReport> questObjectives)
		{
			if (null == StoryObjectives)
			{
				StoryObjectives = new List<StoryObjective>(3);
			}

			RewardPack = rewardPack;
			m_endCallback = endCallback;
			InstantiateStoryObjectives();
			m_dungeonCompleteFSM = new DungeonCompleteFSM(this);
			m_dungeonCompleteFSM.Start();
			SetupObjectives(questObjectives);
			m_nextButton.enabled = false;
		}

		/// <summary>
		/// Registering lets the menu system call ManualUpdate, which advances the state machine
		/// until OnFlowEnded unregisters it.
		/// </summary>
		public void StartFlow()
		{
			MightyMenuSystem.Instance.RegisterUpdatable(this);
			m_dungeonCompleteFSM.StartFlow();
		}

		private void OnFlowEnded()
		{
			MightyMenuSystem.Instance.UnregisterUpdatable(this);
			if (null != m_endCallback)
			{
				m_endCallback();
			}
		}

		public void ManualUpdate()
		{
			m_dungeonCompleteFSM.ManualUpdate();
		}

		/// <summary>
		/// The snapshots must be taken before RewardExperience and AddResources change the profile,
		/// because the animation counts from the old values to the new ones. UnlockLevelUpRewards
		/// receives the levels before and after the experience is credited. Finally the counters
		/// are pushed back to the old values so the player sees them climb.
		/// </summary>
		public void OpenRewardPack()
		{
			PlayerProfile = MightyGlobalData.Instance.PlayerProfile;
			var menuSystem = MightyMenuSystem.Instance;

			// Store old values
			m_oldGold = PlayerProfile.Resources.SoftCurrency;
			m_oldHard = PlayerProfile.Resources.HardCurrency;
			m_oldExp = PlayerProfile.Experience.CurrentExperience;
			m_oldLevel = PlayerProfile.Experience.CurrentLevel;

			// Store collected values
			m_collectedExperience = RewardPack.Experience;
			m_collectedSoftCurrency = RewardPack.Resources.SoftCurrency;
			m_collectedHard = RewardPack.Resources.HardCurrency;

			// Add reward to player profile
			PlayerProfile.Experience.RewardExperience(m_collectedExperience);
			PlayerProfile.Resources.AddResources(RewardPack.Resources);

			menuSystem.UnlockLevelUpRewards((int)m_oldLevel, PlayerProfile.Experience.CurrentLevel);
			InitializeResourcesUIBeforeFlow();
		}

		/// <summary>
		/// Sets up story and dungeon objective lists.
		/// </summary>
		private void InstantiateStoryObjectives()
		{
			if (null == QuestObjectivesPrefab)
			{
				throw new Exception("No QuestObjectivesPrefab?");
			}
			if (null == ObjectivesTransform)
			{
				throw new Exception("no ObjectivesTransform?");
			}

			// Create story objectives
			GameObject questObjectivesGO = Instantiate(QuestObjectivesPrefab);
			questObjectivesGO.transform.SetParent(ObjectivesTransform, false);

			// Anchors spanning zero to one, with zero offsets, stretch the objectives view to fill
			// ObjectivesTransform exactly.
			RectTransform rt = questObjectivesGO.GetComponent<RectTransform>();
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.offsetMin = Vector2.zero;
			rt.offsetMax = Vector2.zero;
			MenuQuestObjectives = questObjectivesGO.GetComponent<MenuQuestObjectives>();
			// Buttons start non-interactive and hidden. The state machine reveals them one every
			// 0.33 seconds and enables them only after all rewards have finished counting.
			MenuQuestObjectives.DisableButtons();

			// Set all objective buttons to inactive
			foreach (Button button in MenuQuestObjectives.ObjectiveButtons)
			{
				button.gameObject.SetActive(false);
			}
		}

		private void SetupObjectives(List<MenuQuestObjectives.QuestObjectiveReport> questObjectives)
		{
			if (null != questObjectives)
			{
				// Cleared first so a reused list does not keep objectives from an earlier level.
				StoryObjectives.Clear();
				foreach (var questObjective in questObjectives)
				{
					StoryObjectives.Add(questObjective.Objective);
				}
				MenuQuestObjectives.Refresh(questObjectives);
			}
		}

		/// <summary>
		/// Experience is shown against the old level's requirement, matching the point where the
		/// animation begins.
		/// </summary>
		public void InitializeResourcesUIBeforeFlow()
		{
			// Initialize the ui back to the previous values
			MightyMenuSystem.Instance.UpdateGoldCounter(m_oldGold);
			MightyMenuSystem.Instance.UpdateExperienceCounter(
				m_oldExp, PlayerProfile.Experience.GetExperienceRequiredToLevelUp((ushort)m_oldLevel));
			MightyMenuSystem.Instance.UpdatePlayerLevelText((ushort)m_oldLevel);
		}
		// -------------------------------------------------------------------------------
		private sealed class DungeonCompleteFSM : FlexibleFSM
		{
			/// <summary>
			/// At run time the states go Show_ObjectivesCompleted, Animate_ReceivedExperience,
			/// WaitForLevelUpToStabilize, Animate_ReceivedCoins, Animate_ReceivedHard,
			/// WaitForObjectivesPopupInput, then Done. Only a next-button tap leaves
			/// WaitForObjectivesPopupInput. Handlers are named OnEnter, OnUpdate or OnLeave plus
			/// the state name.
			/// </summary>
			private enum DungeonCompleteStates
			{
				Idle,
				Show_ObjectivesCompleted,
				Animate_ReceivedExperience,
				Animate_ReceivedCoins,
				Animate_ReceivedHard,
				WaitForLevelUpToStabilize,
				WaitForObjectivesPopupInput,
				Done
			}

			private LevelCompleteUI m_levelCompleteUI;
			private LevelUpPopup m_levelUpPopup;
			/// <summary>
			/// The timer starts at zero, so the first button appears on the first update.
			/// </summary>
			private int m_currentObjectiveButtonIndex;
			private float m_timeRemainingBeforeObjectiveButtonReveal;
			private const float c_objectiveRevealTickDuration = 0.33f;

			/// <summary>
			/// Throws when the menu system does not exist yet, because the level-up popup reference
			/// is read from it here.
			/// </summary>
			public DungeonCompleteFSM(LevelCompleteUI dungeonCompleteFlow)
			{
				if (!MightyMenuSystem.IsCreated())
				{
					throw new Exception("MightyMenuSystem not created!");
				}
				CreateStatesFromEnum(typeof(DungeonCompleteStates));
				InitialState = (int)DungeonCompleteStates.Idle;
				m_levelCompleteUI = dungeonCompleteFlow;
				m_levelUpPopup = MightyMenuSystem.Instance.LevelUpPopup;
			}

			public void StartFlow()
			{
				// Removing listeners first stops a reused button from also calling an earlier
				// state machine.
				m_levelCompleteUI.m_nextButton.onClick.RemoveAllListeners();
				m_levelCompleteUI.m_nextButton.onClick.AddListener(OnPopupNextTapped);
				State = (int)DungeonCompleteStates.Show_ObjectivesCompleted;
			}

			void OnEnterShow_ObjectivesCompleted()
			{
				m_levelCompleteUI.gameObject.SetActive(true);
			}

			/// <summary>
			/// Adding the tick duration, rather than assigning it, carries over any overshoot. With
			/// three objectives, buttons 0, 1 and 2 appear at about 0, 0.33 and 0.66 seconds. After
			/// index 2 (Count - 1) the state moves on to the experience animation.
			/// </summary>
			void OnUpdateShow_ObjectivesCompleted()
			{
				m_timeRemainingBeforeObjectiveButtonReveal -= Time.deltaTime;
				if (m_timeRemainingBeforeObjectiveButtonReveal <= 0.0f)
				{
					RevealObjectiveButton(m_currentObjectiveButtonIndex);

					if (null == m_levelCompleteUI.StoryObjectives ||
						m_currentObjectiveButtonIndex >= m_levelCompleteUI.StoryObjectives.Count - 1)
					{
						State = (int)DungeonCompleteStates.Animate_ReceivedExperience;
					}
					else
					{
						m_currentObjectiveButtonIndex++;
						m_timeRemainingBeforeObjectiveButtonReveal += c_objectiveRevealTickDuration;
					}
				}
			}

			private void RevealObjectiveButton(int questObjectiveIndex)
			{
				m_levelCompleteUI.MenuQuestObjectives.ObjectiveButtons[questObjectiveIndex].gameObject.SetActive(true);
			}

			/// <summary>
			/// Only here do the objective buttons and the next button become usable.
			/// </summary>
			void OnEnterWaitForObjectivesPopupInput()
			{
				m_levelCompleteUI.MenuQuestObjectives.EnableButtons();
				m_levelCompleteUI.m_nextButton.enabled = true;
			}

			/// <summary>
			/// Closes any tooltip, disables the next button and hides the panel before Done fires
			/// the end callback.
			/// </summary>
			void OnLeaveWaitForObjectivesPopupInput()
			{
				MightyMenuSystem.Instance.HideToolTip();
				m_levelCompleteUI.m_nextButton.enabled = false;
				m_levelCompleteUI.gameObject.SetActive(false);
			}

			/// <summary>
			/// The value text uses the BigNumber format.
			/// </summary>
			public void AddPrefab(Sprite rewardIcon, uint value)
			{
				GameObject reward = Instantiate(
					m_levelCompleteUI.m_rewardPrefab, m_levelCompleteUI.RewardsLayout, false);
				Transform rewardIconObject = reward.transform.GetChild(0);
				Image image = rewardIconObject.GetComponent<Image>();
				image.sprite = rewardIcon;
				Transform valueTextObject = reward.transform.GetChild(1);
				Text text = valueTextObject.GetComponent<Text>();
				text.text = NumberFormatter.Format(value, NumberFormatter.NumberFormat.BigNumber);
			}

			/// <summary>
			/// Spreading 1.2 seconds over 15 ticks gives one tick every 0.08 seconds, each adding
			/// one fifteenth of the amount.
			/// </summary>
			private static float s_ResourceDistributionDuration = 1.2f;
			private static int s_NbResourceDistributionTicks = 15;
			private static float s_ResourceDistributionTickDuration = s_ResourceDistributionDuration / s_NbResourceDistributionTicks;

			private float m_resourceAmountPerTick;
			private float m_temporaryResourceCounter;
			private float m_remainingResourceToDistribute;
			private float m_remainingTimeBeforeResourceDistributionTick;
			private uint m_targetResourceAmount;

			private delegate void UpdateResourceCounter(uint playerResourceValue, uint gainedValue);
			private UpdateResourceCounter m_updateResourceCounterDelegate;

			/// <summary>
			/// Zeroing the tick timer makes the first update tick at once. The per-tick share is a
			/// float, so amounts not divisible by 15 move in fractional steps that are truncated
			/// when displayed.
			/// </summary>
			private void InitializeResourceDistribution(uint oldResourceAmount, uint resourceAmountToDistribute, UpdateResourceCounter updateResourceCounterDelegate)
			{
				m_updateResourceCounterDelegate = updateResourceCounterDelegate;
				m_temporaryResourceCounter = oldResourceAmount;
				m_remainingResourceToDistribute = resourceAmountToDistribute;
				m_targetResourceAmount = oldResourceAmount + resourceAmountToDistribute;
				m_resourceAmountPerTick = m_remainingResourceToDistribute / s_NbResourceDistributionTicks;
				m_remainingTimeBeforeResourceDistributionTick = 0.0f;
			}

			/// <summary>
			/// Returns true once the remaining amount is one share or less. That last share is
			/// forced through an extra tick, and then the exact target is reported, which undoes
			/// any float truncation. Example: old 1000 and gain 300 give 20 per tick. After 14
			/// ticks the counter is 1280 with 20 left, so the same update forces the counter to
			/// 1300 and reports 1300. A gain of zero finishes on the first update.
			/// </summary>
			private bool UpdateResourceDistribution(float dt)
			{
				m_remainingTimeBeforeResourceDistributionTick -= dt;
				if (m_remainingTimeBeforeResourceDistributionTick <= 0.0f)
				{
					_ResourceDistributionTick();
				}

				if (m_remainingResourceToDistribute <= m_resourceAmountPerTick)
				{
					m_remainingResourceToDistribute = m_resourceAmountPerTick;
					_ResourceDistributionTick();
					m_updateResourceCounterDelegate(m_targetResourceAmount, 0);
					return true;
				}
				return false;
			}

			/// <summary>
			/// Resets the timer to the full 0.08 seconds without carrying overshoot, so at most one
			/// timed tick runs per update.
			/// </summary>
			private void _ResourceDistributionTick()
			{
				m_remainingTimeBeforeResourceDistributionTick = s_ResourceDistributionTickDuration;
				m_temporaryResourceCounter += m_resourceAmountPerTick;
				m_remainingResourceToDistribute -= m_resourceAmountPerTick;
				m_updateResourceCounterDelegate((uint)m_temporaryResourceCounter, (uint)m_remainingResourceToDistribute);
			}

			private bool m_anyLevelUp;

			private void OnEnterAnimate_ReceivedExperience()
			{
				m_anyLevelUp = false;

				uint originalExp = m_levelCompleteUI.m_oldExp;
				uint expToDistribute = m_levelCompleteUI.m_collectedExperience;
				AddPrefab(m_levelCompleteUI.m_rewardIconExperience, m_levelCompleteUI.m_collectedExperience);
				InitializeResourceDistribution(originalExp, expToDistribute, UpdateExperienceCounters);
			}

			/// <summary>
			/// Each crossed level subtracts its requirement from both the shown XP and the final
			/// target. Resetting m_temporaryResourceCounter to the remainder keeps later ticks
			/// relative to the new level. Example: level 1 needs 100, old XP is 80 and gain is 60,
			/// giving 4 per tick. On the fifth tick the counter reaches 100, the popup is asked for
			/// level 2, the panel hides, and counting resumes from 0 toward a target of 40.
			/// </summary>
			private void UpdateExperienceCounters(uint playerXP, uint gainedXP)
			{
				ushort level = (ushort)m_levelCompleteUI.m_oldLevel;

				while (playerXP >= m_levelCompleteUI.PlayerProfile.Experience.GetExperienceRequiredToLevelUp(level))
				{
					// Get over the line !
					playerXP -= m_levelCompleteUI.PlayerProfile.Experience.GetExperienceRequiredToLevelUp(level);
					m_targetResourceAmount -= m_levelCompleteUI.PlayerProfile.Experience.GetExperienceRequiredToLevelUp(level);
					level++;
					m_levelUpPopup.LevelUp(level);
					m_levelCompleteUI.gameObject.SetActive(false);
					// Set the old XP to the remaining value
					m_temporaryResourceCounter = playerXP;
					m_anyLevelUp = true;
				}
				// Stored back so the next call starts from the level already reached instead of
				// crossing it again.
				m_levelCompleteUI.m_oldLevel = level;
				MightyMenuSystem.Instance.UpdateExperienceCounter(
					playerXP, m_levelCompleteUI.PlayerProfile.Experience.GetExperienceRequiredToLevelUp(level));
				MightyMenuSystem.Instance.UpdatePlayerLevelText(level);
			}

			/// <summary>
			/// Once distribution finishes, the flow waits for any level-up popups before moving on
			/// to currencies.
			/// </summary>
			private void OnUpdateAnimate_ReceivedExperience()
			{
				if (UpdateResourceDistribution(Time.deltaTime))
				{
					MightyMenuSystem.Instance.UpdateExperienceUI();
					State = (int)DungeonCompleteStates.WaitForLevelUpToStabilize;
				}
			}

			private void OnLeaveAnimate_ReceivedExperience()
			{
			}

			/// <summary>
			/// The panel was hidden at each level-up. It returns only when the popup has no queued
			/// levels and is closed, so coins do not start counting under an open popup.
			/// </summary>
			private void OnUpdateWaitForLevelUpToStabilize()
			{
				if (m_levelUpPopup.IsStable)
				{
					m_levelCompleteUI.gameObject.SetActive(true);
					MightyMenuSystem.Instance.UpdateCurrencyUI();
					State = (int)DungeonCompleteStates.Animate_ReceivedCoins;
				}
			}

			private void OnEnterAnimate_ReceivedCoins()
			{
				uint originalGold = m_levelCompleteUI.m_oldGold;
				uint goldToDistribute = m_levelCompleteUI.m_collectedSoftCurrency;
				AddPrefab(m_levelCompleteUI.m_rewardIconSoftCurrency, m_levelCompleteUI.m_collectedSoftCurrency);
				InitializeResourceDistribution(originalGold, goldToDistribute, UpdateGoldCounters);
			}

			private void UpdateGoldCounters(uint playerGold, uint gainedGold)
			{
				MightyMenuSystem.Instance.UpdateGoldCounter(playerGold);
			}

			private void OnUpdateAnimate_ReceivedCoins()
			{
				if (UpdateResourceDistribution(Time.deltaTime))
				{
					State = (int)DungeonCompleteStates.Animate_ReceivedHard;
				}
			}

			private void OnLeaveAnimate_ReceivedCoins()
			{
			}

			private void OnEnterAnimate_ReceivedHard()
			{
				uint originalHard = m_levelCompleteUI.m_oldHard;
				uint hardToDistribute = m_levelCompleteUI.m_collectedHard;
				AddPrefab(m_levelCompleteUI.m_rewardIconHardCurrency, m_levelCompleteUI.m_collectedHard);
				InitializeResourceDistribution(originalHard, hardToDistribute, UpdateHardCounters);
			}

			private void UpdateHardCounters(uint playerHard, uint gainedHard)
			{
				MightyMenuSystem.Instance.UpdateGemsCounter(playerHard);
			}

			private void OnUpdateAnimate_ReceivedHard()
			{
				if (UpdateResourceDistribution(Time.deltaTime))
				{
					State = (int)DungeonCompleteStates.WaitForObjectivesPopupInput;
				}
			}

			private void OnLeaveAnimate_ReceivedHard()
			{
			}

			/// <summary>
			/// Taps in any other state are ignored, so the flow cannot end before hard currency has
			/// finished counting.
			/// </summary>
			public void OnPopupNextTapped()
			{
				if (State == (int)DungeonCompleteStates.WaitForObjectivesPopupInput)
				{
					State = (int)DungeonCompleteStates.Done;
				}
			}

			/// <summary>
			/// OnFlowEnded unregisters from updates before it calls the end callback.
			/// </summary>
			void OnEnterDone()
			{
				m_levelCompleteUI.OnFlowEnded();
			}
		}
	}
}

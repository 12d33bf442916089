/*
 * Shows the level-up popup, queuing levels that arrive while it is open and presenting each level
 * as one or more pages. For a level, Refresh asks the level-up manager for its currency rewards,
 * skills and game modes. It queues one step per new skill plus one step for all new game modes, or
 * a single rewards step when there are neither. Each tap on next runs OnNextTapped, which starts
 * the next step, then the next queued level, and finally hides the popup. Every step applies a
 * layout configuration that reshapes the popup and temporarily disables listed objects, after
 * restoring those the previous step disabled.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class LevelUpPopup : MonoBehaviour
	{
		/// <summary>
		/// Rich-text line where {0} is the hex of m_newFeatureNameColor, without the '#' that the
		/// format itself supplies, and {1} is the game mode name.
		/// </summary>
		private const string c_newFeatureTextFormat = "<color=#{0}>{1}</color> Unlocked";

		[SerializeField]
		private Text m_levelText;
		[SerializeField]
		private Transform m_rewardsLayout;
		[SerializeField]
		private GameObject m_rewardPrefab;
		[SerializeField]
		private Sprite m_rewardIconExperience;
		[SerializeField]
		private Sprite m_rewardIconSoftCurrency;
		[SerializeField]
		private Sprite m_rewardIconHardCurrency;
		[SerializeField]
		private GameObject m_newSkillPrefab;
		[SerializeField]
		private Transform m_newSkillRoot;
		[SerializeField]
		private Transform m_newFeaturesLayout;
		[SerializeField]
		private GameObject m_newFeatureTextPrefab;
		[SerializeField]
		private GameObject m_footer;
		[SerializeField]
		private RectTransform m_popupRectTransform;
		[SerializeField]
		private Image m_background;
		/// <summary>
		/// Called once by HidePopup and then cleared. It is null when the popup was opened from the
		/// level queue.
		/// </summary>
		private Action m_onDoneDelegate;

		//----------------------------------------------------------------------
		// Configuration 
		//----------------------------------------------------------------------

		[SerializeField]
		private Color m_newFeatureNameColor = Color.yellow;
		/// <summary>
		/// Recomputed in every ShowPopup, before any step that formats feature names runs.
		/// </summary>
		private string m_newFeatureNameColorHexa;

		/// <summary>
		/// PopupAnchorMaxY replaces the popup's top anchor. Each object in DisabledObjects is
		/// switched off while this configuration is in effect.
		/// </summary>
		[Serializable]
		private struct PopupConfiguration
		{
			public float PopupAnchorMaxY;
			public GameObject[] DisabledObjects;
		};

		private enum PopupConfigurationType
		{
			Default,
			NewSkill,
			Features
		}

		[Header("Configurations")]
		[SerializeField]
		private PopupConfiguration m_configurationDefault = default(PopupConfiguration);
		[SerializeField]
		private PopupConfiguration m_configurationNewSkill = default(PopupConfiguration);
		[SerializeField]
		private PopupConfiguration m_configurationFeatures = default(PopupConfiguration);

		private bool m_footerActiveState = true;
		/// <summary>
		/// Holds the objects the current configuration switched off, with the state to restore. An
		/// object listed twice in one DisabledObjects array makes Add throw. Entries stay after
		/// HidePopup until the next configuration is applied.
		/// </summary>
		private Dictionary<GameObject, bool> m_activityModifiedObjects = new Dictionary<GameObject, bool>();

		//----------------------------------------------------------------------

		// Levels to "Story" and "Gameplay" rewards steps come first.
		// Other special steps (like "New Skill" or "New Gameplay Feature") follow.
		private Queue<LevelUpStep> m_remainingSteps = new Queue<LevelUpStep>();
		/// <summary>
		/// Levels waiting to be shown.
		/// </summary>
		private Queue<uint> m_levelUps = new Queue<uint>();

		[HeaderAttribute("Tutorial requirements:")]
		[SerializeField]
		private Button m_nextButton;
		[NonSerialized]
		private MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();

		//----------------------------------------------------------------------

		public Image Background
		{
			get {
				return m_background;
			}
		}

		/// <summary>
		/// The level-complete flow polls this before it resumes. It becomes true only once the last
		/// queued level's last page has been dismissed.
		/// </summary>
		public bool IsStable
		{
			get {
				return m_levelUps.Count == 0 && !gameObject.activeInHierarchy;
			}
		}

		/// <summary>
		/// A duplicate of a waiting level throws. If the popup is closed, the level is shown at
		/// once. Otherwise it waits until OnNextTapped has run out of steps for the current level.
		/// The tutorial watcher is notified in both cases.
		/// </summary>
		public void LevelUp(uint level)
		{
			if (m_levelUps.Contains(level))
			{
				throw new Exception("level " + level + " already in queue!");
			}
			m_levelUps.Enqueue(level);

			if (!gameObject.activeInHierarchy)
			{
				StartNextLevelUp();
			}
			TutorialWatcherComponent.OnTutorialMilestoneReached();
		}

		void StartNextLevelUp()
		{
			uint newLevel = m_levelUps.Dequeue();
			ShowPopup(newLevel, null);
		}

		public void ShowPopup(uint newLevel, Action onDone)
		{
			m_onDoneDelegate = onDone;

			// The footer's visibility is remembered when the popup opens and restored in HidePopup;
			// a level shown while the popup is open keeps it.
			if (null != m_footer && !gameObject.activeInHierarchy)
			{
				m_footerActiveState = m_footer.activeInHierarchy;
			}

			// Set before Refresh, because Refresh starts the first step, which may format feature
			// names with this color.
			m_newFeatureNameColorHexa = ColorUtility.ToHtmlStringRGB(m_newFeatureNameColor);

			gameObject.SetActive(true);
			Refresh(newLevel);
			MightyMenuSystem.Instance.UpdateCurrencyUI();
		}

		/// <summary>
		/// Steps from a previous level are discarded. Every step gets the same currencies array, so
		/// the level's rewards appear on each page. Example: two new skills and one new game mode
		/// give three pages: skill, skill, then one features page.
		/// </summary>
		void Refresh(uint newLevel)
		{
			if (null != m_footer)
			{
				m_footer.SetActive(false);
			}
			m_levelText.text = newLevel.ToString();

			m_remainingSteps.Clear();

			MightyLevelUpManager levelUpManager = MightyMenuSystem.Instance.LevelUpManager;

			// You must pass an array to GetLevelUpRewards with LevelReward.TotalRewards elements
			uint[] currencies = new uint[(int)LevelReward.TotalRewards];

			List<SkillData> skillsToDisplay = new List<SkillData>();
			List<GameModeId> gameModesToDisplay = new List<GameModeId>();
			levelUpManager.GetLevelUpRewards((int)newLevel, currencies, skillsToDisplay, gameModesToDisplay);

			bool bNewSkill = skillsToDisplay.Count > 0;
			int numNewGameModes = gameModesToDisplay.Count;
			bool bNewGameMode = numNewGameModes > 0;

			if (bNewSkill || bNewGameMode)
			{
				foreach (SkillData skill in skillsToDisplay)
				{
					AddStep(new LevelUpStep_UnlockedSkill(this, PopupConfigurationType.NewSkill, currencies, skill));
				}

				if (bNewGameMode)
				{
					// Game modes are listed by their enum names.
					string[] featureNames = new string[numNewGameModes];
					for (int i = 0; i < numNewGameModes; ++i)
					{
						featureNames[i] = gameModesToDisplay[i].ToString();
					}

					AddStep(new LevelUpStep_UnlockedFeatures(this, PopupConfigurationType.Features, currencies, featureNames));
				}
			}
			else
			{
				AddStep(new LevelUpStep_LevelRewards(this, PopupConfigurationType.Default, currencies));
			}

			StartNextStep();
		}

		private void AddStep(LevelUpStep step)
		{
			m_remainingSteps.Enqueue(step);
		}

		/// <summary>
		/// The delegate is cleared after the call, so a later hide does not run it again.
		/// </summary>
		public void HidePopup()
		{
			if (null != m_footer)
			{
				m_footer.SetActive(m_footerActiveState);
			}
			gameObject.SetActive(false);
			if (null != m_onDoneDelegate)
			{
				m_onDoneDelegate();
				m_onDoneDelegate = null;
			}
		}

		public void OnNextTapped()
		{
			if (m_remainingSteps.Count > 0)
			{
				StartNextStep();
			}
			else if (m_levelUps.Count > 0)
			{
				StartNextLevelUp();
			}
			else
			{
				HidePopup();
			}
		}

		/// <summary>
		/// Throws when no steps remain. Refresh always queues at least one, so its own call
		/// succeeds.
		/// </summary>
		void StartNextStep()
		{
			if (m_remainingSteps.Count <= 0)
			{
				throw new Exception("No remaining steps!");
			}
			LevelUpStep step = m_remainingSteps.Dequeue();
			step.Start();
		}


		private void ApplyConfiguration(PopupConfigurationType popupConfiguration)
		{
			switch (popupConfiguration)
			{
				case PopupConfigurationType.Default:
					ApplyConfiguration(ref m_configurationDefault);
					break;
				case PopupConfigurationType.NewSkill:
					ApplyConfiguration(ref m_configurationNewSkill);
					break;
				case PopupConfigurationType.Features:
					ApplyConfiguration(ref m_configurationFeatures);
					break;
				default:
					throw new ArgumentOutOfRangeException("Unknown PopupConfigurationType : " + popupConfiguration);
			}
		}

		/// <summary>
		/// Restoring the previous configuration's objects first makes each step start from the same
		/// baseline. Only anchorMax.y changes and x is kept. Zero offsets make the rect follow its
		/// anchors exactly. Each object's activeInHierarchy value is recorded for
		/// ResetActivityModifiedObjects to pass back to SetActive.
		/// </summary>
		private void ApplyConfiguration(ref PopupConfiguration popupConfiguration)
		{
			ResetActivityModifiedObjects();
			// Update the anchors of the popup
			float anchorMaxX = m_popupRectTransform.anchorMax.x;
			m_popupRectTransform.anchorMax = new Vector2(anchorMaxX, popupConfiguration.PopupAnchorMaxY);
			// Make sure there are no offsets in the rect transform
			m_popupRectTransform.offsetMin = Vector2.zero;
			m_popupRectTransform.offsetMax = Vector2.zero;
			// Disable the unused objects according to the configuration
			foreach (var currentGO in popupConfiguration.DisabledObjects)
			{
				m_activityModifiedObjects.Add(currentGO, currentGO.activeInHierarchy);
				currentGO.SetActive(false);
			}
		}

		private void ResetActivityModifiedObjects()
		{
			foreach (var modifiedObject in m_activityModifiedObjects)
			{
				modifiedObject.Key.SetActive(modifiedObject.Value);
			}

			m_activityModifiedObjects.Clear();
		}

		public MightyTutorialWatcherComponent TutorialWatcherComponent
		{
			get {
				return m_tutorialWatcherComponent;
			}
		}

		public Button NextButton
		{
			get {
				return m_nextButton;
			}
		}
		// -------------------------------------------------------------------------------
		private abstract class LevelUpStep
		{
			protected LevelUpPopup m_levelUpPopup;
			private PopupConfigurationType m_popupConfiguration;

			public LevelUpStep(LevelUpPopup levelUpPopup, PopupConfigurationType popupConfiguration)
			{
				m_levelUpPopup = levelUpPopup;
				m_popupConfiguration = popupConfiguration;
			}

			/// <summary>
			/// Subclasses call this first so the layout is in place before they add content.
			/// </summary>
			public virtual void Start()
			{
				m_levelUpPopup.ApplyConfiguration(m_popupConfiguration);
			}
		}
		// -------------------------------------------------------------------------------
		private class LevelUpStep_LevelRewards : LevelUpStep
		{
			private uint m_experience;
			private uint m_softCurrency;
			private uint m_hardCurrency;

			/// <summary>
			/// Reads the three amounts by LevelReward index, so currencies must reach those
			/// indices.
			/// </summary>
			public LevelUpStep_LevelRewards(LevelUpPopup levelUpPopup, PopupConfigurationType popupConfiguration, uint[] currencies) :
				base(levelUpPopup, popupConfiguration)
			{
				m_experience = currencies[(int)LevelReward.Experience];
				m_softCurrency = currencies[(int)LevelReward.SoftCurrency];
				m_hardCurrency = currencies[(int)LevelReward.HardCurrency];
			}

			/// <summary>
			/// Old reward entries are destroyed, then one entry is added per non-zero amount, in
			/// the order hard currency, soft currency, experience. A level with no currency rewards
			/// shows an empty layout.
			/// </summary>
			public override void Start()
			{
				base.Start();

				TransformHelper.DestroyChildren(m_levelUpPopup.m_rewardsLayout);

				//--- Gain Hard
				if (m_hardCurrency > 0)
				{
					AddPrefab(m_levelUpPopup.m_rewardIconHardCurrency, m_hardCurrency);
				}
				//--- Gain Soft
				if (m_softCurrency > 0)
				{
					AddPrefab(m_levelUpPopup.m_rewardIconSoftCurrency, m_softCurrency);
				}
				//--- Gain Exp
				if (m_experience > 0)
				{
					AddPrefab(m_levelUpPopup.m_rewardIconExperience, m_experience);
				}
			}

			/// <summary>
			/// The reward prefab needs an Image on child 0 and a Text on child 1.
			/// </summary>
			private void AddPrefab(Sprite rewardIcon, uint value)
			{
				GameObject reward = Instantiate(
					m_levelUpPopup.m_rewardPrefab, m_levelUpPopup.m_rewardsLayout, false);
				Transform rewardIconObject = reward.transform.GetChild(0);
				Image image = rewardIconObject.GetComponent<Image>();
				image.sprite = rewardIcon;
				Transform valueTextObject = reward.transform.GetChild(1);
				Text text = valueTextObject.GetComponent<Text>();
				text.text = NumberFormatter.Format(value, NumberFormatter.NumberFormat.BigNumber);
			}
		}
		// -------------------------------------------------------------------------------
		private sealed class LevelUpStep_UnlockedSkill : LevelUpStep_LevelRewards
		{
			public SkillData m_skillData;

			public LevelUpStep_UnlockedSkill(LevelUpPopup levelUpPopup, PopupConfigurationType popupConfiguration,
				uint[] currencies, SkillData skill) :
				base(levelUpPopup, popupConfiguration, currencies)
			{
				m_skillData = skill;
			}

			/// <summary>
			/// After the base step draws the currencies, any previously shown skill is replaced by
			/// a fresh display scaled to fit m_newSkillRoot.
			/// </summary>
			public override void Start()
			{
				base.Start();

				TransformHelper.DestroyChildren(m_levelUpPopup.m_newSkillRoot);

				var skillGameObject = Instantiate(m_levelUpPopup.m_newSkillPrefab);
				skillGameObject.transform.SetParent(m_levelUpPopup.m_newSkillRoot, false);
				UITools.FitToParentHomothetically(skillGameObject, m_levelUpPopup.m_newSkillRoot.gameObject);

				var skillDisplay = skillGameObject.GetComponent<SkillDisplay>();
				skillDisplay.Refresh(m_skillData);
			}
		}
		// -------------------------------------------------------------------------------
		private sealed class LevelUpStep_UnlockedFeatures : LevelUpStep_LevelRewards
		{
			private string[] m_featureNames;

			public LevelUpStep_UnlockedFeatures(LevelUpPopup levelUpPopup, PopupConfigurationType popupConfiguration,
				uint[] currencies, string[] featureNames) :
				base(levelUpPopup, popupConfiguration, currencies)
			{
				// Cloned so later writes to the caller's array do not change this step.
				m_featureNames = (string[])featureNames.Clone();
			}

			/// <summary>
			/// Each game mode gets its own text line under m_newFeaturesLayout, colored with the
			/// hex that ShowPopup stored.
			/// </summary>
			public override void Start()
			{
				base.Start();

				TransformHelper.DestroyChildren(m_levelUpPopup.m_newFeaturesLayout);
				foreach(var currentFeatureName in m_featureNames)
				{
					var newFeatureTextGO = Instantiate(m_levelUpPopup.m_newFeatureTextPrefab, m_levelUpPopup.m_newFeaturesLayout, false);
					var newFeatureText = newFeatureTextGO.GetComponent<Text>();
					newFeatureText.text = String.Format(c_newFeatureTextFormat,
						m_levelUpPopup.m_newFeatureNameColorHexa, currentFeatureName);
				}

			}
		}
	}
}

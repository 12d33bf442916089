/*
 * Drives the upgrade section of a gear details popup: it offers a one-level and a max-level
 * upgrade mode, previews the resulting stats and wires the shared upgrade button to the chosen
 * action. RefreshModule precomputes both costs and target levels, then replays the last selected
 * mode through SwitchUpgradeMode, which updates the button, the stats preview and the mode button
 * visuals together. Tapping the enabled upgrade button calls UpgradeOneLevel or UpgradeMaxLevel,
 * which spend through the player profile, then refresh the popup, currency UI and equipment
 * listeners and mark the profile dirty. ResetModule clears the remembered mode so the next refresh
 * starts with no mode selected.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelroLor
{
    public class GearDetailsUpgradeModule : GearDetailsModule
    {
        [Header("Upgrade button")]
        [SerializeField]
        private GearUpgradeButton m_upgradeButton;
        [SerializeField]
        private Text[] m_oneLevelButtonTexts;
        [SerializeField]
        private Button m_oneLevelButton;
        [SerializeField]
        private Text[] m_maxLevelButtonTexts;
        [SerializeField]
        private Button m_maxLevelButton;
        /// <summary>
        /// Cost, target rank and level, and click action for the one-level mode; rebuilt on every
        /// RefreshModule.
        /// </summary>
        private GearUpgradeCostAndResult m_upgradeOneCostResult;
        /// <summary>
        /// Same data for the max-level mode; its UpgradeLevel is the target reported by the
        /// profile's ComputeUpgradeMax, and UpgradeMaxLevel derives the level count from it.
        /// </summary>
        private GearUpgradeCostAndResult m_upgradeMaxCostResult;
        /// <summary>
        /// Mode currently displayed; SwitchUpgradeMode compares against it so that choosing the
        /// active mode again toggles it off.
        /// </summary>
        private UpgradeMode m_currentUpgradeMode;
        /// <summary>
        /// Mode to restore on the next RefreshModule; cleared only by ResetModule.
        /// </summary>
        private UpgradeMode m_savedUpgradeMode;

        [Header("Upgrade mode buttons")]
        [SerializeField]
        private UpgradeModeButtonState m_modeButtonStateNotSelected = default(UpgradeModeButtonState);
        [SerializeField]
        private UpgradeModeButtonState m_modeButtonStateSelected = default(UpgradeModeButtonState);

        public Button ButtonOneLevel
        {
            get
            {
                return m_oneLevelButton;
            }
        }
        public GearUpgradeButton ButtonUpgrade
        {
            get
            {
                return m_upgradeButton;
            }
        }

        public enum UpgradeMode
        {
            None,
            OneLevel,
            MaxLevel,
        }

        [Serializable]
        private struct UpgradeModeButtonState
        {
            public Color TextColor;
            public Color TextShadowColor;
            public Sprite ButtonSprite;
        }


        /// <summary>
        /// All three checks must pass: the popup offers the Upgrade feature, the gear is
        /// upgradeable, and the gear can be upgraded right now; any failing check returns false.
        /// </summary>
        public override bool CanActivate(Gear gear, GearDetailsPopup popup)
        {
            // Check if the popup supports the feature
            if (!popup.HasFeature(GearDetailsPopup.AvailableFeatures.Upgrade))
            {
                return false;
            }

            // Check if the gear supports the feature
            if (!gear.IsUpgradeable())
            {
                return false;
            }

            // Check if the module supports the condition
            if (gear.CanUpgrade())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs after a successful upgrade so the popup, the currency display and equipment
        /// listeners see the new level, and flags the profile so it is saved later.
        /// </summary>
        private void OnUpgradeUsed()
        {
            Popup.OnFeatureUsed(GearDetailsPopup.AvailableFeatures.Upgrade);

            Popup.RefreshPopup();
            MightyMenuSystem.Instance.UpdateCurrencyUI();
            MightyMenuSystem.Instance.OnPlayerEquipmentChanged();

            MightyGlobalData.Instance.PlayerProfile.IsDirty = true;
        }

        public override void ResetModule()
        {
            m_savedUpgradeMode = UpgradeMode.None;
        }

        protected override void RefreshModule()
        {
            var error = MightyGlobalData.Instance.PlayerProfile.CanUpgradeGear(Gear);

            // Create the structures needed to hold the cost now that we know which modes are available
            m_upgradeOneCostResult = new GearUpgradeCostAndResult();
            m_upgradeOneCostResult.Cost = new MightyResourcesPack();
            // Soft-currency cost of exactly one level; the target is the current UpgradeLevel plus
            // one, e.g. level 4 targets 5.
            m_upgradeOneCostResult.Cost.AddCurrency(MightyCurrencyType.Soft, GearSystemData.ComputeUpgradeCost(Gear, 1));
            m_upgradeOneCostResult.RankLevel = Gear.RankLevel;
            m_upgradeOneCostResult.UpgradeLevel = (ushort)(Gear.UpgradeLevel + 1);
            m_upgradeOneCostResult.Action = UpgradeOneLevel;

            m_upgradeMaxCostResult = new GearUpgradeCostAndResult();
            m_upgradeMaxCostResult.Cost = new MightyResourcesPack();
            m_upgradeMaxCostResult.RankLevel = Gear.RankLevel;
            m_upgradeMaxCostResult.Action = UpgradeMaxLevel;
            // Fills the max cost pack and target level in one call; the out argument replaces the
            // empty pack created just above.
            MightyGlobalData.Instance.PlayerProfile.ComputeUpgradeMax(Gear, out m_upgradeMaxCostResult.Cost, out m_upgradeMaxCostResult.UpgradeLevel);

            // Force a refresh
            m_currentUpgradeMode = UpgradeMode.None;
            // Because the current mode was just reset to None, a saved OneLevel or MaxLevel is
            // applied instead of being toggled off; a saved None redisplays the empty state.
            SwitchUpgradeMode(m_savedUpgradeMode);
        }

        public void SelectPlusOneLevelMode()
        {
            SwitchUpgradeMode(UpgradeMode.OneLevel);
        }

        public void SelectMaxLevelMode()
        {
            SwitchUpgradeMode(UpgradeMode.MaxLevel);
        }

        /// <summary>
        /// Single entry point for mode changes: updates the upgrade button, asks the popup to
        /// preview stats at the resulting level, restyles both mode buttons and records the mode as
        /// both current and saved. Example: with OneLevel active, choosing OneLevel again yields
        /// None.
        /// </summary>
        private void SwitchUpgradeMode(UpgradeMode newMode)
        {
            // Deselect the mode when it is selected again
            if (newMode == m_currentUpgradeMode)
            {
                newMode = UpgradeMode.None;
            }

            switch(newMode)
            {
                case UpgradeMode.None:
                    // No mode: cost 0 hides the cost label, the button is disabled and gets no
                    // listener, so a null action is accepted.
                    m_upgradeButton.Refresh(0, true, false, null);
                    Popup.UpdateStats(Gear.StatsLevel);
                    break;
                case UpgradeMode.OneLevel:
                    RefreshUpgradeButton(ref m_upgradeOneCostResult);
                    Popup.UpdateStats(Gear.StatsLevel + 1);
                    break;
                case UpgradeMode.MaxLevel:
                    RefreshUpgradeButton(ref m_upgradeMaxCostResult);
                    // The preview offset equals the levels gained, e.g. UpgradeLevel 3 with a max
                    // target of 7 previews StatsLevel + 4.
                    Popup.UpdateStats(Gear.StatsLevel + (m_upgradeMaxCostResult.UpgradeLevel - Gear.UpgradeLevel));
                    break;
                default:
                    throw new Exception("Unknown mode : " + newMode);
            }

            UpdateButtonState(m_oneLevelButton, m_oneLevelButtonTexts, newMode == UpgradeMode.OneLevel);
            UpdateButtonState(m_maxLevelButton, m_maxLevelButtonTexts, newMode == UpgradeMode.MaxLevel);

            m_currentUpgradeMode = newMode;
            m_savedUpgradeMode = newMode;
        }

        /// <summary>
        /// Swaps the button sprite and each text's color and shadow color; each text is expected to
        /// carry a Shadow component, since the GetComponent result is used directly.
        /// </summary>
        private void UpdateButtonState(Button button, Text[] buttonTexts, bool selected)
        {
            UpgradeModeButtonState state = selected ? m_modeButtonStateSelected : m_modeButtonStateNotSelected;

            button.image.sprite = state.ButtonSprite;
            foreach(Text text in buttonTexts)
            {
                text.color = state.TextColor;

                Shadow shadow = text.GetComponent<Shadow>();
                shadow.effectColor = state.TextShadowColor;
            }
        }

        /// <summary>
        /// The button is enabled only when the player holds enough soft currency; the cost is still
        /// shown, colored by the same check, when it cannot be paid.
        /// </summary>
        private void RefreshUpgradeButton(ref GearUpgradeCostAndResult upgradeCostResult)
        {
            uint upgradeCost = upgradeCostResult.Cost.SoftCurrency;

            bool validCost = MightyGlobalData.Instance.PlayerProfile.Resources.HasEnoughCurrency(MightyCurrencyType.Soft, upgradeCost);

            UnityAction action = upgradeCostResult.Action;
            bool buttonEnabled = validCost;

            // Forward
            m_upgradeButton.Refresh(upgradeCost, validCost, buttonEnabled, action);
        }

        private void UpgradeOneLevel()
        {
            UpgradeGear(1);
        }

        /// <summary>
        /// Upgrades by the gap between the precomputed max target and the current level; if that
        /// gap is 0, UpgradeGear throws.
        /// </summary>
        private void UpgradeMaxLevel()
        {
            int nbLevels = m_upgradeMaxCostResult.UpgradeLevel - Gear.UpgradeLevel;

            UpgradeGear(nbLevels);
        }

        /// <summary>
        /// Plays the button sound, rejects counts below 1, spends through the player profile, then
        /// runs the post-upgrade refresh.
        /// </summary>
        private void UpgradeGear(int nbLevels = 1)
        {
            MightyMenuSystem.Instance.SharedAudio.PlayButtonReleased(false);

            if(nbLevels < 1)
            {
                throw new ArgumentOutOfRangeException("nbLevels must be strictly positive. 1 > " + nbLevels);
            }

            MightyGlobalData.Instance.PlayerProfile.UpgradeGear(Gear, (uint)nbLevels);
            OnUpgradeUsed();
        }
    }
}

/*
 * Confirmation popup for recycling a gear: it shows a copy of the gear's card, its metascore and
 * main stats, and a preview of the soft currency and materials recycling could give. ShowPopup
 * replaces the card copy, stores the gear and a quit callback, rebuilds everything through
 * _Refresh and activates the popup. OnYesTapped computes the actual recycle results into the
 * shared static buffer, reports them for tracking, applies them to the profile and saves it, shows
 * the recycled popup, hides itself and calls back with true; OnNoTapped hides and calls back with
 * false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{    
    public class GearSellPopupUI : MonoBehaviour
    {
        [SerializeField]
        private RectTransform m_mightyCardAnchor;
        [SerializeField]
        private Text m_metascoreText;
        [SerializeField]
        private RectTransform m_statsLayout;
        [SerializeField]
        private GameObject m_gearStatsPrefab;
        [SerializeField]
        private RectTransform m_recycledMaterialsLayout;
        [SerializeField]
        private GameObject m_recycledMaterialPrefab;
        [SerializeField]
        private GameObject m_potentialMaterialsRoot;
        [SerializeField]
        private Text m_softCurrencyText;

        private MightyCard m_mightyCard;
        private Gear m_gear;
        /// <summary>
        /// Called once per answer, with true after recycling and false on cancel; it is invoked
        /// without a null check, so ShowPopup must receive a callback.
        /// </summary>
        private Action<bool> m_onQuitCallback;

        /// <summary>
        /// Static buffer used for both the preview and the final results; it is cleared before each
        /// preview computation so earlier values do not carry over.
        /// </summary>
        static GearRecycleResults s_recycleResults = new GearRecycleResults();

        /// <summary>
        /// Display order of the stat rows; only these four stats are listed, and STR is shown as
        /// DPS.
        /// </summary>
        static GameStats[] s_statsOrder = new[]
        {
            GameStats.STR,
            GameStats.CHD,
            GameStats.HP,
            GameStats.DEF
        };

        public void ShowPopup(MightyCard cardToCopy, Gear gear, Action<bool> onQuitCallback)
        {
            s_recycleResults.Clear();

            // A fresh card copy replaces the previous opening's one and is parented under the anchor.
            if (m_mightyCard != null)
            {
                Destroy(m_mightyCard.gameObject);
            }
            m_mightyCard = MightyCardData.InstantiateMightyCard(CardFormat.Normal, cardToCopy);
            m_gear = gear;
            m_onQuitCallback = onQuitCallback;

            _Refresh();

            gameObject.SetActive(true);
        }

        public void HidePopup()
        {
            gameObject.SetActive(false);
        }

        private void _Refresh()
        {
            // Compute and attach a card
            AttachMightyCard();

            // Create recycled material representations
            UpdateRewardsLayout();

            // Create statistics for this gear
            UpdateGearStats();
        }

        /// <summary>
        /// Rebuilds the stat rows: clears the layout, writes the metascore rounded up (e.g. 1234.2
        /// is shown as 1235, with separators), then adds one row for each listed stat whose value
        /// is above zero.
        /// </summary>
        private void UpdateGearStats()
        {
            TransformHelper.DestroyChildren(m_statsLayout);

            // Add metascore and DPS
            float metascore;
            StatsComponent stats;
            GearGenerator.Instance.GetItemInfo(m_gear, out metascore, out stats);
            m_metascoreText.text = NumberFormatter.Format((ulong)Mathf.CeilToInt(metascore), NumberFormatter.NumberFormat.Separators);

            var statsDescList = MightyMenuSystem.Instance.GearStatsUiDescriptionList;

            foreach (GameStats statistic in s_statsOrder)
            {
                float statValue = stats.GetStat(statistic);

                if (statValue > 0f)
                {
                    string statName = statistic.ToString();
                    if (statistic == GameStats.STR)
                    {
                        // this is a special case, the statistic is "DPS" and not "DommagesPerSecondDisplay" as it is loaded from the DB
                        statName = "DPS";
                        // DPS is derived from the equipment type, stats level and full stats, so
                        // the row shows that value instead of the raw STR stat.
                        statValue = GearGenerator.ComputeGearDPS(m_gear.EquipmentType, m_gear.StatsLevel, stats);
                    }

                    // The lookup throws for unknown names; all four names used here (DPS, CHD, HP,
                    // DEF) have entries.
                    var statDesc = statsDescList.GetStatUiDescription(statName);

                    _CreateNewGearStatistic(statDesc, statValue);
                }
            }
        }

        /// <summary>
        /// Stretches the new row over its layout cell with full anchors and zero offsets, then
        /// activates it; the description's name goes in as the third Refresh argument, so it
        /// appears in the row's difference text slot.
        /// </summary>
        private void _CreateNewGearStatistic(GearStatUiDescription statUiDescription, float statValue)
        {
            GameObject statsPrefab = Instantiate(m_gearStatsPrefab);
            GearStatisticUI statisticsUi = statsPrefab.GetComponent<GearStatisticUI>();

            statsPrefab.transform.SetParent(m_statsLayout, false);
            RectTransform rectTransform = statsPrefab.GetComponent<RectTransform>();
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;

            statsPrefab.SetActive(true);

            string textReversed = statUiDescription.ComputeText(statValue);

            statisticsUi.Refresh(statUiDescription.icon, textReversed, statUiDescription.name);
        }

        private void UpdateRewardsLayout()
        {
            s_recycleResults.Clear();
            // Fills the buffer with the potential outcome shown as a preview; OnYesTapped computes
            // the real results separately.
            MightyMenuSystem.Instance.RecycleDropManager.ComputePotentialRecycleResults(m_gear, ref s_recycleResults, 6);

            m_softCurrencyText.text = NumberFormatter.Format(s_recycleResults.SoftCurrency, NumberFormatter.NumberFormat.Separators);

            bool containsMaterials = s_recycleResults.ContainsAnyMaterial();
            m_potentialMaterialsRoot.SetActive(containsMaterials);
            if (containsMaterials)
            {
                // Old material entries are destroyed only when new materials exist; otherwise
                // their root is hidden.
                TransformHelper.DestroyChildren(m_recycledMaterialsLayout);

                for (MaterialType materialType = MaterialType.A_1; materialType < MaterialType.Count; ++materialType)
                {
                    for (MaterialElement materialElement = MaterialElement.Universal; materialElement < MaterialElement.Count; ++materialElement)
                    {
                        if (s_recycleResults.GetMaterialCount(materialType, materialElement) > 0)
                        {
                            AddRecycledMaterial(m_recycledMaterialsLayout, m_recycledMaterialPrefab, materialType, materialElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entries created here show material type and element only, without a count.
        /// </summary>
        private static void AddRecycledMaterial(Transform rewardsLayout, GameObject rewardMaterialPrefab, MaterialType materialType, MaterialElement materialElement)
        {
            GameObject reward = Instantiate(rewardMaterialPrefab, rewardsLayout, false);
            MightyMaterialUI materialUI = reward.GetComponent<MightyMaterialUI>();
            materialUI.Initialize(materialType, materialElement);
        }

        /// <summary>
        /// Requires ShowPopup to have created the card copy; reparents it under the anchor keeping
        /// local values and fits it to the anchor's rect.
        /// </summary>
        private void AttachMightyCard()
        {
            // Check if the card exists
            if (null == m_mightyCard)
            {
                throw new Exception("MightyCard not created!");
            }

            m_mightyCard.transform.SetParent(m_mightyCardAnchor, false);
            RectTransform cardTransform = m_mightyCard.gameObject.GetComponent<RectTransform>();
            UITools.FitToParentHomothetically(cardTransform, m_mightyCardAnchor);
        }

        public void OnYesTapped()
        {
            // Results are computed again rather than reusing the preview, and this buffer then
            // feeds tracking, the profile update and the recycled popup.
            MightyMenuSystem.Instance.RecycleDropManager.ComputeRecycleResults(m_gear, ref s_recycleResults);

            MightyTrackingManager.TrackRecycleEvent(MightyTrackingManager.GetTrackingUniqueId(), m_gear, ref s_recycleResults);
            MightyGlobalData.Instance.PlayerProfile.RecycleGear(m_gear, s_recycleResults);

            MightyGlobalData.Instance.PlayerProfile.IsDirty = true;
            // Saves right after marking dirty, so the recycle is persisted before the result popup
            // is shown.
            SaveManager.Instance.Save(MightyGlobalData.Instance.PlayerProfile);

            MightyMenuSystem.Instance.GearRecycledPopupUI.ShowPopup(s_recycleResults);

            HidePopup();

            m_onQuitCallback(true);
        }

        public void OnNoTapped()
        {
            HidePopup();

            m_onQuitCallback(false);
        }
    }
}

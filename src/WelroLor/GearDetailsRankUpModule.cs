/*
 * Popup module that shows the rank-up cost of the displayed gear and a button that performs the
 * rank-up. It appears only when the popup allows upgrades and the gear is upgradeable and able to
 * rank up. Each refresh rebuilds the material cost buttons from the cost table and compares them
 * with the player's stock. Using the button ranks the gear up through the player profile and
 * refreshes the whole popup.
 */
using Rendavio;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelroLor
{
    public class GearDetailsRankUpModule : GearDetailsModule
    {
        [SerializeField]
        private GearUpgradeButton m_rankUpButton;
        [SerializeField]
        private GameObject m_rankUpMaterialButtonPrefab;
        [SerializeField]
        private RectTransform m_materialsCostLayout;

        /// <summary>
        /// Rebuilt on every refresh, so the cost always matches the gear's current rank.
        /// </summary>
        private GearUpgradeCostAndResult m_rankUpCostResult;

        public override bool CanActivate(Gear gear, GearDetailsPopup popup)
        {
            if (!popup.HasFeature(GearDetailsPopup.AvailableFeatures.Upgrade))
                return false;
            if (!gear.IsUpgradeable())
                return false;
            if (gear.CanRankUp())
                return true;
            return false;

        }


        protected override void RefreshModule()
        {
            // Old material buttons are destroyed before new ones are added, so buttons do not pile
            // up across refreshes.
            TransformHelper.DestroyChildren(m_materialsCostLayout);

            m_rankUpCostResult = new GearUpgradeCostAndResult();
            m_rankUpCostResult.Cost = new MightyResourcesPack();
            m_rankUpCostResult.Action = RankUpGear;

            GearSystemData.GetRankUpCost(Gear, ref m_rankUpCostResult.Cost);

            bool resourcesAvailable = true;
            // Walks the whole material table, type by element, with the loop indices cast to the
            // material enums.
            for (int i = 0; i < 15; ++i)
            {
                for (int j = 0; j < 5; ++j)
                {
                    uint resourcesNeeded = m_rankUpCostResult.Cost.Materials[i, j];
                    uint playerResources = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.Materials[i, j];
                    // Accumulates across every cell: one short material makes the whole rank-up
                    // unavailable. Cells that need nothing always pass, since 0 <= any uint.
                    resourcesAvailable &= resourcesNeeded <= playerResources;
                    // Only materials that are actually needed get a button.
                    if (resourcesNeeded > 0)
                        AddRankUpMaterialButton(m_materialsCostLayout, m_rankUpMaterialButtonPrefab, (MaterialType)i, (MaterialElement)j, resourcesNeeded, playerResources);
                }
            }

            uint GoldCost = m_rankUpCostResult.Cost.SoftCurrency;
            // When materials are missing, the gold cost is shown and checked as 0 instead of the
            // real price.
            if ( !resourcesAvailable )
                GoldCost = 0;
           bool goldIsEnough = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.HasEnoughCurrency(MightyCurrencyType.Soft, GoldCost);

            bool isRankUpAvailable = resourcesAvailable && goldIsEnough;
            UnityAction action = m_rankUpCostResult.Action;
            m_rankUpButton.Refresh(GoldCost, goldIsEnough, isRankUpAvailable, action);
        }

        private void OnUpgradeUsed()
        {
            // Watchers are notified first; RefreshPopup then re-evaluates every module, including
            // whether this one still applies.
            Popup.OnFeatureUsed(GearDetailsPopup.AvailableFeatures.Upgrade);
            Popup.RefreshPopup();
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateCurrencyUI();
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.OnPlayerEquipmentChanged();
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;
        }

        private static void AddRankUpMaterialButton(Transform upgradeInfoLayout, GameObject rankUpMaterialButtonPrefab, MaterialType iMaterialType, MaterialElement iMaterialElement, uint requiredResource, uint playerResource)
        {
            // Created directly under the layout, keeping local layout values.
            GameObject ItemButton = GameObject.Instantiate<GameObject>(rankUpMaterialButtonPrefab, upgradeInfoLayout, false);
            RankUpMaterialButton rankupButton = ItemButton.GetComponent<RankUpMaterialButton>();
            rankupButton.Initialize(requiredResource, playerResource, iMaterialType, iMaterialElement);

        }

        private void RankUpGear()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.SharedAudio.PlayButtonReleased();
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.RankUpGear(Gear);
            OnUpgradeUsed();
        }

    }


}

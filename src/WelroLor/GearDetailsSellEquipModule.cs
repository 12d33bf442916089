/*
 * Popup module holding a sell button and an equip button. Each button is enabled or greyed out
 * from the popup's feature mask and the gear's state. The module shows whenever either feature is
 * allowed.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Behaviour for modularized gear details popup 
    /// contains: sell/equip button.
    /// </summary>
    public class GearDetailsSellEquipModule : GearDetailsModule
    {
        [Header("Buttons")]
        [SerializeField]
        private Button m_sellButton;
        [SerializeField]
        private Button m_equipButton;

        [Header("Common")]
        [SerializeField]
        private Material m_greyOutMaterial;

        public override bool CanActivate(Gear gear, GearDetailsPopup popup)
        {
            if (popup.HasFeature(GearDetailsPopup.AvailableFeatures.Equip))
                return true;
            if (popup.HasFeature(GearDetailsPopup.AvailableFeatures.Sell))
                return true;
            return false;
        }

        protected override void RefreshModule()
        {
            RefreshSellButton();
            RefreshEquipButton();
        }

        private void RefreshSellButton()
        {
            // Selling also needs the gear to be recyclable, a created tutorial manager, and a
            // completed primary tutorial.
            bool active = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.CanRecycleGear(Gear) && Popup.HasFeature(GearDetailsPopup.AvailableFeatures.Sell);
            active &= SingletonMonoBehaviour<MightyTutorialManager>.IsCreated() && SingletonMonoBehaviour<MightyTutorialManager>.Instance.IsPrimaryTutorialCompleted();
            _RefreshButton(m_sellButton, active);
        }

        private void RefreshEquipButton()
        {
            // Gear that is already equipped cannot be equipped again.
            bool active = !Gear.IsEquipped && Popup.HasFeature(GearDetailsPopup.AvailableFeatures.Equip);
            _RefreshButton(m_equipButton, active);
        }

        private void _RefreshButton(Button bton, bool active)
        {
            bton.enabled = active;
            // A disabled button takes the grey material; null restores its default material.
            bton.image.material = active ? null : m_greyOutMaterial;
        }
    }
}

/*
 * Popup module with previous and next controls that forward to the popup's gear list browsing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelroLor
{
    public class GearDetailsSwitchGearModule : GearDetailsModule
    {
      
        public override bool CanActivate(Gear gear, GearDetailsPopup popup)
        {
            // Shown only when the popup holds at least two gears.
            return popup.HasGearList;
        }

        protected override void RefreshModule()
        {
            // nothing to do here
        }

        public void SelectPreviousGear()
        {
            Popup.SelectPreviousGear();
        }

        public void SelectNextGear()
        {
            Popup.SelectNextGear();
        }
    }
}

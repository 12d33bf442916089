/*
 * Appears only in popups with the Upgrade feature, for upgradeable gear that can neither upgrade
 * nor rank up; its refresh does nothing.
 */
namespace WelroLor
{
	public class GearDetailsMaxLevelModule : GearDetailsModule
	{
		#region GearDetailsModule implementation
		public override bool CanActivate(Gear gear, GearDetailsPopup popup)
		{
			if (!popup.HasFeature(GearDetailsPopup.AvailableFeatures.Upgrade))
			{
				return false;
			}

			if (!gear.IsUpgradeable())
			{
				return false;
			}

			if (gear.CanUpgrade())
			{
				return false;
			}

			if (gear.CanRankUp())
			{
				return false;
			}

			return true;
		}

		protected override void RefreshModule()
		{
		}
		#endregion
	}
}

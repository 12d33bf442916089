using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Base behaviour for all gear modules.
    /// <para />
    /// Gear modules are pieces of UI in our gear details which describe one specific aspect
    /// of the gear, and contains controls for the player to interact with it.
    /// </summary>
	public abstract class GearDetailsModule : MonoBehaviour
	{
		private Gear m_gear;
		private GearDetailsPopup m_popup;

		/// <summary>
		/// Is the gear module available for the gear to activate the gear module?
		/// </summary>
		public abstract bool CanActivate(Gear gear, GearDetailsPopup popup);
		/// <summary>
		/// Refresh the feature for the newly displayed gear.
		/// </summary>
		protected abstract void RefreshModule();

		/// <summary>
		/// Gets the gear being used by this gear module.
		/// </summary>
		protected Gear Gear
		{
			get
			{
				return m_gear;
			}
		}

		/// <summary>
		/// Gets the gear details popup which activated this.
		/// </summary>
		protected GearDetailsPopup Popup
		{
			get
			{
				return m_popup;
			}
		}

		#region Public API
		/// <summary>
		/// The gear and popup must be set before RefreshModule, which reads them through the Gear
		/// and Popup properties.
		/// </summary>
		public void ShowModule(Gear gear, GearDetailsPopup popup)
		{
			m_gear = gear;
			m_popup = popup;
			gameObject.SetActive(true);

			RefreshModule();
		}

		/// <summary>
		/// Only deactivates; the stored gear and popup stay until the next ShowModule.
		/// </summary>
		public virtual void HideModule()
		{
			gameObject.SetActive(false);
		}

		public virtual void ResetModule()
		{

		}
		#endregion
	}
}

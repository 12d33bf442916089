/*
 * Shows a gear's affix in the gear details popup, either as locked or as "Level n/max", and offers
 * a fuse button. The button hides the equipment page and popup, pushes a history entry whose back
 * action restores them, and opens FusionMenu. Awake turns the colours into HTML strings that the
 * description formats use.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class GearDetailsAffixModule : GearDetailsModule
	{
		/// <summary>
		/// {0} is the label colour, {1} the text colour and {2} the description; the available
		/// format also takes the level {3} and maximum {4}.
		/// </summary>
		const string c_descriptionTextFormat_locked = "<color=#{0}>Locked:</color> <color=#{1}>{2}</color>";
		const string c_descriptionTextFormat_available = "<color=#{0}>Level {3}/{4}:</color> <color=#{1}>{2}</color>";

		[SerializeField]
		private Text m_descriptionText;

		[SerializeField]
		private Button m_fuseButton;

		private string m_highlightedTextColor_HTML;
		private string m_standardTextColor_HTML;
		private string m_greyedTextColor_HTML;

		[Header("Colors")]
		[SerializeField]
		private Color m_highlightedTextColor = (new Color(252f, 145f, 42f, 255f)) / 255;
		[SerializeField]
		private Color m_standardTextColor = (new Color(0f, 104f, 118f, 255f)) / 255;
		[SerializeField]
		private Color m_greyedTextColor = (new Color(164f, 182f, 182f, 255f)) / 255;

		private GearSlot m_equipmentListGearSlot;
		
		#region MightyBehaviour
		public void Awake()
		{
			m_highlightedTextColor_HTML = ColorUtility.ToHtmlStringRGB(m_highlightedTextColor);
			m_standardTextColor_HTML = ColorUtility.ToHtmlStringRGB(m_standardTextColor);
			m_greyedTextColor_HTML = ColorUtility.ToHtmlStringRGB(m_greyedTextColor);
		}
		#endregion

		#region GearDetailsModule implementation
		public override bool CanActivate(Gear gear, GearDetailsPopup popup)
		{
			// The module is offered only for gear with an affix.
			return gear.HasAffix;
		}

		protected override void RefreshModule()
		{
			m_descriptionText.text = ComputeAffixDisplayedDescription(Gear);
			// The button is shown only when the popup allows fusion and the gear can still upgrade
			// quality, which FusionMenu.ShowMenu requires.
			bool showFuseButton = Popup.HasFeature(GearDetailsPopup.AvailableFeatures.Fusion) 
				&& Gear.CanUpgradeQuality();
			m_fuseButton.gameObject.SetActive(showFuseButton);
			// Listeners are cleared on every refresh so that handlers don't pile up.
			m_fuseButton.onClick.RemoveAllListeners();

			if (showFuseButton)
			{
				m_fuseButton.onClick.AddListener(OnFuseButtonReleased);
			}

			// Enforce layout instantly, so that Popup.RefreshPopup() can
			// compute the modules positioning correctly.
			LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
		}

		private void OnFuseButtonReleased()
		{
			Gear gear = Gear;
			m_equipmentListGearSlot = SingletonMonoBehaviour<MightyMenuSystem>.Instance.EquipmentPage.GearSlot;
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.EquipmentPage.gameObject.SetActive(false);
			this.Popup.gameObject.SetActive(false);

			// Push stuff to history for the back button
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPush(
				MightyMenuSystem.HistoryLevel.FusionMenu,
				ShowGearDetailsPopup);
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.FusionMenu.ShowMenu(gear);
		}

		private void ShowGearDetailsPopup()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.FusionMenu.HideMenu();
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.EquipmentPage.gameObject.SetActive(true);
			this.Popup.gameObject.SetActive(true);
			this.Popup.RefreshPopup();
		}
		#endregion
		private string ComputeAffixDisplayedDescription(Gear gear)
		{
			string affixDescription = ComputeAffixDescription(gear);

			// An affix level of 0 uses the locked format and the greyed colour.
			if (gear.AffixLevel > 0)
			{
				return string.Format(
					c_descriptionTextFormat_available,
					m_highlightedTextColor_HTML,
					m_standardTextColor_HTML,
					affixDescription,
					gear.AffixLevel,
					gear.AffixLevelMax);
			}
			else
			{
				return string.Format(
					c_descriptionTextFormat_locked,
					m_highlightedTextColor_HTML,
					m_greyedTextColor_HTML,
					affixDescription);
			}
		}
		private string ComputeAffixDescription(Gear gear)
		{
			string format = AffixDefinition.GetAffixDescriptionFormat(gear.AffixGUID, gear.AffixLevel);
			return string.Format(format, m_highlightedTextColor_HTML);
		}
	}
}

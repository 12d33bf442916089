/*
 * Runs the gear fusion screen, where stash items are consumed to give fuse points to one receiver
 * gear and raise its affix level, at a soft-currency cost. ShowMenu sets the receiver and calls
 * Refresh. Refresh clears the selection, rebuilds the card list from the stash and resets the
 * labels. RefreshAfterSelection recomputes the preview through ComputeFuseResult, which sets
 * m_currentCost and m_potentialAffixLevel. OnFuseButtonReleased spends that cost, removes the
 * selected items, adds their points and refreshes again. ManualStart creates the receiver card, so
 * it has to run before ShowMenu.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class FusionMenu : MultiCardSelectionMenu
	{
		#region Serialized Editor Fields
		/// <summary>
		/// Channels are written on a 0–255 scale and divided by 255 into Unity's 0–1 range;
		/// ManualStart turns them into HTML hex strings for rich text.
		/// </summary>
		[SerializeField]
		private Color m_colorCannotPay = (new Color(241f, 62f, 82f, 255f)) / 255;
		[SerializeField]
		private string m_contextLabelTextFormat_NoGearSelected = "Select items to fuse";
		/// <summary>
		/// {0} receives the number of selected cards.
		/// </summary>
		[SerializeField]
		private string m_contextLabelTextFormat_AnyGearSelected = "<color=#FFFFFF>{0}</color> items selected";
		[SerializeField]
		private Color m_fusionHighlightedTextColor = (new Color(252f, 145f, 42f, 255f)) / 255;
		/// <summary>
		/// {0} receives the previewed affix level and {1} the gear's maximum.
		/// </summary>
		[SerializeField]
		private string m_affixLevelTextFormat = "Level {0}/{1}";

		[SerializeField]
		[Header("Top buttons")]
		private Button m_fuseButton;

		[SerializeField]
		private Material m_fuseButtonDisabledMaterial;

		[SerializeField]
		private GameObject m_fuseButtonCostRoot;

		[SerializeField]
		private Text m_fuseCostText;

		[SerializeField]
		[Header("Banner")]
		private Text m_fuseContextLabel;

		[SerializeField]
		[Header("Result")]
		private RectTransform m_fuseReceiverCardslot;

		[SerializeField]
		private Text m_affixLevelText;

		[SerializeField]
		private Image m_fuseGaugeCurrent;

		[SerializeField]
		private Image m_fuseGaugeNext;

		[SerializeField]
		private Text m_affixDescriptionText;
		#endregion
		#region Data
		/// <summary>
		/// Receiver gear set by ShowMenu; every refresh, filter and the fuse action read it.
		/// </summary>
		private Gear m_gear;
		private MightyCard m_mightyCardFuseReceiver;
		/// <summary>
		/// Cost of the current selection, recomputed by RefreshAfterSelection and charged by
		/// OnFuseButtonReleased.
		/// </summary>
		private uint m_currentCost;
		/// <summary>
		/// Affix level the receiver would reach with the current selection; CanSelectCard and the
		/// level label read it.
		/// </summary>
		private byte m_potentialAffixLevel;
		private string m_colorCannotPay_HTML;
		private string m_fusionHighlightedTextColor_HTML;
		#endregion
		#region MightyBehaviour
		public override void ManualStart()
		{
			base.ManualStart();

			m_colorCannotPay_HTML = ColorUtility.ToHtmlStringRGB(m_colorCannotPay);
			m_fusionHighlightedTextColor_HTML = ColorUtility.ToHtmlStringRGB(m_fusionHighlightedTextColor);
			// Created once here; Refresh only refills its data.
			m_mightyCardFuseReceiver = CreateMightyCard(m_fuseReceiverCardslot);
			// Cleared first so that a repeated start does not stack a second fuse handler.
			m_fuseButton.onClick.RemoveAllListeners();
			m_fuseButton.onClick.AddListener(OnFuseButtonReleased);
			PopulateContent();
		}
		private void OnFuseButtonReleased()
		{
			bool canAfford = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.HasEnoughCurrency(MightyCurrencyType.Soft, m_currentCost);
			// Checked again at click time; the exception is thrown before any currency is spent or
			// any gear is removed.
			if (!canAfford)
			{
				throw new Exception("User doesn't have enough soft currency to afford the Fusion cost!");
			}

			// The whole previewed cost is spent in one call, tagged with the number of fused
			// cards, before any item is consumed.
			Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.SpendCurrency(MightyCurrencyType.Soft, m_currentCost, "gear_fusion", "fusion_menu",
				(uint)SelectedCards.Count, "null");

			// One id is shared by every fused-gear event from this click.
			string actionId = MightyTrackingManager.GetTrackingUniqueId();
			foreach (MightyCard mightyCard in SelectedCards)
			{
				Gear fusedGear = CardsLinkedData[mightyCard].Gear;
				// Uses the same per-item points that ComputeFuseResult used for the preview.
				ushort gainedFP = GetGainedFusePoints(fusedGear);
				TrackFusedGear(actionId, m_gear, fusedGear);

				// Remove fused gear
				Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.RemoveStuffFromStash(fusedGear);

				// Add points to receiver gear
				m_gear.FusePoints += gainedFP;
			}

			// Marks the profile as changed; HideMenu saves it.
			Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;

			// Update UI to reflect changes.
			Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateCurrencyUI();
			// Rebuilds the list without the consumed items, or leaves the menu if the receiver can
			// no longer be upgraded.
			Refresh();
		}
		#endregion
		#region Tracking
		/// <summary>
		/// Track when gear is fused to another
		/// </summary>
		/// <param name="actionId">Action identificator, common between all tracked events resulting from one player action</param>
		/// <param name="target">Receiving gear</param>
		/// <param name="src">Fused gear</param>
		private void TrackFusedGear(string actionId, Gear target, Gear src)
		{
			MightyTrackingManager.GearTrackingData trackingSrcGear = target.GetTrackingData();
			MightyTrackingManager.GearTrackingData trackingBoostingGear = src.GetTrackingData();
			MightyTrackingManager.GearFusedEvent(actionId, trackingSrcGear, trackingBoostingGear);
		}
		#endregion
		#region MightyCard Management
		private MightyCard CreateMightyCard(RectTransform slot)
		{
			// Created without data; RefreshMightyCard fills it later.
			MightyCard mightyCard = MightyCardData.InstantiateMightyCard(CardFormat.Normal, null);
			mightyCard.transform.SetParent(slot, false);
			UITools.FitToParentHomothetically(mightyCard.transform as RectTransform, slot);
			return mightyCard;
		}
		private void RefreshMightyCard(MightyCard card, Gear gear)
		{
			card.SetCardData(
				gear,
				MightyCard.AdditionalFlag.None,
				CardType.Full,
				DropRarity.Common);
		}
		#endregion
		#region Implementation
		/// <summary>
		/// Rejects null gear or gear that can't upgrade quality, then shows the menu and builds its
		/// content.
		/// </summary>
		public void ShowMenu(Gear gear)
		{
			if (gear == null)
			{
				throw new ArgumentNullException("gear");
			}

			if (!gear.CanUpgradeQuality())
			{
				throw new ArgumentException("Gear already at max affix level.", "gear");
			}

			m_gear = gear;
			gameObject.SetActive(true);
			Refresh();
		}

		protected override void Refresh()
		{
			// Also covers a fusion that has just reached the maximum level.
			if (!m_gear.CanUpgradeQuality())
			{
				// For some reason, our Gear can't be fused anymore. Let's go back.
				Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPop();
				return;
			}

			// Selection and cost are reset before the list is rebuilt, so no card from the old
			// list stays counted.
			ClearSelectedCards(); // clear selection
			m_currentCost = 0;

			Depopulate();
			RefreshMightyCard(m_mightyCardFuseReceiver, m_gear);
			UpdateCardsList(Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.StashedGear);
			// Runs before Populate so the labels and gauges match the empty selection.
			RefreshAfterSelection();
			Populate(true);
		}

		protected override void RefreshAfterSelection()
		{
			string contextLabelText = null;
			// For example, 80 of 100 required points fills the gauge to 0.8.
			m_fuseGaugeCurrent.fillAmount = m_gear.FusePoints / (float)m_gear.RequiredFusePoints;
			if (SelectedCards.Count <= 0)
			{
				contextLabelText = m_contextLabelTextFormat_NoGearSelected;
				m_fuseButton.enabled = false;
				m_fuseButtonCostRoot.SetActive(false);

				// With nothing selected, the preview level equals the current level, the next
				// gauge is empty and the button is off.
				m_potentialAffixLevel = m_gear.AffixLevel;
				m_fuseGaugeNext.fillAmount = 0;
			}
			else
			{
				contextLabelText = String.Format(m_contextLabelTextFormat_AnyGearSelected, SelectedCards.Count);
				m_fuseButton.enabled = true;

				m_currentCost = 0;
				m_potentialAffixLevel = m_gear.AffixLevel;

				float fuseFillAfter;
				// m_potentialAffixLevel receives the previewed level by ref, and m_currentCost
				// receives the cost.
				bool evolves = ComputeFuseResult(m_gear, SelectedCards, out fuseFillAfter, 
					ref m_potentialAffixLevel, out m_currentCost);

				if (evolves)
				{
					// After a level-up, the current gauge is emptied and the next gauge shows
					// progress into the new level.
					m_fuseGaugeCurrent.fillAmount = 0;
				}

				// The cost row is shown only for a nonzero cost; with zero cost the button stays
				// enabled and no cost is shown.
				bool fuseAffordable = m_currentCost != 0;
				if (fuseAffordable)
				{
					var isAffordable = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.HasEnoughCurrency(MightyCurrencyType.Soft, Convert.ToUInt32(m_currentCost));
					// The cost is shown in white when affordable, otherwise in the cannot-pay
					// colour.
					var costString = isAffordable ? "FFFFFF" : m_colorCannotPay_HTML;
					var costValue = Rendavio.NumberFormatter.Format(m_currentCost, Rendavio.NumberFormatter.NumberFormat.BigNumber);
					m_fuseCostText.text = String.Format("<color=#{0}>{1}</color>",
						costString,
						costValue);
					// An unaffordable selection disables the button.
					m_fuseButton.enabled = isAffordable;
					m_fuseButtonCostRoot.SetActive(true);

					// Force text update since we'll it read it right away.
					LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)m_fuseButtonCostRoot.transform);
				}
				else
				{
					m_fuseButtonCostRoot.SetActive(false);
				}

				m_fuseGaugeNext.fillAmount = fuseFillAfter;
			}

			m_fuseContextLabel.text = contextLabelText;
			m_affixLevelText.text = String.Format(m_affixLevelTextFormat, m_potentialAffixLevel, m_gear.AffixLevelMax);

			// Follows the enabled state set above: a disabled button gets the disabled material
			// and an enabled one clears it.
			m_fuseButton.image.material = m_fuseButton.enabled? null : m_fuseButtonDisabledMaterial;

			// Describes the previewed level, with the highlight colour inserted at {0}.
			string affixDescFormat = AffixDefinition.GetAffixDescriptionFormat(m_gear.AffixGUID, m_potentialAffixLevel);
			m_affixDescriptionText.text = String.Format(affixDescFormat, m_fusionHighlightedTextColor_HTML);
		}

		/// <summary>
		/// Computes the final fuse result given provided gear and materials.
		/// </summary>
		/// <returns>True, if the gear evolved, otherwise false.</returns>
		private bool ComputeFuseResult(Gear gear, HashSet<MightyCard> fusedCards,
			out float fuseFillAfter, ref byte affixLevelAfter, out UInt32 softCurrencyCost)
		{
			// Walks the selected items in order and prices each point at the rate of the level it
			// fills. For example: 80 points, a requirement of 100, a rate of 2 and one item giving
			// 50. The total of 130 reaches 100, so the cost adds (100-80)*2 = 40, 30 points carry
			// over and the level rises by one. If the next requirement is 200, the loop stops
			// there and the fill is 30/200 = 0.15.
			ushort fusePointsAfter = gear.FusePoints;
			affixLevelAfter = gear.AffixLevel;
			ushort fuseFPRequirement = GearSystemData.Instance.GetFuseRequirement(gear.AffixLevelMax, affixLevelAfter);
			UInt32 costPerFP = GearSystemData.Instance.GetFuseSoftCurrencyCostPerFP(affixLevelAfter, m_gear.AffixLevelMax);
			softCurrencyCost = 0;
			bool evolves = false;

			foreach (MightyCard mightyCard in fusedCards)
			{
				Gear fusedGear = CardsLinkedData[mightyCard].Gear;
				ushort gainedFP = GetGainedFusePoints(fusedGear);

				ushort oldFPAfter = fusePointsAfter;
				fusePointsAfter += gainedFP;

				// Check if we evolve with this material
				if (fusePointsAfter < fuseFPRequirement)
				{
					// No evolution, we continue using the same requirements
					softCurrencyCost = Convert.ToUInt32(softCurrencyCost + costPerFP * gainedFP);
					continue;
				}

				// Evolution is a possibility, we have to check for remaining fusion material
				while (fusePointsAfter >= fuseFPRequirement && affixLevelAfter < gear.AffixLevelMax)
				{
					// Remaining fuse points this evolution required
					ushort fpRemaining = (ushort)(fuseFPRequirement - oldFPAfter);
					softCurrencyCost = Convert.ToUInt32(softCurrencyCost + costPerFP * fpRemaining);
					// After the first level-up, the next level starts from zero points, not from
					// the starting value.
					oldFPAfter = 0;

					// The surplus carries into the next level.
					fusePointsAfter -= fuseFPRequirement;
					evolves = true;
					affixLevelAfter++;

					// At the maximum level the requirement and rate are not reloaded, and the loop
					// ends on its level condition.
					if (affixLevelAfter < gear.AffixLevelMax)
					{
						// Update next evolution requirement
						fuseFPRequirement = GearSystemData.Instance.GetFuseRequirement(gear.AffixLevelMax, affixLevelAfter);
						costPerFP = GearSystemData.Instance.GetFuseSoftCurrencyCostPerFP(affixLevelAfter, m_gear.AffixLevelMax);
					}
				}
			}

			if (gear.AffixLevelMax > affixLevelAfter)
			{
				// Fill of the previewed level, such as 30/200 = 0.15.
				fuseFillAfter = (float)fusePointsAfter / (float)fuseFPRequirement;
			}
			else
			{
				// We going to the max level.
				// Mimic 0 xp left to the next level.
				fuseFillAfter = 1;
			}

			return evolves;
		}

		private static ushort GetGainedFusePoints(Gear fusedGear)
		{
			return GearSystemData.Instance.GetFusePointsGivenByGear(fusedGear);
		}

		protected override bool FilterGear(Gear g)
		{
			if (!base.FilterGear(g))
			{
				return false;
			}

			if (g == m_gear)
			{
				// Gear can't be fused to itself.
				return false;
			}

			// Equipped gear and gear for another slot are not offered.
			if (g.IsEquipped)
			{
				return false;
			}

			if (g.GearSlot != m_gear.GearSlot)
			{
				return false;
			}

			// The value is a ushort, so this only rejects items worth exactly zero points.
			if (GetGainedFusePoints(g) <= 0)
			{
				// Gear is useless for Fusion.
				return false;
			}

			return true;
		}

		protected override bool CanSelectCard(MightyCardLinkedData cardData)
		{
			// Returns false for any card once the preview has reached the maximum level.
			return m_potentialAffixLevel < m_gear.AffixLevelMax;
		}

		public void HideMenu()
		{
			// Update our profile in case changes occured before.
			Rendavio.SingletonMonoBehaviour<SaveManager>.Instance.Save(Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile);
			Depopulate();
			gameObject.SetActive(false);
		}
		#endregion
	}
}

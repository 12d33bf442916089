/*
 * Asks the player to confirm a mass gear recycle and reports the answer through a callback.
 * ManualStart must run first to wire the two buttons. ShowPopup stores the callback and fills in
 * the gear count, the gold gain and up to six material icons. The Yes and No handlers invoke the
 * callback once, then clear it before hiding. If HidePopup is called from outside while a choice
 * is pending, the callback receives false.
 */
using Rendavio;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelroLor
{
	public class ConfirmMassRecyclePopup : MonoBehaviour
	{
		[SerializeField]
		[Header("Header")]
		private Text m_popupHeaderText = null;
		[SerializeField]
		private string m_titleTextFormat = "Recycle {0} gear(s)?";

		[SerializeField]
		[Header("Potential Materials")]
		private GameObject m_potentialMaterialsRoot = null;
		[SerializeField]
		private RectTransform m_potentialMaterialsLayout = null;
		[SerializeField]
		private GameObject m_potentialMaterialsPrefab = null;

		[SerializeField]
		[Header("Gold")]
		private RectTransform m_goldGainTextRoot = null;
		[SerializeField]
		private Text m_gainedGoldText = null;

		[SerializeField]
		[Header("EButtons")]
		private Button m_noButton = null;
		[SerializeField]
		private Button m_yesButton = null;
		
		/// <summary>
		/// Set by ShowPopup. The button handlers null it before calling HidePopup, so HidePopup
		/// does not report a second answer.
		/// </summary>
		private Action<bool> m_onUserChoiceDelegate = null;
		
		/// <summary>
		/// Removing all listeners before adding keeps handlers from stacking if this is called more
		/// than once.
		/// </summary>
		public void ManualStart()
		{
			m_noButton.onClick.RemoveAllListeners();
			m_noButton.onClick.AddListener(OnNoButtonPressed);

			m_yesButton.onClick.RemoveAllListeners();
			m_yesButton.onClick.AddListener(OnYesButtonPressed);
		}

		public void ShowPopup(GearRecycleResults potentialRecycleResults, int nbGearRecycled, Action<bool> onUserChoice)
		{
			// The Yes and No handlers invoke the callback without a null check, so a null callback
			// is refused here.
			if(onUserChoice == null)
				throw new ArgumentNullException("onUserChoice");

			gameObject.SetActive(true);
			m_onUserChoiceDelegate = onUserChoice;

			RefreshHeader(nbGearRecycled);
			RefreshResult(potentialRecycleResults);
		}

		public void HidePopup()
		{
			if(m_onUserChoiceDelegate != null)
			{
				m_onUserChoiceDelegate(false);
			}

			gameObject.SetActive(false);
		}

		private void RefreshHeader(int nbGearRecycled)
		{
			// With the default format and 3 items, the header reads "Recycle 3 gear(s)?".
			m_popupHeaderText.text = string.Format(m_titleTextFormat, nbGearRecycled);
		}

		private void RefreshResult(GearRecycleResults potentialRecycleResults)
		{
			m_gainedGoldText.text = "+" + NumberFormatter.Format(potentialRecycleResults.SoftCurrency, NumberFormatter.NumberFormat.Separators);
			// Rebuilds the layout now so the gold text root resizes to the new text in the same
			// frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_goldGainTextRoot);

			bool hasRecycledMaterial = potentialRecycleResults.ContainsAnyMaterial();
			m_potentialMaterialsRoot.SetActive(hasRecycledMaterial);

			if(hasRecycledMaterial)
			{
				int materialDisplayed = 0;

				// Only the presence of each material is shown, with no counts, and at most six
				// icons. The loops go type-major, so with eight non-zero combinations only the
				// first six in MaterialType order appear.
				const int c_maxMaterialDisplayed = 6;

				// Removes the icons left from the previous showing before adding new ones.
				TransformHelper.DestroyChildren(m_potentialMaterialsLayout);

				for(MaterialType materialType = MaterialType.A_1; materialType < MaterialType.Count; ++materialType)
				{
					for(MaterialElement materialElement = MaterialElement.Universal; materialElement < MaterialElement.Count; ++materialElement)
					{
						if(potentialRecycleResults.GetMaterialCount(materialType, materialElement) > 0)
						{
							AddRecycledMaterial(m_potentialMaterialsLayout, m_potentialMaterialsPrefab, materialType, materialElement);
							
							materialDisplayed += 1;

							if(materialDisplayed >= c_maxMaterialDisplayed)
							{
								// Returning ends both loops at once. Nothing follows the loops, so
								// no work is skipped.
								return;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The prefab root must carry a MightyMaterialUI. Passing false keeps the prefab's local
		/// layout values under the new parent rather than its world position.
		/// </summary>
		private static void AddRecycledMaterial(Transform rewardsLayout, GameObject rewardMaterialPrefab, MaterialType materialType, MaterialElement materialElement)
		{
			GameObject rewardMaterialObject = Instantiate(rewardMaterialPrefab, rewardsLayout, false);
			MightyMaterialUI rewardMaterialUI = rewardMaterialObject.GetComponent<MightyMaterialUI>();

			rewardMaterialUI.Initialize(materialType, materialElement);
		}

		private void OnYesButtonPressed()
		{
			// The delegate is cleared before HidePopup so that HidePopup does not also invoke it
			// with false.
			m_onUserChoiceDelegate(true);
			m_onUserChoiceDelegate = null;

			HidePopup();
		}

		private void OnNoButtonPressed()
		{
			// Cleared first for the same reason as in the Yes handler, so the player's refusal is
			// reported exactly once.
			m_onUserChoiceDelegate(false);
			m_onUserChoiceDelegate = null;

			HidePopup();
		}
	}
}

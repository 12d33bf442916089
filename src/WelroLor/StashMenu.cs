/*
 * Lists the player's recyclable stash gear on the card grid and switches between two modes. In
 * browsing mode a tap opens the card's details popup; in recycle mode taps build a selection that
 * can be recycled in bulk. SetMode is the single switch point: it rewires the one recycle button,
 * toggles the select/clear buttons and rebuilds the grid through Refresh. Recycling runs
 * AskConfirmRecycleAll, the confirmation popup, then RecycleAll, which grants resources, removes
 * the gear, saves and returns to browsing.
 */
namespace WelroLor
{
	using Rendavio;
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	public sealed class StashMenu : MultiCardSelectionMenu
	{
		[Header("Popup header")]
		[SerializeField]
		private Text m_popupSubtitle;

		/// <summary>
		/// Editor-set colors whose HTML hex strings are not serialized; ComputeHTMLColors must run
		/// before the subtitle uses them, or they stay null.
		/// </summary>
		[Serializable]
		private struct StashSubtitleColors
		{
			[SerializeField]
			private Color m_normal;
			private string m_normal_HTML;
			[SerializeField]
			private Color m_stashFull;
			private string m_stashFull_HTML;

			public string Normal_HTML { get { return m_normal_HTML; } }
			public string StashFull_HTML { get { return m_stashFull_HTML; } }
			public void ComputeHTMLColors()
			{
				// ToHtmlStringRGB gives six hex digits without a leading #, which the subtitle
				// format strings supply.
				m_normal_HTML = ColorUtility.ToHtmlStringRGB(m_normal);
				m_stashFull_HTML = ColorUtility.ToHtmlStringRGB(m_stashFull);
			}
		}

		/// <summary>
		/// Arguments are {0} color hex, {1} items in stash and {2} stash size; for example, 48
		/// items in a 50-slot stash shows 48/50 in the normal color.
		/// </summary>
		[SerializeField]
		private string m_stashSubtitleFormatModeNoSelection = "<color=#{0}>{1}/{2}</color>";
		[SerializeField]
		private string m_stashSubtitleFormatModeAnySelected = "<color=#FFFFFF>{0}</color> item(s) selected";
		
		[SerializeField]
		private StashSubtitleColors m_stashSubtitleColors = new StashSubtitleColors();

		/// <summary>
		/// Scratch results: they hold the preview for the current selection, and each gear's own
		/// results inside RecycleAll, while m_recycleResultsTotal sums a whole batch.
		/// </summary>
		private GearRecycleResults m_recycleResults = new GearRecycleResults();
		private GearRecycleResults m_recycleResultsTotal = new GearRecycleResults();

		[Header("Recycle")]
		[SerializeField]
		private Button m_recycleButton;
		[SerializeField]
		private RectTransform m_recycleResultBackground;
		[SerializeField]
		private Text m_recycleResultText;

		[SerializeField]
		private UnityEngine.Sprite m_recycleBtonSprite_BaseMode;
		[SerializeField]
		private UnityEngine.Sprite m_recycleBtonSprite_RecycleMode;

		private enum Mode
		{
			ShowGears = 0,
			RecycleGears,
			ShowMaterials,
		}
		[SerializeField]
		private RectTransform m_recycleResultLayout;
		[SerializeField]
		private Button m_stopRecycleButton;
		[SerializeField]
		private Button m_clearAllButton;
		[SerializeField]
		private Button m_selectAllButton;
		
		[Header("Buy new slots")]
		[SerializeField]
		private Button m_buyNewSlotsButton;
		[SerializeField]
		private Text m_buyNewSlotsCostText;
		[SerializeField]
		private Image m_buyNewSlotsCostIcon;
		[SerializeField]
		private Text m_buyNewSlotsResultText;

		[Header("Utilities")]
		[SerializeField]
		private Material m_greyMaterialUI;
		
		private int m_itemsInStashCount;
		private int m_stashSize;

		private Mode m_currentMode;

		/// <summary>
		/// Cached in ManualStart so UpdateRecycleButton can swap the recycle button's single
		/// listener per mode.
		/// </summary>
		private UnityEngine.Events.UnityAction m_recycleBtonAction_StartRecycleMode;
		private UnityEngine.Events.UnityAction m_recycleBtonAction_MassRecycle;

		/// <summary>
		/// Base setup runs first to build the filter mask. Listeners are removed before adding so
		/// the buttons are not wired twice; PopulateContent throws on a second call.
		/// </summary>
		public override void ManualStart()
		{
			base.ManualStart();
			m_stashSubtitleColors.ComputeHTMLColors();
			
			m_clearAllButton.onClick.RemoveAllListeners();
			m_clearAllButton.onClick.AddListener(this.OnClearAllPressed);
			m_selectAllButton.onClick.RemoveAllListeners();
			m_selectAllButton.onClick.AddListener(this.OnSelectAllPressed);

			m_recycleBtonAction_StartRecycleMode = StartRecycleMode;
			m_recycleBtonAction_MassRecycle = AskConfirmRecycleAll;
			m_stopRecycleButton.onClick.RemoveAllListeners();
			m_stopRecycleButton.onClick.AddListener(this.StopRecycleMode);

			this.PopulateContent();
		}

		/// <summary>
		/// Only browsing may enter recycle mode, and only recycle mode may leave it; any other
		/// transition throws.
		/// </summary>
		private void StartRecycleMode()
		{
			if (m_currentMode != Mode.ShowGears)
			{
				throw new Exception("Invalid flow : " + m_currentMode + " > RecycleGears");
			}
			SetMode(Mode.RecycleGears);
		}

		private void StopRecycleMode()
		{
			if (m_currentMode != Mode.RecycleGears)
			{
				throw new Exception("Invalid flow : " + m_currentMode + " != RecycleGears");
			}
			SetMode(Mode.ShowGears);
		}

		/// <summary>
		/// Recomputes the preview so the confirmation popup shows totals for the current selection.
		/// </summary>
		private void AskConfirmRecycleAll()
		{
			RefreshRecycleResult();

			SingletonMonoBehaviour<MightyMenuSystem>.Instance.ConfirmMassRecyclePopup.ShowPopup(m_recycleResults, this.SelectedCards.Count, this.OnConfirmationPopupChoice);
		}

		private void OnConfirmationPopupChoice(bool hasValidated)
		{
			if (false == hasValidated)
			{
				return;
			}
			RecycleAll();
		}

		/// <summary>
		/// Each gear is handled alone: its results are cleared, computed, granted to the player's
		/// resources, added to the batch total and tracked under one id shared by the batch. Then
		/// the gear leaves the stash. The profile is saved once after the loop, the total is shown,
		/// the menu system refreshes, and SetMode rebuilds the grid, which also clears the
		/// selection.
		/// </summary>
		private void RecycleAll()
		{
			m_recycleResults.Clear();
			m_recycleResultsTotal.Clear();
			var trackingId = MightyTrackingManager.GetTrackingUniqueId();
			foreach (var mightyCard in this.SelectedCards)
			{
				Gear gear = this.CardsLinkedData[mightyCard].Gear;

				m_recycleResults.Clear();
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.RecycleDropManager.ComputeRecycleResults(gear, ref m_recycleResults);
				m_recycleResults.RewardResourcesPack(SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources);
				
				m_recycleResultsTotal.Add(m_recycleResults);
				MightyTrackingManager.TrackRecycleEvent(trackingId, gear, ref m_recycleResults);
				SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.RemoveStuffFromStash(gear);
				SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;
			}
			SingletonMonoBehaviour<SaveManager>.Instance.Save(SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile);
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.MassRecycleResultPopup.ShowPopup(m_recycleResultsTotal);
			RefreshMenuSystem();
			SetMode(Mode.ShowGears);
		}

		private static void RefreshMenuSystem()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateFromPlayerProfile();
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.OnPlayerEquipmentChanged();
		}

		private void OnSelectAllPressed()
		{
			this.SelectAllCards();
			this.RefreshAfterSelection();
		}

		private void OnClearAllPressed()
		{
			this.ClearSelectedCards();
			this.RefreshAfterSelection();
		}

		/// <summary>
		/// Resets filters to defaults, activates the menu and enters browsing mode, which fills the
		/// grid.
		/// </summary>
		public void ShowMenu()
		{
			this.InitializeMultiCardSelectionMenu();
			this.gameObject.SetActive(true);
			this.SetMode(Mode.ShowGears);
		}

		/// <summary>
		/// Refresh runs last, after the buttons match the new mode, because RefreshAfterSelection
		/// inside it reads the mode and sets the recycle button's enabled state and material.
		/// </summary>
		private void SetMode(Mode showGears)
		{
			m_currentMode = showGears;
			UpdateRecycleButton();
			UpdateClearAllAndSelectAllButtons();
			this.Refresh();
		}

		private void UpdateClearAllAndSelectAllButtons()
		{
			bool activeState = (m_currentMode == Mode.RecycleGears);
			this.m_clearAllButton.gameObject.SetActive(activeState);
			this.m_selectAllButton.gameObject.SetActive(activeState);
		}

		private void UpdateBuyNewSlotsButton()
		{
			bool activeState = (m_currentMode == Mode.ShowGears);
			this.m_buyNewSlotsButton.gameObject.SetActive(activeState);
		}

		/// <summary>
		/// ShowGears wires the start-recycle action and RecycleGears the mass-recycle action;
		/// ShowMaterials wires none, and with no action the button is hidden. The result panel
		/// shows only in recycle mode.
		/// </summary>
		private void UpdateRecycleButton()
		{
			UnityEngine.Sprite sprite = null;
			UnityEngine.Events.UnityAction action = null;
			switch (m_currentMode)
			{
				case Mode.ShowGears:
					action = m_recycleBtonAction_StartRecycleMode;
					sprite = m_recycleBtonSprite_BaseMode;
					break;
				case Mode.RecycleGears:
					action = m_recycleBtonAction_MassRecycle;
					sprite = m_recycleBtonSprite_RecycleMode;
					break;
				case Mode.ShowMaterials:
					action = null;
					break;
			}
			this.m_recycleButton.onClick.RemoveAllListeners();
			bool enabledState = (null != action);
			if (enabledState)
			{
				this.m_recycleButton.onClick.AddListener(action);
				this.m_recycleButton.image.sprite = sprite;
			}
			this.m_recycleButton.gameObject.SetActive(enabledState);
			this.m_recycleResultBackground.gameObject.SetActive(m_currentMode == Mode.RecycleGears);
		}

		/// <summary>
		/// Selection is cleared first, while linked data still exists. Then the stash counts are
		/// read, the grid is blanked, the list is rebuilt with filters, the subtitle is updated for
		/// the empty selection, and the grid is filled without card flags.
		/// </summary>
		protected override void Refresh()
		{
			this.ClearSelectedCards();
			MightyPlayerStash stash = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash;
			m_itemsInStashCount = stash.StashedGear.Count;
			m_stashSize = stash.StashSize;
			this.Depopulate();
			this.UpdateCardsList(stash.StashedGear);
			this.RefreshAfterSelection();
			this.Populate(false);
		}

		/// <summary>
		/// Browsing opens the details popup and registers a watcher so the grid rebuilds when the
		/// popup closes; recycle mode toggles the selection; ShowMaterials throws.
		/// </summary>
		protected override void OnCardPressed(MightyCardLinkedData cardData)
		{
			switch (m_currentMode)
			{
				case Mode.ShowGears:
					SingletonMonoBehaviour<MightyMenuSystem>.Instance.GearDetailsPopup.PopupClosedWatchers.Add(this.OnGearDetailsPopupExit);
	                GearDetailsPopup.ShowGearPopup(cardData.Gear, 1, GearDetailsPopup.AvailableFeatures.Upgrade, this.GearList);
					break;
				case Mode.RecycleGears:
					base.OnCardPressed(cardData);
					break;
				default:
					throw new NotImplementedException("[OnCardPressed] Mode " + m_currentMode + " is not implemented!");
			}
		}

		private void OnGearDetailsPopupExit()
		{
			this.Refresh();
		}

		/// <summary>
		/// When browsing, the stash counts as full once the count reaches the size (for example, 50
		/// of 50), which switches the subtitle color. In recycle mode the button is greyed and its
		/// component disabled while nothing is selected, so it takes no clicks.
		/// </summary>
		protected override void RefreshAfterSelection()
		{
			var disableRecyleButtonState = false;
			switch (m_currentMode)
			{
				case Mode.ShowGears:
					bool isFull = (m_itemsInStashCount >= m_stashSize);
					string colorCodeSubtitle = (isFull ? m_stashSubtitleColors.StashFull_HTML : m_stashSubtitleColors.Normal_HTML);
					RefreshSubTitle(m_stashSubtitleFormatModeNoSelection, colorCodeSubtitle, m_itemsInStashCount, m_stashSize);
					break;
				case Mode.RecycleGears:
					this.RefreshRecycleResultUI();
					RefreshSubTitle(m_stashSubtitleFormatModeAnySelected, SelectedCards.Count);
					disableRecyleButtonState = (this.SelectedCards.Count == 0);
					break;
				default:
					throw new NotImplementedException("[RefreshAfterSelection] Mode " + m_currentMode + " is not implemented!");
			}
			
			m_recycleButton.image.material = (disableRecyleButtonState ? m_greyMaterialUI : null);
			m_recycleButton.enabled = !disableRecyleButtonState;
		}

		/// <summary>
		/// Shows the preview's soft currency, or "+ 0" when there is none; the forced rebuild
		/// resizes the layout to the new text in the same frame.
		/// </summary>
		private void RefreshRecycleResultUI()
		{
			RefreshRecycleResult();
			if (m_recycleResults.SoftCurrency > 0)
			{
				m_recycleResultText.text = "+ " + NumberFormatter.Format(m_recycleResults.SoftCurrency, NumberFormatter.NumberFormat.BigNumber);
			}
			else
			{
				m_recycleResultText.text = "+ 0";
			}
			LayoutRebuilder.ForceRebuildLayoutImmediate(this.m_recycleResultLayout);
		}

		/// <summary>
		/// Sums potential results for all selected gear into m_recycleResults; an empty selection
		/// leaves it cleared.
		/// </summary>
		private void RefreshRecycleResult()
		{
			m_recycleResults.Clear();
			foreach (MightyCard mightyCard in this.SelectedCards)
			{
				Gear gear = this.CardsLinkedData[mightyCard].Gear;
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.RecycleDropManager.ComputePotentialRecycleResults(gear, ref m_recycleResults, 9999);
			}
		}

		private void RefreshSubTitle(string format, params object[] parameters)
		{
			m_popupSubtitle.text = String.Format(format, parameters);
		}

		/// <summary>
		/// Selection is possible only in recycle mode, so taps while browsing never add to the set.
		/// </summary>
		protected override bool CanSelectCard(MightyCardLinkedData cardData)
		{
			return (m_currentMode == Mode.RecycleGears);
		}

		/// <summary>
		/// Beyond the popup filters, only gear the profile allows recycling is listed, while the
		/// subtitle counts the whole stash.
		/// </summary>
		protected override bool FilterGear(Gear g)
		{
			if (!base.FilterGear(g))
			{
				return false;
			}
			if (!SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.CanRecycleGear(g))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Saves the profile before blanking and hiding the grid.
		/// </summary>
		public void HideMenu()
		{
			SingletonMonoBehaviour<SaveManager>.Instance.Save(SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile);
			Depopulate();
			this.gameObject.SetActive(false);
		}
	}
}

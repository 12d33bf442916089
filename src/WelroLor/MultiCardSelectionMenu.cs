/*
 * Shows a grid of gear cards that a subclass fills from a list of gear, and lets the player tap
 * cards to build a selection. Cards and their slot objects are pooled. PopulateContent pre-creates
 * them once, Depopulate hides and blanks them all, and Populate binds the first slots to the
 * filtered, sorted gear in m_gearList, recording each binding in m_cardsLinkedData. A subclass
 * calls UpdateCardsList then Populate, and implements Refresh, RefreshAfterSelection and
 * CanSelectCard. Taps reach OnCardPressed through the linked data and toggle membership in
 * m_selectedCards, while the filter popup's result triggers Refresh.
 */
namespace WelroLor
{
	using Rendavio;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public abstract class MultiCardSelectionMenu : MonoBehaviour
	{
		[Header("Content")]
		[SerializeField]
		private RectTransform m_cardsLayout;
		[SerializeField]
		private GridLayoutGroup m_cardsLayoutGroup;

		protected Dictionary<MightyCard, MightyCardLinkedData> CardsLinkedData
		{
			get { return m_cardsLinkedData; }
		}

		protected HashSet<MightyCard> SelectedCards
		{
			get { return m_selectedCards; }
		}

		protected List<Gear> GearList
		{
			get { return m_gearList; }
		}

		protected List<MightyCard> Cards
		{
			get { return m_cards; }
		}

		private Action<FilterGearsPopup.GearFilters> m_onFiltersPopupClosed;
		/// <summary>
		/// Bit mask of popup sections to show, built in ManualStart from the three serialized
		/// module flags; with all three false it stays None.
		/// </summary>
		private FilterGearsPopup.ModuleMask m_filterModules;

		protected abstract bool CanSelectCard(MightyCardLinkedData cardData);
		protected abstract void RefreshAfterSelection();
		protected abstract void Refresh();
		
		/// <summary>
		/// Caches the close callback as a delegate and builds the module mask; this must run before
		/// OpenFiltersPopup, which passes both to the popup.
		/// </summary>
		public virtual void ManualStart()
		{
			m_onFiltersPopupClosed = OnFiltersPopupClosed;
			
			m_filterModules = FilterGearsPopup.ModuleMask.None;
			if (m_starsModule)
			{
				m_filterModules |= FilterGearsPopup.ModuleMask.Stars;
			}
			if (m_gearElementModule)
			{
				m_filterModules |= FilterGearsPopup.ModuleMask.GearElement;
			}
			if (m_gearSlotModule)
			{
				m_filterModules |= FilterGearsPopup.ModuleMask.GearSlot;
			}
		}

		public void OpenFiltersPopup()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.FilterGearsPopup.ShowPopup(m_gearFilters, m_onFiltersPopupClosed, m_filterModules);
		}

		/// <summary>
		/// Keeps the filters chosen in the popup so later UpdateCardsList calls apply them, then
		/// asks the subclass to rebuild.
		/// </summary>
		private void OnFiltersPopupClosed(FilterGearsPopup.GearFilters gearFilters)
		{
			m_gearFilters = gearFilters;
			Refresh();
		}

		[SerializeField]
		private bool m_starsModule = true;
		[SerializeField]
		private bool m_gearElementModule = true;
		[SerializeField]
		private bool m_gearSlotModule = true;

		protected virtual bool FilterGear(Gear gear)
		{
			if (!m_gearFilters.IsGearValid(gear))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Resets the filters to the defaults, so filters picked in the popup last only until the
		/// next call.
		/// </summary>
		protected void InitializeMultiCardSelectionMenu()
		{
			m_gearFilters = FilterGearsPopup.DefaultGearFilters;
		}

		private MightyCard CreateMightyCard(RectTransform slot)
		{
			var card = MightyCardData.InstantiateMightyCard(CardFormat.Normal, null);
			card.transform.SetParent(slot, false);
			UITools.FitToParentHomothetically(card.transform as RectTransform, slot);
			return card;
		}
		
		private List<GameObject> m_cardSlots = new List<GameObject>();
		private List<MightyCard> m_cards = new List<MightyCard>();

		private List<Gear> m_gearList = new List<Gear>();

		private HashSet<MightyCard> m_selectedCards = new HashSet<MightyCard>();
		/// <summary>
		/// Maps each card currently bound to gear to its data; cards past the gear count have no
		/// entry, and Populate clears the map on every call.
		/// </summary>
		private Dictionary<MightyCard, MightyCardLinkedData> m_cardsLinkedData = new Dictionary<MightyCard, MightyCardLinkedData>();

		private FilterGearsPopup.GearFilters m_gearFilters = FilterGearsPopup.DefaultGearFilters;

		protected struct MightyCardLinkedData
		{
			public Gear Gear;
			public GameObject LayoutSlot;
			public MightyCard MightyCard;

			public MightyCardLinkedData(Gear gear, GameObject layoutSlot, MightyCard card)
			{
				Gear = gear;
				LayoutSlot = layoutSlot;
				MightyCard = card;
			}
		}

		/// <summary>
		/// A selected card is always removed; an unselected one is added only if CanSelectCard
		/// agrees. RefreshAfterSelection runs in every case, even when the selection did not
		/// change.
		/// </summary>
		protected virtual void OnCardPressed(MightyCardLinkedData cardData)
		{
			if (m_selectedCards.Contains(cardData.MightyCard))
			{
				m_selectedCards.Remove(cardData.MightyCard);
				UnselectMightyCardVisual(cardData.MightyCard);
			}
			else
			{
				if (this.CanSelectCard(cardData))
				{
					m_selectedCards.Add(cardData.MightyCard);
					SelectMightyCardVisual(cardData.MightyCard);
				}
			}
			this.RefreshAfterSelection();
		}

		private void SelectMightyCardVisual(MightyCard mightyCard)
		{
			mightyCard.OnCardSelected(m_cardsLinkedData[mightyCard].Gear.Element);
		}
		
		private void UnselectMightyCardVisual(MightyCard mightyCard)
		{
			mightyCard.OnCardUnselected(m_cardsLinkedData[mightyCard].Gear.Element);
		}

		/// <summary>
		/// Adds every card that is bound to gear and not yet selected, skipping empty trailing
		/// slots. It does not call RefreshAfterSelection; callers do.
		/// </summary>
		protected void SelectAllCards()
		{
			foreach (var mightyCard in m_cards)
			{
				if (null == mightyCard)
				{
					throw new Exception("wtf");
				}

				if (m_cardsLinkedData.ContainsKey(mightyCard))
				{
					if (!m_selectedCards.Contains(mightyCard))
					{
						m_selectedCards.Add(mightyCard);
						SelectMightyCardVisual(mightyCard);
					}
				}
			}
		}

		/// <summary>
		/// Visuals are reset before the set is cleared. The lookup inside needs each selected card
		/// to still have linked data, so this must run before Populate clears that map.
		/// </summary>
		protected void ClearSelectedCards()
		{
			foreach (var mightyCard in m_selectedCards)
			{
				UnselectMightyCardVisual(mightyCard);
			}
			m_selectedCards.Clear();
		}

		/// <summary>
		/// Rebuilds m_gearList from scratch with only the gear the virtual FilterGear accepts,
		/// sorted with Gear.CompareDescendingOrder; the input list is not changed.
		/// </summary>
		protected void UpdateCardsList(List<Gear> stash)
		{
			m_gearList.Clear();
			foreach (Gear gear in stash)
			{
				if (this.FilterGear(gear))
				{
					m_gearList.Add(gear);
				}
			}
			m_gearList.Sort(Gear.CompareDescendingOrder);
		}

		/// <summary>
		/// Pre-creates the pool with at least 150 slots, or the stash size if larger; for example,
		/// a stash of 200 gives 200 slots. A second call throws because the pool is already filled.
		/// </summary>
		protected void PopulateContent()
		{
			if (m_cards.Count > 0)
			{
				throw new Exception("PopulateContent should only be called once!");
			}

			int maxItemsDisplayed = Math.Max(150, SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.StashSize);
			for (int i = 0; i < maxItemsDisplayed; ++i)
			{
				InstantiateMightyCard();
			}
		}
		
		/// <summary>
		/// Adds one slot sized to the grid cell, holding a fitted card that starts blank and not
		/// interactable. The click handler ignores taps while the card has no linked data, which is
		/// the case for empty trailing slots.
		/// </summary>
		private void InstantiateMightyCard()
		{
			GameObject slotGO = new GameObject("FusionCardSlot", typeof(RectTransform));
			RectTransform slot = slotGO.transform as RectTransform;
			slot.SetParent(m_cardsLayout, false);
			slot.sizeDelta = m_cardsLayoutGroup.cellSize;
			MightyCard mc = CreateMightyCard(slot);
			
			m_cardSlots.Add(slotGO);
			m_cards.Add(mc);
			
			mc.SetCardUnknown();
			
			AddClickDelegateOnMightyCard(
				mc, () =>
						{
							if (!m_cardsLinkedData.ContainsKey(mc))
							{
								return;
							}
							OnCardPressed(m_cardsLinkedData[mc]);
						});
			
			mc.Button.interactable = false;
		}

		/// <summary>
		/// Removing existing listeners first keeps a reused card from firing twice; a card without
		/// a Button gets one through Buttonize.
		/// </summary>
		private static void AddClickDelegateOnMightyCard(MightyCard card, UnityEngine.Events.UnityAction action)
		{
			if (null != card.Button)
			{
				card.Button.onClick.RemoveAllListeners();
				card.Button.onClick.AddListener(action);
			}
			else
			{
				card.Buttonize(action);
			}
		}

		/// <summary>
		/// Shows the gear rounded up to a full grid row, plus one extra empty row. With 7 gear and
		/// 4 columns, modulo is 3 and additional is 1, so 7 + 1 + 4 = 12 slots: 0-6 show gear and
		/// 7-11 stay blank with their Button disabled. A constraintCount of 0 would throw on the
		/// modulo. The pool grows if it is too small. Slots beyond the count are left as Depopulate
		/// set them, so callers depopulate first.
		/// </summary>
		protected void Populate(bool allowCardFlags)
		{
			int index = m_gearList.Count;
			int columnCount = m_cardsLayoutGroup.constraintCount;
			int modulo = index % columnCount;
			int additional = 0;

			if (modulo > 0)
			{
				additional = columnCount - modulo;
			}

			int maxItemsDisplayed = (index + additional + columnCount);
			m_cardsLinkedData.Clear();

			while (maxItemsDisplayed > m_cards.Count)
			{
				InstantiateMightyCard();
			}

			for (int i = 0; i < maxItemsDisplayed; ++i)
			{
				var mightyCard = m_cards[i];
				GameObject slotGO = m_cardSlots[i];
				slotGO.SetActive(true);

				if (i < index)
				{
					var gear = m_gearList[i];
					// Passing 0 keeps card flags; otherwise NoFlag suppresses them.
					mightyCard.SetCardData(gear, allowCardFlags ? 0 : MightyCard.AdditionalFlag.NoFlag, CardType.Full, DropRarity.Common);
					mightyCard.Button.interactable = true;
					m_cardsLinkedData[mightyCard] = new MightyCardLinkedData(gear, slotGO, mightyCard);
					mightyCard.Button.enabled = true;
				}
				else
				{
					mightyCard.Button.enabled = false;
				}
			}
		}

		/// <summary>
		/// Blanks, disables and hides every pooled slot, whether or not it was shown.
		/// </summary>
		protected void Depopulate()
		{
			for (int i = 0; i < m_cards.Count; ++i)
			{
				m_cards[i].SetCardUnknown();
				m_cards[i].Button.interactable = false;
				var slotGO = m_cardSlots[i];
				slotGO.SetActive(false);
			}
		}
	}
}

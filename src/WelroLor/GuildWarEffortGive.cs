/*
 * Lets the player pick gear cards and give them to the guild war effort by removing that gear from
 * the player's stash. RefreshUi builds one toggleable card per gear item and records in
 * m_cardToStuff which gear each card shows. The selection properties read the toggles back and map
 * cards to gear through that dictionary. Start marks this as the Endless page in the shared
 * header.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;
using Rendavio.Online.Guild;

namespace WelroLor
{
	public sealed class GuildWarEffortGive : GuildTargetClanBaseMenu
	{
		/// <summary>
		/// Filled only by RefreshUi, once for each card it creates. SelectedGears needs every
		/// selected card to be a key here.
		/// </summary>
		readonly Dictionary<MightyCard, Gear> m_cardToStuff = new Dictionary<MightyCard, Gear> ();

		[SerializeField] private GameObject m_scrollViewContent;
		[SerializeField] private GameObject m_cardTemplate;

		private IEnumerable<MightyCard> SelectedCards
		{
			get
			{
				// Evaluated lazily, so each enumeration reads the toggles as they are at that
				// moment.
				return
				(
					from Transform it in m_scrollViewContent.transform.ToList ()
					where
						it.GetComponent<Toggle> ().isOn
					select
						it.GetComponentInChildren<MightyCard> ()
				);
			}
		}

		private IEnumerable<Gear> SelectedGears
		{
			get { return SelectedCards.Select (x => m_cardToStuff[x]); }
		}

		private IEnumerable<Gear> PlayerProfileCompatibleGear
		{
			get
			{
				return Enumerable.Empty<Gear> ();
			}
		}

		public void OnEscButtonClick()
		{
			OnlineMainProcess mainProcess = OnlineMainProcess.Instance;
			mainProcess.ViewEndless ();
		}

		public void OnGiveSelectedGearButtonClick()
		{
			// Without a created global data object or a player profile, nothing is removed.
			if (!MightyGlobalData.IsCreated () || MightyGlobalData.Instance.PlayerProfile == null)
				return;

			MightyPlayerProfile p = MightyGlobalData.Instance.PlayerProfile;
			MightyPlayerStash s = p.Stash;
			foreach (Gear gear in SelectedGears)
				s.RemoveStuffFromStash (gear);
			
            // Reset to clear potentially remaining card with reference to gear.
            m_cardToStuff.Clear ();

            // Refresh with new values.
            RefreshUi ();
		}

		public void Start ()
		{
			base.gameObject.GetComponent<GuildDefaultPage> ().GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Endless;
		}

		public void OnGearSelected (bool newState)
		{
			RefreshWarEffortProgresBar ();
		}

		void RefreshWarEffortProgresBar ()
		{
			IEnumerable<MightyCard> selectedCards = SelectedCards;
		}

		public override void RefreshUi()
		{
			base.RefreshUi ();
			
			RefreshWarEffortProgresBar ();

			// Old cards and their dictionary entries are cleared together so no key points at a
			// destroyed card.
			m_scrollViewContent.transform.DestroyChildren ();
			m_cardToStuff.Clear ();
			foreach (Gear item in PlayerProfileCompatibleGear)
			{
				GameObject cardTemplate = m_scrollViewContent;
				GameObject card = InstantiateInGameObject (cardTemplate, m_cardTemplate.gameObject);
                var uiCard = card.GetComponentInChildren<MightyCard>();
				m_cardToStuff.Add (
					uiCard,
					item
				);
                // Each card shows its gear as a full common card with no extra flag.
                uiCard.SetCardData(
                    item,
					MightyCard.AdditionalFlag.None,
					CardType.Full,
					DropRarity.Common
				);
				// The listener goes on a fresh copy each time, so a card never carries the handler
				// twice.
				card.GetComponent<Toggle> ().onValueChanged.AddListener (OnGearSelected);
				card.SetActive (true);
			}
		}
	}
}

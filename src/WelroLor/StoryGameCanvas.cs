/*
 * Shows in-run loot on the game canvas: a loot counter plus six drop cards that the pause and
 * revive screens share. Reward pack watchers report the index of each gathered gear or material
 * drop. Each report sets a bit in that kind's flag byte, and the cards are refilled from those
 * bits. ResetGUI clears the bits, blanks the cards and resets the counter.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
	public class StoryGameCanvas : GameCanvas
	{
		[SerializeField]
		protected LootCounter m_LootCounter;
		[SerializeField]
		private StoryPauseUI m_pauseUI;
		[SerializeField]
		private StoryReviveUI m_reviveUI;

		/// <summary>
		/// Bit i set means gear drop i of the reward pack was gathered; RefreshCards reads only
		/// bits 0 to 5.
		/// </summary>
		private byte m_dropGearFlag; //< 6bits
		private byte m_dropMaterialFlag; //< 6bits

		[System.NonSerialized]
		private List<MightyCard> m_dropCards = new List<MightyCard>();

		//-------------------------------------------------------------

		void Start()
		{
		}

		protected override void InitializePlayerProfileWatchers()
		{
			base.InitializePlayerProfileWatchers();
			WelroLorSystem lGameSystem = WelroLorSystem.Instance;
			lGameSystem.RewardPack.RegisterGearDropWatcher(m_LootCounter.OnGearDropGathered);
			lGameSystem.RewardPack.RegisterMaterialDropWatcher(m_LootCounter.OnMaterialDropGathered);

			// The drop cards and their watchers are created here, so they exist only after the
			// profile watchers are initialized.
			SetupDropCards();
		}

		public override void ResetGUI()
		{
			base.ResetGUI();

			if (!IsInitialized)
			{
				return;
			}

			m_dropGearFlag = 0;
			m_dropMaterialFlag = 0;
			foreach (MightyCard lDropCard in m_dropCards)
			{
				lDropCard.SetCardUnknown();
			}

			m_LootCounter.Reset();
		}

		public override void ManualUpdate()
		{
			base.ManualUpdate();

			if (!IsInitialized)
			{
				return;
			}

			m_LootCounter.ManualUpdate();
		}

		public override void ShowEffects()
		{
			m_LootCounter.ShowEffects();
		}

		public override void HideEffects()
		{
			m_LootCounter.HideEffects();
		}

		//-------------------------------------------------------------

		private void SetupDropCards()
		{
			for (int i = 0; i < 6; i++)
			{
				MightyCard lDropCard = MightyCardData.InstantiateMightyCard(CardFormat.Normal, null);
				lDropCard.transform.SetParent(transform, false);
				lDropCard.SetCardUnknown();

				m_dropCards.Add(lDropCard);
				// Cards stay hidden here; the pause and revive screens reparent and activate them
				// when shown.
				lDropCard.gameObject.SetActive(false);
			}

			// Both screens get the same list, so the six card objects move between the two
			// screens' slots.
			m_pauseUI.SetMightyCardList(m_dropCards);
			m_reviveUI.SetMightyCardList(m_dropCards);

			WelroLorSystem lGameSystem = WelroLorSystem.Instance;
			lGameSystem.RewardPack.RegisterGearDropWatcher(OnGearDropGathered);
			lGameSystem.RewardPack.RegisterMaterialDropWatcher(OnMaterialDropGathered);
		}

		private void OnGearDropGathered(int gearDropIndex)
		{
			m_dropGearFlag |= (byte)(1 << gearDropIndex);
			RefreshCards();
		}

		private void OnMaterialDropGathered(int materialDropIndex)
		{
			m_dropMaterialFlag |= (byte)(1 << materialDropIndex);
			RefreshCards();
		}

		//-------------------------------------------------------------

		private void RefreshCards()
		{
			// Fills cards in order, gear bits first, then material bits. Example: gear flag 000101
			// and material flag 000010 give card 0 = gear drop 0, card 1 = gear drop 2, card 2 =
			// material drop 1. Cards past the last filled one keep their previous data.
			int lCardCount = 0;
			for (int i = 0; i < 6; i++)
			{
				if ((m_dropGearFlag & (1 << i)) != 0)
				{
					GearDrop lDrop = WelroLorSystem.Instance.RewardPack.GearDrops[i];
					MightyCard lCard = m_dropCards[lCardCount];

					lCard.SetCardData(lDrop);

					lCardCount++;
				}
			}

			for (int i = 0; i < 6; i++)
			{
				if ((m_dropMaterialFlag & (1 << i)) != 0)
				{
					MaterialDrop lDrop = WelroLorSystem.Instance.RewardPack.MaterialDrops[i];
					MightyCard lCard = m_dropCards[lCardCount];

					lCard.SetCardData(lDrop);

					lCardCount++;
				}
			}
		}
	}
}

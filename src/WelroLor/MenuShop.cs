/*
 * Builds and runs the shop screen. Each time the shop is shown or a purchase completes, every
 * child of the content transform is destroyed and rebuilt from the serialized sections, with pack
 * widgets placed in rows of at most m_packPerRow. Gacha packs that have a wait time get a
 * countdown label, refreshed every frame until it reads READY. TryBuyPack spends in-game currency
 * at once and the pack is given straight away. IAP purchases are handed to the shop manager and
 * finished later through the IAPListener callbacks, which turn UI input back on. While the primary
 * tutorial is unfinished, gacha widgets are recorded so FindGachaButton can return their buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

using Rendavio;

namespace WelroLor
{
	public sealed class MenuShop : MonoBehaviour, IAPManager.IAPListener
	{
		[Header("Prefabs")]
		[SerializeField] GameObject m_SectionTitlePrefab = null;
		/// <summary>
		/// Row container prefab; each instance receives up to m_packPerRow pack widgets before
		/// InstanciateSection starts a new row.
		/// </summary>
		[SerializeField] GameObject m_sectionSmallPackRow = null;
		[SerializeField] GameObject m_SmallPackPrefab = null;
		/// <summary>
		/// Parent of every section title and row; ClearShopList destroys all of its children on
		/// each rebuild.
		/// </summary>
		[SerializeField] Transform m_ContentTransform = null;

		[SerializeField] PurchaseInfoPopup m_purchaseInfoPopup = null;
		[SerializeField] ShopErrorPopup m_errorPopup = null;

		ShopManager m_shopManager = null;
		/// <summary>
		/// The {0} receives the reward quantity after NumberFormatter has formatted it with
		/// separators, so the subtitle reads "x " followed by that formatted number.
		/// </summary>
		const string c_subtitlePattern = "x {0}";
		/// <summary>
		/// Replaces the countdown once a timed gacha pack's remaining TimeSpan is zero or negative.
		/// </summary>
		const string c_packReadyLabel = "READY";

		[Header("Content")]
		[SerializeField] List<MenuShopSection> m_sectionList = new List<MenuShopSection>();
		/// <summary>
		/// Widgets whose price text is a live countdown. It is cleared on every rebuild because
		/// those widgets are destroyed, and UpdateTimedPack drops each entry once it reaches READY.
		/// </summary>
		List<GUISmallPack> m_timedPackList = new List<GUISmallPack>();

		/// <summary>
		/// m_shopManager comes from the global data singleton when that exists; otherwise a
		/// standalone ShopManager is created, so OnEnable and OnDisable always have a manager to
		/// register with.
		/// </summary>
		void Awake()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.RegisterMenuShop(this);

			m_purchaseInfoPopup.ClosePopup();
			if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
				m_shopManager = SingletonMonoBehaviour<MightyGlobalData>.Instance.ShopManager;
			else
				m_shopManager = new ShopManager();

			// The shop starts hidden; ShowShop activates it and builds the list.
			gameObject.SetActive(false);
			m_errorPopup.Initialize();
			m_errorPopup.ClosePopup();
		}

		/// <summary>
		/// Registration follows the object's active state, so the listener is unregistered whenever
		/// HideShop deactivates the shop.
		/// </summary>
		void OnEnable()
		{
			m_shopManager.RegisterToEvents(this);
		}

		void OnDisable()
		{
			m_shopManager.UnregisterToEvents(this);
		}

		void Update()
		{
			UpdateTimedPack();
		}

		/// <summary>
		/// A section is built only if at least one of its packs is available, so a section with no
		/// available pack produces neither a title nor an empty row.
		/// </summary>
		private void PopulateShopList()
		{
			int sectionCount = m_sectionList.Count;
			for (int i = 0; i < sectionCount; i++)
			{
				MenuShopSection section = m_sectionList[i];
				if (section.GetActivePackNumber() > 0)
					InstanciateSection(section);
			}
		}

		/// <summary>
		/// Object.Destroy is deferred to the end of the frame, so childCount and the child indices
		/// stay valid throughout this loop.
		/// </summary>
		private void ClearShopList()
		{
			// Cleared first because the widgets it references are about to be destroyed.
			m_timedPackList.Clear();
			int packCount = m_ContentTransform.childCount;
			for (int i = 0; i < packCount; i++)
			{
				GameObject packObject = m_ContentTransform.GetChild(i).gameObject;
				GameObject.Destroy(packObject);
			}

			TryClearBackupedGachaButtons();
		}

		/// <summary>
		/// Full rebuild; used by ShowShop and after every completed purchase.
		/// </summary>
		private void RefreshList()
		{
			ClearShopList();
			PopulateShopList();
		}
		
		/// <summary>
		/// The title is created only for a non-null, non-empty label. Rows then fill left to right:
		/// with m_packPerRow 3 and 7 packs, the packs go into rows of 3, 3 and 1.
		/// </summary>
		void InstanciateSection(MenuShopSection descriptor)
		{
			if (descriptor.SectionLabel != null && descriptor.SectionLabel != string.Empty)
			{
				GameObject title = GameObject.Instantiate<GameObject>(m_SectionTitlePrefab);
				title.transform.SetParent(m_ContentTransform, false);
				Text titleText = title.GetComponentInChildren<Text>(true);
				titleText.text = descriptor.SectionLabel;
			}

			// The first row is created before the loop, so a section always gets at least one row.
			GameObject sectionRow = GameObject.Instantiate<GameObject>(m_sectionSmallPackRow);
			sectionRow.transform.SetParent(m_ContentTransform, false);

			int elementCount = descriptor.PackList.Count;
			int i = 0;
			// i advances for every entry in PackList, including entries that InstanciateGUIPack
			// skips as unavailable.
			for (int j = 0; j < elementCount; j++)
			{
				if (i >= m_packPerRow)
				{
					sectionRow = GameObject.Instantiate<GameObject>(m_sectionSmallPackRow);
					sectionRow.transform.SetParent(m_ContentTransform, false);
					i = 0;
				}

				InstanciateGUIPack(sectionRow.transform, m_SmallPackPrefab, descriptor.PackList[j]);
				i++;
			}
		}

		/// <summary>
		/// Does nothing for an unavailable pack. Otherwise it fills the title and icon, applies the
		/// type-specific setup, and wires the click handler.
		/// </summary>
		void InstanciateGUIPack(Transform packParent, GameObject guiPackPREFAB, MenuShopPack pack)
		{
			if (pack.IsPackAvailable())
			{
				GameObject guiPack = GameObject.Instantiate<GameObject>(guiPackPREFAB);
				guiPack.transform.SetParent(packParent, false);

				GUISmallPack guiSmallPack = guiPack.GetComponent<GUISmallPack>();
				guiSmallPack.m_labelText.text = pack.m_packTitle;
				guiSmallPack.m_pack = pack;

				// A pack without an icon hides the image instead of showing an empty sprite.
				if (pack.m_packIcon != null)
					guiSmallPack.IconImage.sprite = pack.m_packIcon;
				else
					guiSmallPack.IconImage.gameObject.SetActive(false);

				// Only the Common and Gacha types get a subtitle and price setup; any other type
				// keeps the prefab's defaults.
				switch (pack.GetShopPackType())
				{
					case ShopPackType.Common:
					{
						SetupCommonPack(guiSmallPack, pack as CommonShopPack);
						break;
					}

					case ShopPackType.Gacha:
					{
						GachaShopPack gachaPack = pack as GachaShopPack;
						SetupGatchaPack(guiSmallPack, gachaPack);
						TryBackupGachaButton(guiSmallPack, gachaPack);
						break;
					}
				}

				// The lambda captures this pack and widget, so each button opens the info popup
				// for its own pack.
				guiSmallPack.m_button.onClick.AddListener(
					() =>
					{
						OnPackPressed(pack, guiPack);
					});
			}
		}

		/// <summary>
		/// The quantity subtitle and currency icon are shown only when the pack has exactly one
		/// reward. With two or more rewards both are hidden. The price shown is always the pack's
		/// first price.
		/// </summary>
		private void SetupCommonPack(GUISmallPack guiPack, CommonShopPack pack)
		{
			MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

			if (pack.m_rewardList.Count == 1)
			{
				ProgressionReward reward = pack.m_rewardList[0];
				guiPack.m_subtitleText.gameObject.SetActive(true);
				string textQuantity = NumberFormatter.Format((ulong) reward.m_quantity, NumberFormatter.NumberFormat.Separators);
				guiPack.m_subtitleText.text = string.Format(c_subtitlePattern, textQuantity);
				Sprite currencyTexture = null;
				// Reward types other than soft or hard currency leave the icon sprite null.
				switch (reward.m_rewardType)
				{
					case ProgressionReward.RewardType.SoftCurrency:
						currencyTexture = menuSystem.SoftCurrencyTexture;
						break;

					case ProgressionReward.RewardType.HardCurrency:
						currencyTexture = menuSystem.HardCurrencyTexture;
						break;
				}
				guiPack.m_subtitleIcon.sprite = currencyTexture;
			}
			else
			{
				guiPack.m_subtitleIcon.gameObject.SetActive(false);
				guiPack.m_subtitleText.gameObject.SetActive(false);
			}

			ShopPackPrice packPrice = pack.GetFirstPrice();
			guiPack.SetPrice(packPrice, pack.GetSku());
		}

		/// <summary>
		/// A pack with HoursToWait &gt; 0 shows a countdown or READY in place of a price and hides
		/// the price icon. Only packs still counting down are added to m_timedPackList.
		/// </summary>
		private void SetupGatchaPack(GUISmallPack guiPack, GachaShopPack pack)
		{
			guiPack.m_subtitleIcon.gameObject.SetActive(false);
			guiPack.m_subtitleText.gameObject.SetActive(false);
			if (pack.HoursToWait > 0)
			{
				TimeSpan remaining = pack.GetTimeSpan();
				if (remaining > TimeSpan.Zero)
				{
					// Uses TimeSpan's default string format; UpdateTimedPack rewrites this text
					// every frame.
					guiPack.m_mainPrice.text = remaining.ToString();
					m_timedPackList.Add(guiPack);
				}
				else
					guiPack.m_mainPrice.text = c_packReadyLabel;

				guiPack.m_mainPriceIcon.gameObject.SetActive(false);
			}
			else
			{
				// Shows the first affordable price. If none is affordable, the last price is
				// shown, so the button always displays a price.
				ShopPackPrice packPrice = ShopPack.GetFirstAffordablePrice(pack.m_prices);
				if (packPrice == null)
					packPrice = pack.GetLastPrice();
				string sku = pack.GetSku();
				guiPack.SetPrice(packPrice, sku);
			}
		}

		/// <summary>
		/// Iterates backwards so that RemoveAt(i) shifts only entries that have already been
		/// visited.
		/// </summary>
		private void UpdateTimedPack()
		{
			int timedPackCount = m_timedPackList.Count;
			for (int i = timedPackCount - 1; i > -1; i--)
			{
				GUISmallPack guiPack = m_timedPackList[i];
				GachaShopPack pack = guiPack.m_pack as GachaShopPack;
				TimeSpan remaining = pack.GetTimeSpan();
				if (remaining > TimeSpan.Zero)
					guiPack.m_mainPrice.text = remaining.ToString();
				else
				{
					guiPack.m_mainPrice.text = c_packReadyLabel;
					m_timedPackList.RemoveAt(i);
				}
			}
		}
	
		void OnPackPressed(MenuShopPack pack, GameObject GUIObject)
		{
			DisplayPackInfo(pack);
		}

		void DisplayPackInfo(MenuShopPack pack)
		{
			m_purchaseInfoPopup.SetupFromPack(pack);
			m_purchaseInfoPopup.AskOpenPopup();
		}

		/// <summary>
		/// Returns the price only when in-game currency was spent here. It returns null in three
		/// cases: the stash-full error was shown, an IAP was started (completed later in
		/// OnIAPSuccess), or no price was affordable. The stash check applies only to gear-source
		/// packs, and only once the primary tutorial is completed.
		/// </summary>
		ShopPackPrice TryBuyPack(ShopPack pack, ShopPackPrice[] prices)
		{
			if (pack.IsGearSource && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.IsFull && SingletonMonoBehaviour<MightyTutorialManager>.IsCreated() && SingletonMonoBehaviour<MightyTutorialManager>.Instance.IsPrimaryTutorialCompleted())
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowStashFullError();
				return null;
			}

			ShopPackPrice packPrice = ShopPack.GetFirstAffordablePrice(prices);
			if (packPrice != null)
			{
				if (packPrice.Currency == ShopPackCurrency.IAP)
				{
					// Input stays off until OnIAPSuccess or OnIAPFail turns it back on.
					SingletonMonoBehaviour<MightyGlobalData>.Instance.DeactivateUIInputs();
					m_shopManager.BuyThroughIAP(pack);
					return null;
				}
				else
				{
					MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
					MightyResourcesPack resourcesPack = profile.Resources;
					// The float amount is truncated to uint; for example, 99.9 would spend 99.
					resourcesPack.SpendCurrency(
						ShopPack.ConvertCurrencyType(packPrice.Currency),
						(uint) packPrice.Amount,
						pack.GetSku(),
						"MainMenuShop",
						1,
						"null"
					);
					profile.IsDirty = true;
				}
			}

			return packPrice;
		}

		/// <summary>
		/// Gives the pack and closes the current history entry only when TryBuyPack spent currency.
		/// The IAP path finishes in OnIAPSuccess instead.
		/// </summary>
		public void OnBuyPack(MenuShopPack pack)
		{
			ShopPackPrice packPrice = TryBuyPack(pack, pack.m_prices);
			if (packPrice != null)
			{
				OnPackBought(pack, packPrice.Currency, packPrice.Amount);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPop();
			}
		}

		/// <summary>
		/// Same flow as OnBuyPack, but paid from MultiplePrices and completed with
		/// GiveMultiplePack.
		/// </summary>
		public void OnBuyMultiplePack(GachaShopPack pack)
		{
			ShopPackPrice packPrice = TryBuyPack(pack, pack.MultiplePrices);
			if (packPrice != null)
			{
				OnMultiplePackBought(pack, packPrice.Currency, packPrice.Amount);
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPop();
			}
		}

		/// <summary>
		/// Updates the currency display, then rebuilds the list so prices, timers and availability
		/// reflect the purchase.
		/// </summary>
		private void AfterPackBought()
		{
			MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
			menuSystem.UpdateCurrencyUI();

			RefreshList();
		}

		public void OnPackBought(ShopPack pack, ShopPackCurrency priceCurrency, float priceAmount)
		{
			pack.GivePack(priceCurrency, priceAmount);
			AfterPackBought();
		}

		public void OnMultiplePackBought(GachaShopPack pack, ShopPackCurrency priceCurrency, float priceAmount)
		{
			pack.GiveMultiplePack(priceCurrency, priceAmount);
			AfterPackBought();
		}

		/// <summary>
		/// Does nothing if the shop is already active. Otherwise it activates the shop, rebuilds
		/// the list, resets both popups and reports the visit.
		/// </summary>
		public void ShowShop()
		{
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
				RefreshList();
				m_purchaseInfoPopup.AskClosePopup();
				m_errorPopup.ClosePopup();

				SingletonMonoBehaviour<MightyGlobalData>.Instance.ShopManager.NotifyShopVisited();
			}
		}

		public void HideShop()
		{
			if (gameObject.activeSelf)
			{
				gameObject.SetActive(false);
				m_purchaseInfoPopup.ClosePopup();
			}
		}

		/// <summary>
		/// Replaces the caller's list contents with every gacha pack that has a wait time, across
		/// all sections, whether or not the pack is currently available.
		/// </summary>
		public void GetGachaShopPacks(List<GachaShopPack> list)
		{
			list.Clear();
			foreach (MenuShopSection section in m_sectionList)
			{
				foreach (MenuShopPack pack in section.PackList)
				{
					if (pack.GetShopPackType() == ShopPackType.Gacha)
					{
						GachaShopPack gachaPack = (GachaShopPack) pack;
						if (gachaPack.HoursToWait > 0)
							list.Add(gachaPack);
					}
				}
			}
		}

		/// <summary>
		/// Returns the first pack, in section order, whose SKU matches, or null when no pack
		/// matches.
		/// </summary>
		ShopPack GetShopPackFromSku(string sku)
		{
			int sectionCount = m_sectionList.Count;
			for (int i = 0; i < sectionCount; i++)
			{
				MenuShopSection section = m_sectionList[i];
				int potionCount = section.PackList.Count;
				for (int j = 0; j < potionCount; j++)
				{
					if (section.PackList[j].GetSku() == sku)
						return section.PackList[j];
				}
			}
			return null;
		}

		/// <summary>
		/// Re-enables input, then grants the pack at its IAP price, which also refreshes the shop,
		/// and finally tells the info popup the transaction has ended.
		/// </summary>
		void IAPManager.IAPListener.OnIAPSuccess(IIapPack pack)
		{
			SingletonMonoBehaviour<MightyGlobalData>.Instance.ActivateUIInputs();

			ShopPack shopPack = (ShopPack) pack;
			OnPackBought(shopPack, ShopPackCurrency.IAP, pack.GetIAPPrice());

			m_purchaseInfoPopup.NoitfyIapTransactionEnded();
		}

		/// <summary>
		/// A Canceled error only re-enables input. Any other error opens the error popup, which
		/// receives the info popup's transaction-ended notifier as its callback.
		/// </summary>
		void IAPManager.IAPListener.OnIAPFail(IIapPack pack, IAPError errorType)
		{
			SingletonMonoBehaviour<MightyGlobalData>.Instance.ActivateUIInputs();
			if (errorType != IAPError.Canceled)
				m_errorPopup.AskOpenPopup(m_purchaseInfoPopup.NoitfyIapTransactionEnded);
		}

		/// <summary>
		/// The row capacity InstanciateSection uses when deciding to start a new row.
		/// </summary>
		int m_packPerRow = 3;
		public PurchaseInfoPopup PurchaseInfoPopup { get { return m_purchaseInfoPopup; } }

		struct PairGachaDataToGUIPack
		{
			public GachaShopPack GachaShopPack;
			public GUISmallPack GUISmallPack;
		}

		/// <summary>
		/// Stays null until the first gacha widget is recorded.
		/// </summary>
		List<PairGachaDataToGUIPack> m_gachaPairs = null;

		void TryClearBackupedGachaButtons()
		{
			if (m_gachaPairs == null)
				return;
			m_gachaPairs.Clear();
		}
		
		/// <summary>
		/// Records nothing once the primary tutorial is completed, so after that FindGachaButton
		/// finds only pairs recorded before.
		/// </summary>
		void TryBackupGachaButton(GUISmallPack GUISmallPack, GachaShopPack gachaShopPack)
		{
			if (SingletonMonoBehaviour<MightyTutorialManager>.Instance.IsPrimaryTutorialCompleted())
				return;

			if (m_gachaPairs == null)
				m_gachaPairs = new List<PairGachaDataToGUIPack>();

			PairGachaDataToGUIPack pair;
			pair.GachaShopPack = gachaShopPack;
			pair.GUISmallPack = GUISmallPack;

			m_gachaPairs.Add(pair);
		}

		/// <summary>
		/// Matches packs by reference. It returns null if nothing was recorded or no recorded pack
		/// matches.
		/// </summary>
		public Button FindGachaButton(GachaShopPack gachaShopPack)
		{
			if (m_gachaPairs == null)
				return null;

			int gachaCount = m_gachaPairs.Count;
			for (int i = 0; i < gachaCount; i++)
			{
				PairGachaDataToGUIPack pair = m_gachaPairs[i];
				if (pair.GachaShopPack == gachaShopPack)
					return pair.GUISmallPack.m_button;
			}

			return null;
		}
	}
}

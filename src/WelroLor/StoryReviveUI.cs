/*
 * Revive screen. It shows the shared drop cards, the player's hard currency, the revives left and
 * the revive price, and decides whether reviving is allowed. NotifyReviveEnter fills all of this
 * and leaves the revive button disabled. SetReviveButtonInteractable then may enable it and
 * chooses what the quit button does.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class StoryReviveUI : MonoBehaviour, IReviveUI, IMightyIngameLootCardContainer
	{
		[SerializeField]
		private Transform[] m_dropLayoutSlots;
		[System.NonSerialized]
		private List<MightyCard> m_dropCards;

		[SerializeField]
		private Text m_currentCurrencyText;

		[SerializeField]
		private Text m_reviveLeftText;
		[SerializeField]
		private string m_reviveLeftTemplate = "Revives left : <color=#FC912AFF>{0}</color>";

		[SerializeField]
		private Button m_reviveButton;
		[SerializeField]
		private Button m_quitButton;

		[SerializeField]
		private Text m_revivePriceText;
		[SerializeField]
		private string m_prefixPrice = "x";

		[SerializeField]
		private MightyUIManager m_UIManager;

		/// <summary>
		/// Both stay -1 until SetUpReviveButton reads them.
		/// </summary>
		private int m_nbReviveLeft = -1;
		private int m_currentRevivePrice = -1;

		private uint m_currentHardCurrencyCount;

		//-------------------------------------------------------------

		private void Awake()
		{
			GetComponentInParent<MightyUIManager>().RegisterReviveUI(this);
		}

		public void NotifyReviveEnter()
		{
			for (int i = 0; i < m_dropCards.Count; i++)
			{
				AttachAndDisplayMightyCard(m_dropCards[i], m_dropLayoutSlots[i]);
			}
			
			SetUpReviveButton();
		}

		private static void AttachAndDisplayMightyCard(MightyCard card, Transform slot)
		{
			card.transform.SetParent(slot, false);
			RectTransform lCardRectTransform = card.GetComponent<RectTransform>();
			lCardRectTransform.localScale = Vector3.one;
			card.gameObject.SetActive(true);
		}

		public void SetMightyCardList(List<MightyCard> cards)
		{
			m_dropCards = cards;
		}

		private void SetUpReviveButton()
		{
			MightyResourcesPack lPack = MightyGlobalData.Instance.PlayerProfile.Resources;
			m_currentHardCurrencyCount = lPack.HardCurrency;

			m_currentCurrencyText.text = m_currentHardCurrencyCount.ToString();

			m_nbReviveLeft = m_UIManager.GetReviveLeft();

			ShopPack lRevivePack = m_UIManager.GetRevivePack();
			// With no revive pack the price is 0.
			m_currentRevivePrice = (lRevivePack != null) ? (int)lRevivePack.GetFirstPrice().Amount : 0;

			m_reviveLeftText.text = string.Format(m_reviveLeftTemplate, m_nbReviveLeft);

			// The price text is the prefix followed by the amount; for example, prefix x and price
			// 40 give x40.
			StringBuilder lStringBuilder = new StringBuilder(m_prefixPrice);
			lStringBuilder.Append(m_currentRevivePrice.ToString());
			m_revivePriceText.text = lStringBuilder.ToString();

			m_reviveButton.interactable = false;
		}

		public void SetReviveButtonInteractable()
		{
			// Clearing first keeps repeated calls from stacking quit handlers.
			m_quitButton.onClick.RemoveAllListeners();
			// Example: 2 revives left, 50 currency and price 40 enable revive, and quit then asks
			// for confirmation. With 0 revives left, quit goes straight home, unless in a
			// standalone scene, which enables revive in every case. The uint and int operands are
			// compared as long.
			if ((m_nbReviveLeft > 0 && (m_currentHardCurrencyCount >= m_currentRevivePrice))
				|| m_UIManager.IsInStandAloneScene())
			{
				m_reviveButton.interactable = true;
				m_quitButton.onClick.AddListener(m_UIManager.ShowConfimationUIReviveToQuit);
			}
			else
			{
				m_reviveButton.interactable = false;
				m_quitButton.onClick.AddListener(m_UIManager.HomeButtonPressed);
			}
		}
	}
}

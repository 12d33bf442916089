/*
 * Displays a shop price: the current price text is always set, the original price text is shown
 * only when one is given, and a currency icon is picked from sprites held by the menu system
 * singleton, or hidden for IAP.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	public class PriceComponent : MonoBehaviour
	{
		public static string s_currentCurrencyDenominator = "$";

		[SerializeField] private Text m_originalPriceText;
		[SerializeField] private Text m_discountedPriceText;
		[SerializeField] private Image m_currencyIcon;
		[SerializeField] public Text m_label;


		public void SetPrice(ShopPackCurrency currency, string currentPrice, string originalPrice = null)
		{
			MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
			
			m_discountedPriceText.text = currentPrice;

			// Passing null hides the original-price text, and any non-null value shows it.
			if (originalPrice != null)
			{
				m_originalPriceText.gameObject.SetActive(true);
				m_originalPriceText.text = originalPrice;
			}
			else
			{
				m_originalPriceText.gameObject.SetActive(false);
			}
			// Currency values not listed here leave the icon's visibility and sprite as the
			// previous call set them.
			switch (currency)
			{
			case ShopPackCurrency.SC:
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.sprite = menuSystem.SoftCurrencyTexture;
				break;
			case ShopPackCurrency.HC:
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.sprite = menuSystem.HardCurrencyTexture;
				break;
			case ShopPackCurrency.HardGachaKey:
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.sprite = menuSystem.HardGachaKeyTexture;
				break;
			case ShopPackCurrency.EventGachaKey:
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.sprite = menuSystem.EventGachaKeyTexture;
				break;
			case ShopPackCurrency.GuildGachaKey:
				m_currencyIcon.gameObject.SetActive(true);
				m_currencyIcon.sprite = menuSystem.GuildGachaKeyTexture;
				break;
			case ShopPackCurrency.IAP:
				m_currencyIcon.gameObject.SetActive(false);
				break;
			}
		}
	}
}

/*
 * Unity UI view for a small shop pack. SetPrice fills the main price label and currency icon from
 * a ShopPackPrice, and uses the store's formatted price for IAP packs.
 */
using System;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class GUISmallPack : MonoBehaviour
    {
        [SerializeField]
        public Image BackgroundImage;
        [SerializeField]
        public Text m_labelText;
        [SerializeField]
        public Button m_button;
        [SerializeField]
        public Image IconImage;
        [SerializeField]
        public Text m_subtitleText;
        [SerializeField]
        public Image m_subtitleIcon;
        [SerializeField]
        public Text m_mainPrice;
        [SerializeField]
        public Image m_mainPriceIcon;
        [SerializeField]
        public Text m_slashedPrice;
        [NonSerialized]
        public MenuShopPack m_pack;

        // Methods, Public
        public void SetPrice(ShopPackPrice price, string sku)
        {
            MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
            ShopPackCurrency currency = price.Currency;

            // Non-IAP amounts are truncated by the ulong cast, so 1500.7 is formatted as 1500. The
            // icon follows the currency: HC gets the hard texture, SC the soft texture and
            // HardGachaKey the key texture. Any other currency leaves the sprite null while the
            // icon stays active.
            if (currency != ShopPackCurrency.IAP)
            {
                this.m_mainPrice.text = NumberFormatter.Format((ulong)price.Amount, NumberFormatter.NumberFormat.Separators);
                                                this.m_mainPriceIcon.gameObject.SetActive(true);
                Sprite sprite = null;

                if (currency != ShopPackCurrency.HC)
                {
                    if (currency != ShopPackCurrency.SC)
                    {
                        if (currency == ShopPackCurrency.HardGachaKey)
                        {
                            sprite = menuSystem.HardGachaKeyTexture;
                        }
                    }
                    else
                    {
                        sprite = menuSystem.SoftCurrencyTexture;
                    }
                }
                else
                {
                    sprite = menuSystem.HardCurrencyTexture;
                }
                this.m_mainPriceIcon.sprite = sprite;
                return;
            }
            // IAP prices use the descriptor's FormatedPrice. Without a descriptor, for example
            // before the inventory query, the raw configured amount is shown. The currency icon is
            // hidden in both cases.
            ShopManager shopManager = MightyGlobalData.Instance.ShopManager;
            StoreIAPDescriptor storeIAP = shopManager.GetStoreIAP(sku);

            if (storeIAP != null)
            {
                this.m_mainPrice.text = storeIAP.FormatedPrice;
            }
            else
            {
                this.m_mainPrice.text = price.Amount.ToString();
            }
            this.m_mainPriceIcon.gameObject.SetActive(false);
        }
    }
}

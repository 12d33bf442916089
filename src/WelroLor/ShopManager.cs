/*
 * Persists shop state and connects game shop packs to IAPManager. InitializeShopManager builds the
 * IAPManager with this class's handlers and the saved store descriptors, so prices are available
 * before the store replies. BuyThroughIAP refuses purchases while the saved state is unauthorized,
 * and any validation rejection or transport failure sets that state. Validated purchases are sent
 * to tracking with price, level and purchase counts. Purchases recovered without a listener are
 * granted through GivePack.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.OMS;
using SimpleJSON;
using UnityEngine;

namespace WelroLor
{
    [SavableFileName("MightyShop.sav", true)]
    public class ShopManager : Savable
    {
        private IAPManager m_IAP;
        /// <summary>
        /// A single slot, used only to report Banned in BuyThroughIAP; it is separate from
        /// IAPManager's listener list.
        /// </summary>
        private IAPManager.IAPListener m_IAPListener;
        /// <summary>
        /// Replaced by SetupFromSavableObject on load; its descriptor list is handed to IAPManager
        /// at initialization.
        /// </summary>
        private ShopManager.ShopSavable m_data = new ShopManager.ShopSavable();
        private const string c_ubiTransactionIdKey = "Valdemex-Transaction-ID";

        // Methods, Public
        public void InitializeShopManager(List<IIapPack> allSellablePacks)
        {
            this.m_IAP = new IAPManager(allSellablePacks, new Action(this.StoreProductRecived), new Action<IIapPack>(this.RecoverIapPurchase), new Action<IIapPack>(this.RecoverIapFail), new Action<AsyncValue<ReceiptValidation>>(this.HoustonValidated), new Action<string>(this.HoustonRejection), this.m_data.m_IAPDescriptors);
        }

        public void RequestIAPInitialization()
        {
                        this.m_IAP.RequestIAPInitialization();
        }

        public override SavableData GetSavableObject()
        {
            return this.m_data;
        }

        public override void SetupFromSavableObject(SavableData source)
        {
            this.m_data = (source as ShopManager.ShopSavable);
        }

        public void NotifyShopVisited()
        {
            this.m_data.m_NBShopVisited++;
        }

        /// <summary>
        /// Starts a new key at 1 and otherwise increments it, marks the data dirty, and saves at
        /// once unless dontSave is true.
        /// </summary>
        public void NotifyPurchase(string pKey, bool dontSave = false)
        {
            if (this.m_data.ProductBoughtDictionary.ContainsKey(pKey))
            {
                this.m_data.ProductBoughtDictionary[pKey]++;
            }
            else
            {
                this.m_data.ProductBoughtDictionary[pKey] = 1;
            }
            this.IsDirty = true;
            if (!dontSave)
            {
                SingletonMonoBehaviour<SaveManager>.Instance.Save(this);
            }
        }

        /// <summary>
        /// Total purchases across all SKUs; counts of 2 and 1 give 3.
        /// </summary>
        private int NbPurchase
        {
            get
            {
                int num = 0;
                SerializableDictionary<string, int>.Enumerator enumerator = this.m_data.ProductBoughtDictionary.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    num += enumerator.Current.Value;
                }
                return num;
            }
        }

        public int GetNumberOfPurchase(string pKey)
        {
            if (this.m_data.ProductBoughtDictionary.ContainsKey(pKey))
            {
                return this.m_data.ProductBoughtDictionary[pKey];
            }
            return 0;
        }

        public void RegisterToEvents(IAPManager.IAPListener listener)
        {
            if (this.m_IAP != null)
            {
                this.m_IAP.RegisterIapListener(listener);
            }
            this.m_IAPListener = listener;
        }

        /// <summary>
        /// Clears the slot whatever listener is passed.
        /// </summary>
        public void UnregisterToEvents(IAPManager.IAPListener listener)
        {
            if (this.m_IAP != null)
            {
                this.m_IAP.UnregisterIAPListener(listener);
            }
            this.m_IAPListener = null;
        }

        /// <summary>
        /// When unauthorized or uninitialized, the registered listener gets IAPError.Banned; with
        /// no listener, the request is dropped silently.
        /// </summary>
        public void BuyThroughIAP(IIapPack pack)
        {
            if (this.IsAuthorized && this.m_IAP != null)
            {
                this.m_IAP.BuyProduct(pack);
            }
            else if (this.m_IAPListener != null)
            {
                this.m_IAPListener.OnIAPFail(pack, IAPError.Banned);
            }
        }

        /// <summary>
        /// Requires InitializeShopManager to have run first.
        /// </summary>
        public StoreIAPDescriptor GetStoreIAP(string sku)
        {
            return this.m_IAP.GetStoreProduct(sku);
        }

        public bool IsAuthorized
        {
            get
            {
                return this.m_data.IsAuthorized;
            }
        }

        public bool HasBeenPurchased(string pKey)
        {
            return this.GetNumberOfPurchase(pKey) > 0;
        }

        /// <summary>
        /// Reads orderId, then productId (falling back to id), from the validation JSON, keeping
        /// fixed default strings when they are absent. Without a matching store descriptor nothing
        /// is tracked. Otherwise a purchase event goes out with the response header transaction id,
        /// store price and currency, player level, total purchases and shop visits, and the
        /// purchase is logged to the Facebook SDK when it is initialized.
        /// </summary>
        private void HoustonValidated(AsyncValue<ReceiptValidation> result)
        {
            string text = "NoHoustonIdFound";
            JSONNode jsonnode = result.Value["orderId"];

            if (jsonnode != null && jsonnode.Value != null)
            {
                text = jsonnode.Value;
            }


            string text2 = "noSkuReturned";
            JSONNode jsonnode2 = result.Value["productId"];
            if (jsonnode2 == null)
            {
                jsonnode2 = result.Value["id"];
            }
            if (jsonnode2 != null && jsonnode2.Value != null)
            {
                text2 = jsonnode2.Value;
            }
            StoreIAPDescriptor storeIAP = this.GetStoreIAP(text2);
            if (storeIAP == null)
            {
                return;
            }


            string currencyCode = storeIAP.CurrencyCode;
            string priceValue2 = storeIAP.PriceValue.ToString();
            MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
            int currentLevel = playerProfile.Experience.CurrentLevel;
            string etGameEconomy = string.Empty;
            string lastTransactionId = this.m_IAP.LastTransactionId;
            int nbPurchase = this.NbPurchase;
            int nbShopVisited = this.m_data.m_NBShopVisited;

            HttpRequestResult<ReceiptValidation> httpRequestResult = result as HttpRequestResult<ReceiptValidation>;
            Dictionary<string, string> responseHeaders = httpRequestResult.ResponseHeaders;
            string transactionId = "No Transaction Id Found";
            if (httpRequestResult.ResponseHeaders.ContainsKey("Valdemex-Transaction-ID"))
            {
                transactionId = httpRequestResult.ResponseHeaders["Valdemex-Transaction-ID"];
            }
            MightyTrackingManager.PurchaseEvent(transactionId, text2, currencyCode, priceValue2, currentLevel, etGameEconomy, text, nbPurchase, nbShopVisited);


            if (Facebook.Unity.FB.IsInitialized)
            {
                Facebook.Unity.FB.LogPurchase(storeIAP.PriceValue, storeIAP.CurrencyCode, null);
            }
        }
        /// <summary>
        /// Any rejection, including a null code from a transport failure, marks the player
        /// unauthorized; after that, BuyThroughIAP reports Banned.
        /// </summary>
        private void HoustonRejection(string errorCode)
        {
            this.m_data.IsAuthorized = false;
        }


        /// <summary>
        /// Reattaches the store list to the saved data so the latest prices are written on the next
        /// save.
        /// </summary>
        private void StoreProductRecived()
        {
            this.m_data.m_IAPDescriptors = this.m_IAP.StoreProductDescriptors;
        }

        /// <summary>
        /// Grants the pack as paid by IAP at its IAP price; pack must be a ShopPack or the cast
        /// throws.
        /// </summary>
        private void RecoverIapPurchase(IIapPack pack)
        {
            ShopPack shopPack = (ShopPack)pack;
            shopPack.GivePack(ShopPackCurrency.IAP, pack.GetIAPPrice());
        }

        private void RecoverIapFail(IIapPack pack)
        {
        }

        /// <summary>
        /// Authorization is stored as one of two fixed integers, and IsAuthorized is true only for
        /// the authorized value, so any other stored number reads as unauthorized.
        /// </summary>
        [Serializable]
        private class ShopSavable : SavableData
        {
            [UnityEngine.SerializeField]
            public int m_NBShopVisited;

            [NonSerialized]
            public const int c_statusAuthorized = 125639;

            [NonSerialized]
            public const int c_unauthorized = 365983;

            [UnityEngine.SerializeField]
            public SerializableDictionary<string, int> ProductBoughtDictionary = new SerializableDictionary<string, int>();

            [UnityEngine.SerializeField]
            public List<StoreIAPDescriptor> m_IAPDescriptors = new List<StoreIAPDescriptor>();

            [UnityEngine.SerializeField]
            public int AuthorizationStatus = 125639;

            public bool IsAuthorized
            {
                get
                {
                    return this.AuthorizationStatus == 125639;
                }
                set
                {
                    this.AuthorizationStatus = ((!value) ? 365983 : 125639);
                }
            }
        }
    }
}

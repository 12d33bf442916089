/*
 * Wraps Google Play in-app billing through the Prime31 GoogleIAB plugin and reports results to the
 * game through callbacks handed to the constructor. IAPManager builds a private AndroidComponent,
 * which subscribes to the GoogleIABManager events and starts billing. Once billing is reported, it
 * queries the inventory for every sellable SKU, fills the shared store product list, and re-grants
 * and consumes owned non-one-time purchases. A purchase runs BuyProduct, then PurchaseSku, then
 * the plugin, then PurchaseSucceededEvent or PurchaseFailedEvent, which call back into IAPManager
 * to notify listeners or fall back to the recover callbacks. Each successful receipt is then sent
 * to OnlineMobileService for validation, and the outcome is routed to the houston callbacks.
 */
using System;
using System.Collections.Generic;
using Prime31;
using Rendavio.Online;
using Rendavio.Online.OMS;
using UnityEngine;

namespace Rendavio
{
    public class IAPManager
    {
        /// <summary>
        /// Stores the callbacks and copies each pack's SKU into m_allSku in list order for later
        /// inventory queries. It adopts previousDescriptor as the store product list by reference,
        /// so later inventory results are appended to that same list. Initialize runs last so every
        /// field is set before any billing event can reach the component.
        /// </summary>
        public IAPManager(List<IIapPack> allSellablePacks, Action storeProductRetrived, Action<IIapPack> recoverIap, Action<IIapPack> recoverIapFail, Action<AsyncValue<ReceiptValidation>> houstonSuccess, Action<string> houstonReject, List<StoreIAPDescriptor> previousDescriptor)
        {
            this.m_recoverIapCallback = recoverIap;
            this.m_recoverIapFailCallback = recoverIapFail;
            this.m_HoustonValidationSuccessCallBack = houstonSuccess;
            this.m_houstonValidationRejectedCallback = houstonReject;
                        this.m_allSku = new string[allSellablePacks.Count];
            for (int i = 0; i < this.m_allSku.Length; i++)
            {
                this.m_allSku[i] = allSellablePacks[i].GetSku();
            }
            this.m_actionStoreProductRetrived = storeProductRetrived;
            this.m_allSellablePacks = allSellablePacks;
                        // When null, the empty list from the field initializer stays in place.
                        if (previousDescriptor != null)
            {
                this.m_storeProducts = previousDescriptor;
            }
            this.Initialize();
        }

        /// <summary>
        /// Holds the signature of the most recent successful purchase; null until a purchase
        /// succeeds.
        /// </summary>
        public string LastTransactionId
        {
            get
            {
                return this.m_lastTransactionId;
            }
        }

        /// <summary>
        /// Unity's device identifier, sent as deviceid with every receipt validation.
        /// </summary>
        public static string GetDeviceUDID()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>
        /// Duplicate registrations are ignored, so a listener is notified at most once per result.
        /// </summary>
        public void RegisterIapListener(IAPManager.IAPListener listener)
        {
            if (!this.m_IapListeners.Contains(listener))
            {
                this.m_IapListeners.Add(listener);
            }
        }

        public void UnregisterIAPListener(IAPManager.IAPListener listener)
        {
            if (this.m_IapListeners.Contains(listener))
            {
                this.m_IapListeners.Remove(listener);
            }
        }

        /// <summary>
        /// Creating the component subscribes to the billing events and calls GoogleIAB.init.
        /// </summary>
        public void Initialize()
        {
            this.m_android = new IAPManager.AndroidComponent(this);
        }

        /// <summary>
        /// Re-runs GoogleIAB.init without subscribing again.
        /// </summary>
        public void RequestIAPInitialization()
        {
            this.m_android.RequestInitialization();
        }

        /// <summary>
        /// Nothing happens, and neither callback fires, until billing has been reported through
        /// BillingSuported or BillingNotSuported.
        /// </summary>
        public void BuyProduct(IIapPack pack)
        {
            this.m_android.PurchaseSku(pack, new Action<IIapPack>(this.StoreBuyingSuccess), new Action<IIapPack, IAPError>(this.StoreBuyingFail));
        }

        /// <summary>
        /// List.Find returns null when no pack has the SKU.
        /// </summary>
        private IIapPack GetPackFromSku(string sku)
        {
            return this.m_allSellablePacks.Find((IIapPack p) => p.GetSku() == sku);
        }

        /// <summary>
        /// With at least one listener, every listener gets the pack and the recover callback is
        /// skipped. With none, the pack goes to the recover callback, which ShopManager uses to
        /// grant it. The listener count is read once, before the loop.
        /// </summary>
        private void StoreBuyingSuccess(IIapPack pack)
        {
                        int count = this.m_IapListeners.Count;
                        if (count > 0)
            {
                                for (int i = 0; i < count; i++)
                {
                    this.m_IapListeners[i].OnIAPSuccess(pack);
                }
            }
            else
            {
                this.m_recoverIapCallback(pack);
            }
        }

        /// <summary>
        /// Mirrors StoreBuyingSuccess: listeners get the pack and error, or, with none, the
        /// recover-fail callback gets only the pack.
        /// </summary>
        private void StoreBuyingFail(IIapPack pack, IAPError errorType)
        {
                        int count = this.m_IapListeners.Count;
                        if (count > 0)
            {
                                for (int i = 0; i < count; i++)
                {
                    this.m_IapListeners[i].OnIAPFail(pack, errorType);
                }
            }
            else
            {
                this.m_recoverIapFailCallback(pack);
            }
        }

        /// <summary>
        /// Both houston forwarders skip a null callback.
        /// </summary>
        private void HoustonValidationSuccess(AsyncValue<ReceiptValidation> result)
        {
                        if (this.m_HoustonValidationSuccessCallBack != null)
            {
                this.m_HoustonValidationSuccessCallBack(result);
            }
        }

        private void HoustonValidationFail(string errorCode)
        {
                        if (this.m_houstonValidationRejectedCallback != null)
            {
                this.m_houstonValidationRejectedCallback(errorCode);
            }
        }

        /// <summary>
        /// Linear search that returns the first descriptor whose SKU matches exactly, or null. If
        /// the list holds the same SKU twice, the earlier entry wins.
        /// </summary>
        public StoreIAPDescriptor GetStoreProduct(string sku)
        {
                        int count = this.m_storeProducts.Count;
                        for (int i = 0; i < count; i++)
            {
                                if (this.m_storeProducts[i].SKU == sku)
                {
                                        return this.m_storeProducts[i];
                }
            }
                        return null;
        }

        public List<StoreIAPDescriptor> StoreProductDescriptors
        {
            get
            {
                return this.m_storeProducts;
            }
        }

        private void NotifyStoreProductRetrived()
        {
                        if (this.m_actionStoreProductRetrived != null)
            {
                this.m_actionStoreProductRetrived();
            }
        }

        private List<IAPManager.IAPListener> m_IapListeners = new List<IAPManager.IAPListener>(1);

        /// <summary>
        /// Shared by reference with the list the constructor received and with readers of
        /// StoreProductDescriptors; AndroidComponent appends to it.
        /// </summary>
        private List<StoreIAPDescriptor> m_storeProducts = new List<StoreIAPDescriptor>();

        private List<IIapPack> m_allSellablePacks;

        /// <summary>
        /// Built once in the constructor in the same order as m_allSellablePacks and passed to
        /// every inventory query.
        /// </summary>
        private string[] m_allSku;

        private Action<IIapPack> m_recoverIapCallback;

        private Action<IIapPack> m_recoverIapFailCallback;

        private Action<AsyncValue<ReceiptValidation>> m_HoustonValidationSuccessCallBack;

        private Action<string> m_houstonValidationRejectedCallback;

        private Action m_actionStoreProductRetrived;

        private string m_lastTransactionId;

        private IAPManager.AndroidComponent m_android;

        /// <summary>
        /// Price format strings; Current is a mutable static shared by every instance and starts
        /// equal to US.
        /// </summary>
        public static class CurrencyHolder
        {
            public const string US = "{0.00}$";

            public static string Current = "{0.00}$";
        }

        /// <summary>
        /// While any listener is registered, purchase results bypass the recover callbacks.
        /// </summary>
        public interface IAPListener
        {
            void OnIAPSuccess(IIapPack pack);

            void OnIAPFail(IIapPack pack, IAPError errorType);
        }

        /// <summary>
        /// Bridges the static GoogleIABManager events to one IAPManager. Only one in-flight
        /// purchase is tracked, in m_currentPack and its callbacks, so a second PurchaseSku before
        /// the first completes replaces them.
        /// </summary>
        private class AndroidComponent
        {
            public AndroidComponent(IAPManager parent)
            {
                this.m_parent = parent;
                GoogleIABManager.billingSupportedEvent += this.BillingSuported;
                GoogleIABManager.billingNotSupportedEvent += this.BillingNotSuported;
                GoogleIABManager.queryInventorySucceededEvent += this.QueryInventorySucceededEvent;
                GoogleIABManager.queryInventoryFailedEvent += this.QueryInventoryFailedEvent;
                GoogleIABManager.purchaseSucceededEvent += this.PurchaseSucceededEvent;
                GoogleIABManager.purchaseFailedEvent += this.PurchaseFailedEvent;
                GoogleIABManager.consumePurchaseSucceededEvent += this.ConsumePurchaseSucceededEvent;
                GoogleIABManager.consumePurchaseFailedEvent += this.ConsumePurchaseFailedEvent;
                // The result arrives later through billingSupportedEvent or
                // billingNotSupportedEvent.
                GoogleIAB.init(c_key);
            }

            public void PurchaseSku(IIapPack pack, Action<IIapPack> purchaseSuccess, Action<IIapPack, IAPError> purchaseFail)
            {
                                // The pack and callbacks are stored before the plugin call so the
                                // result events can find them.
                                if (this.m_isBillingSuported)
                {
                    this.m_currentPack = pack;
                    this.m_purchaseSuccess = purchaseSuccess;
                    this.m_purchaseFail = purchaseFail;
                    GoogleIAB.purchaseProduct(pack.GetSku());
                }
            }

            public void RequestInitialization()
            {
                GoogleIAB.init(c_key);
            }

            private void BillingSuported()
            {
                this.m_isBillingSuported = true;
                // One inventory query both loads prices and returns the owned purchases to
                // recover.
                GoogleIAB.queryInventory(this.m_parent.m_allSku);
            }

            private void BillingNotSuported(string message)
            {
                                this.m_isBillingSuported = true;
            }

            /// <summary>
            /// Appends one StoreIAPDescriptor per returned SKU without clearing the list, then
            /// notifies the parent. Example: priceAmountMicros 1990000 gives priceValue 1.99. Every
            /// owned purchase whose pack is not one-time is then granted again through the recover
            /// callback, and all such SKUs are consumed in one batch.
            /// </summary>
            private void QueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuList)
            {
                                int count = skuList.Count;
                                for (int i = 0; i < count; i++)
                {
                    GoogleSkuInfo googleSkuInfo = skuList[i];
                    float priceValue = googleSkuInfo.priceAmountMicros / 1000000f;
                    this.m_parent.m_storeProducts.Add(new StoreIAPDescriptor(googleSkuInfo.productId, googleSkuInfo.price, googleSkuInfo.priceCurrencyCode, priceValue));
                }
                this.m_AllGooglePurchases = purchases;
                this.m_parent.NotifyStoreProductRetrived();
                List<string> list = new List<string>();
                count = purchases.Count;
                for (int j = 0; j < count; j++)
                {
                    GooglePurchase googlePurchase = purchases[j];
                    IIapPack packFromSku = this.m_parent.GetPackFromSku(googlePurchase.productId);
                    // One-time packs stay owned and are neither re-granted nor consumed.
                    if (!packFromSku.IsOneTime())
                    {
                        list.Add(googlePurchase.productId);
                        this.m_parent.m_recoverIapCallback(packFromSku);
                    }
                }
                if (list.Count > 0)
                {
                    string[] skus = list.ToArray();
                    GoogleIAB.consumeProducts(skus);
                }
            }

            private void QueryInventoryFailedEvent(string error)
            {
                            }

            /// <summary>
            /// Uses m_currentPack from PurchaseSku, not the purchase's product id. Non-one-time
            /// packs are consumed first, then granted through the success callback, then the
            /// signature is recorded, and only then is the receipt sent for validation.
            /// </summary>
            private void PurchaseSucceededEvent(GooglePurchase purchase)
            {

                if (!this.m_currentPack.IsOneTime())
                {
                    GoogleIAB.consumeProduct(this.m_currentPack.GetSku());
                }
                if (this.m_purchaseSuccess != null)
                {
                    this.m_purchaseSuccess(this.m_currentPack);
                }
                this.m_parent.m_lastTransactionId = purchase.signature;

                // Request fields: the public key, the purchase signature and original JSON
                // receipt, this device's id, and the pack's configured IAP price (0 if it has
                // none).
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary["action"] = "transaction";
                dictionary["publickey"] = c_key;
                dictionary["signature"] = purchase.signature;
                dictionary["receipt"] = purchase.originalJson;
                dictionary["deviceid"] = GetDeviceUDID();
                dictionary["price"] = m_currentPack.GetIAPPrice().ToString();

                // The delegates capture houstonValidation so the handlers can read its result when
                // Then or Except fires.
                AsyncValue<ReceiptValidation> houstonValidation = OnlineMobileService.Instance.ValidateIAPPurchase(dictionary);
                houstonValidation.Then += delegate()
                {
                    HoustonSuccess(houstonValidation);
                };
                houstonValidation.Except += delegate()
                {
                    HoustonFail(houstonValidation);
                };
            }

            /// <summary>
            /// Every failure reports IAPError.Unknown except response -1005, which maps to
            /// Canceled. Response -1002 also re-queries the inventory through CheckIAP, so owned
            /// non-one-time purchases are recovered, while the fail callback still fires with
            /// Unknown.
            /// </summary>
            private void PurchaseFailedEvent(string error, int response)
            {
                IAPError iaperror = IAPError.Unknown;


                if (response == -1005)
                {
                    iaperror = IAPError.Canceled;

                }
                else if (response == -1002)
                {

                    this.CheckIAP();
                }
                if (this.m_purchaseFail != null)
                {
                    this.m_purchaseFail(this.m_currentPack, iaperror);
                }
            }


            private void ConsumePurchaseSucceededEvent(GooglePurchase purchase)
            {
                            }

            private void ConsumePurchaseFailedEvent(string error)
            {
            }

            /// <summary>
            /// A server answer counts as a rejection only when its "code" field is listed in
            /// m_HoustonRejectionError; the parent then gets that code, otherwise the full result.
            /// </summary>
            private void HoustonSuccess(AsyncValue<ReceiptValidation> result)
            {
                string value = result.Value["code"].Value;
                                if (this.m_HoustonRejectionError.Contains(value))
                {
                    this.m_parent.HoustonValidationFail(value);
                }
                else
                {
                    this.m_parent.HoustonValidationSuccess(result);
                }
            }

            /// <summary>
            /// Transport failures reach the parent as a rejection with a null code.
            /// </summary>
            private void HoustonFail(AsyncValue<ReceiptValidation> result)
            {
                                this.m_parent.HoustonValidationFail(null);
            }

            /// <summary>
            /// Results flow through QueryInventorySucceededEvent, which appends descriptors again
            /// and recovers owned non-one-time purchases.
            /// </summary>
            public void CheckIAP()
            {
                GoogleIAB.queryInventory(this.m_parent.m_allSku);
            }

            private const string c_key = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

            private bool m_isBillingSuported;

            private IAPManager m_parent;

            private IIapPack m_currentPack;

            private Action<IIapPack> m_purchaseSuccess;

            private Action<IIapPack, IAPError> m_purchaseFail;

            private List<GooglePurchase> m_AllGooglePurchases;

            /// <summary>
            /// Compared as strings against the "code" field in HoustonSuccess.
            /// </summary>
            private List<string> m_HoustonRejectionError = new List<string>
            {
                "-9",
                "-17"
            };
        }
    }

    /// <summary>
    /// One store product's SKU, display price, currency code and numeric price; Unity-serializable
    /// so ShopManager can save it.
    /// </summary>
    [Serializable]
    public class StoreIAPDescriptor
    {
        public StoreIAPDescriptor(string sku, string price, string currency, float priceValue)
        {
            this.SKU = sku;
            this.FormatedPrice = price;
            this.CurrencyCode = currency;
            this.PriceValue = priceValue;
        }

        /// <summary>
        /// Compares SKU only; price and currency are ignored. other must not be null.
        /// </summary>
        public bool Equal(StoreIAPDescriptor other)
        {
            return this.SKU == other.SKU;
        }

        [SerializeField]
        public string SKU;

        [SerializeField]
        public string FormatedPrice;

        [SerializeField]
        public string CurrencyCode;

        /// <summary>
        /// Numeric price from priceAmountMicros divided by one million; FormatedPrice is the
        /// store's display text.
        /// </summary>
        [SerializeField]
        public float PriceValue;
    }
}

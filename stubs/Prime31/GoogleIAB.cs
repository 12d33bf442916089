// Stand-in for the store billing plug-in (Prime31 Google in-app billing): GoogleIAB calls, the
// GoogleIABManager result events, GooglePurchase and GoogleSkuInfo. It answers unpaid: billing is not
// supported, nothing is sold and nothing is bought, and every call reports its failure through the
// events at once.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public sealed class GoogleSkuInfo
    {
        public string productId;
        public string price;
        public string priceCurrencyCode;
        public long priceAmountMicros;
    }

    public sealed class GooglePurchase
    {
        public string productId;
        public string originalJson;
        public string signature;
    }

    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void BillingNotSupported(string error) { if (billingNotSupportedEvent != null) billingNotSupportedEvent(error); }
        internal static void QueryInventoryFailed(string error) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }
        internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
        internal static void ConsumePurchaseFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
    }

    public static class GoogleIAB
    {
        // Store response code reported with a failed purchase.
        public const int BillingUnavailable = 3;

        /// <summary>
        /// The key is ignored and the failure is raised within this call, so only handlers
        /// subscribed beforehand hear it; the plug-in answers later, once the store replies.
        /// </summary>
        public static void init(string publicKey)
        {
            GoogleIABManager.BillingNotSupported("Billing is not supported on this device");
        }

        public static void queryInventory(string[] skus)
        {
            GoogleIABManager.QueryInventoryFailed("Billing is not set up");
        }

        /// <summary>
        /// Every sku fails alike; the plug-in opens the store's purchase flow instead.
        /// </summary>
        public static void purchaseProduct(string sku)
        {
            GoogleIABManager.PurchaseFailed("Billing is not supported", BillingUnavailable);
        }

        public static void consumeProduct(string sku)
        {
            GoogleIABManager.ConsumePurchaseFailed("Item not owned: " + sku);
        }

        public static void consumeProducts(string[] skus)
        {
            foreach (string sku in skus)
                consumeProduct(sku);
        }
    }
}

// Stand-in for the store billing plug-in (Prime31 Google in-app billing): GoogleIAB calls, the
// GoogleIABManager result events, GooglePurchase and GoogleSkuInfo. It answers unpaid: billing is not
// supported, nothing is sold and nothing is bought. Only a test's own call may open the store
// (BillingSupported, AddProduct); the store then sells the products it was given, keeps what was
// bought until it is consumed, and reports every result through the events at once.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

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

        internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
        internal static void BillingNotSupported(string error) { if (billingNotSupportedEvent != null) billingNotSupportedEvent(error); }
        internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); }
        internal static void QueryInventoryFailed(string error) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }
        internal static void PurchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
        internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
        internal static void ConsumePurchaseSucceeded(GooglePurchase purchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }
        internal static void ConsumePurchaseFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
    }

    public static class GoogleIAB
    {
        // Store response codes reported with a failed purchase.
        public const int BillingUnavailable = 3;
        public const int ItemUnavailable = 4;
        public const int ItemAlreadyOwned = 7;

        static readonly Dictionary<string, GoogleSkuInfo> s_products = new Dictionary<string, GoogleSkuInfo>();
        static readonly Dictionary<string, GooglePurchase> s_owned = new Dictionary<string, GooglePurchase>();
        static string s_publicKey;
        static int s_orderCount;

        // False unless a test opens the store.
        public static bool BillingSupported { get; set; }

        public static void AddProduct(GoogleSkuInfo product)
        {
            s_products[product.productId] = product;
        }

        public static void init(string publicKey)
        {
            s_publicKey = publicKey;
            if (BillingSupported)
                GoogleIABManager.BillingSupported();
            else
                GoogleIABManager.BillingNotSupported("Billing is not supported on this device");
        }

        public static void queryInventory(string[] skus)
        {
            if (!BillingSupported || s_publicKey == null)
            {
                GoogleIABManager.QueryInventoryFailed("Billing is not set up");
                return;
            }
            var purchases = new List<GooglePurchase>();
            var products = new List<GoogleSkuInfo>();
            foreach (string sku in skus)
            {
                GoogleSkuInfo product;
                if (s_products.TryGetValue(sku, out product))
                    products.Add(product);
                GooglePurchase purchase;
                if (s_owned.TryGetValue(sku, out purchase))
                    purchases.Add(purchase);
            }
            GoogleIABManager.QueryInventorySucceeded(purchases, products);
        }

        public static void purchaseProduct(string sku)
        {
            if (!BillingSupported || s_publicKey == null)
            {
                GoogleIABManager.PurchaseFailed("Billing is not supported", BillingUnavailable);
                return;
            }
            if (!s_products.ContainsKey(sku))
            {
                GoogleIABManager.PurchaseFailed("Item unavailable: " + sku, ItemUnavailable);
                return;
            }
            if (s_owned.ContainsKey(sku))
            {
                GoogleIABManager.PurchaseFailed("Item already owned: " + sku, ItemAlreadyOwned);
                return;
            }
            string orderId = "order." + (++s_orderCount);
            string json = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + sku + "\",\"purchaseTime\":"
                + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "}";
            var purchase = new GooglePurchase { productId = sku, originalJson = json, signature = Sign(json) };
            s_owned[sku] = purchase;
            GoogleIABManager.PurchaseSucceeded(purchase);
        }

        public static void consumeProduct(string sku)
        {
            GooglePurchase purchase;
            if (s_owned.TryGetValue(sku, out purchase))
            {
                s_owned.Remove(sku);
                GoogleIABManager.ConsumePurchaseSucceeded(purchase);
            }
            else
            {
                GoogleIABManager.ConsumePurchaseFailed("Item not owned: " + sku);
            }
        }

        public static void consumeProducts(string[] skus)
        {
            foreach (string sku in skus)
                consumeProduct(sku);
        }

        // The store signs the purchase data with its key; here a keyed hash of the data stands for it.
        static string Sign(string data)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(s_publicKey)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }
    }
}

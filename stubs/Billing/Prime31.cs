// Stand-in for the Prime31 in-app billing plugin (namespace Prime31: IAP, GoogleIAB, GoogleIABManager,
// IAPProduct, GooglePurchase), which is not shipped with the project and has no store behind it here.
// It answers unpaid: a product query answers with no products and a purchase fails with
// "billing unavailable", each on the next frame. Only a test's own call to BillingTestData may put
// products or purchases in; no code of the game does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class IAPProduct
    {
        public string productID;
        public string price;
        public string currencyCode;
        public long price_amount_micros;
    }

    public class GooglePurchase
    {
        public string productId;
        public string orderId;
        public string originalJson;
        public string signature;

        public GooglePurchase(Dictionary<string, object> dict)
        {
            productId = Get(dict, "productId");
            orderId = Get(dict, "orderId");
            originalJson = Get(dict, "originalJson");
            signature = Get(dict, "signature");
        }

        static string Get(Dictionary<string, object> dict, string key)
        {
            object value;
            return dict != null && dict.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }
    }

    public static class IAP
    {
        /// <summary>
        /// Answers on the next frame with the known products whose ids are in androidSkus (none
        /// unless a test added some).
        /// </summary>
        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            var skus = new List<string>(androidSkus ?? new string[0]);
            var found = BillingTestData.products.FindAll(p => skus.Contains(p.productID));
            BillingFrames.NextFrame(() => completionHandler?.Invoke(found));
        }
    }

    public static class GoogleIAB
    {
        /// <summary>
        /// Raises GoogleIABManager.purchaseFailedEvent on the next frame, or purchaseSucceededEvent
        /// where a test has put in a purchase of that sku.
        /// </summary>
        public static void purchaseProduct(string sku, string developerPayload)
        {
            GooglePurchase purchase = BillingTestData.purchases.Find(p => p.productId == sku);
            BillingFrames.NextFrame(() =>
            {
                if (purchase != null)
                    GoogleIABManager.purchaseSucceededEvent?.Invoke(purchase);
                else
                    GoogleIABManager.purchaseFailedEvent?.Invoke("Billing unavailable: no store in this build", GoogleIABManager.BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE);
            });
        }

        /// <summary>
        /// Consumes the owned purchase of that sku, if any.
        /// </summary>
        public static void consumeProduct(string sku)
        {
            BillingTestData.purchases.RemoveAll(p => p.productId == sku);
        }
    }

    public static class GoogleIABManager
    {
        /// <summary>Google Play's response code for "billing unavailable".</summary>
        public const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;

        public static Action<GooglePurchase> purchaseSucceededEvent;
        public static Action<string, int> purchaseFailedEvent;
    }

    /// <summary>
    /// For tests only: the store's products and the player's owned purchases, empty unless a test
    /// adds to them. No code of the game calls this.
    /// </summary>
    public static class BillingTestData
    {
        internal static readonly List<IAPProduct> products = new List<IAPProduct>();
        internal static readonly List<GooglePurchase> purchases = new List<GooglePurchase>();

        public static void AddProduct(IAPProduct product)
        {
            products.Add(product);
        }

        public static void AddPurchase(GooglePurchase purchase)
        {
            purchases.Add(purchase);
        }

        public static void Clear()
        {
            products.Clear();
            purchases.Clear();
        }
    }

    /// <summary>
    /// Hidden object, created on first use, that delivers the answers on the next frame as a store
    /// would answer later.
    /// </summary>
    class BillingFrames : MonoBehaviour
    {
        static BillingFrames instance;
        static readonly List<Action> pending = new List<Action>();

        public static void NextFrame(Action action)
        {
            if (instance == null)
            {
                pending.Clear();
                instance = new GameObject("Prime31 billing (stand-in)").AddComponent<BillingFrames>();
            }
            pending.Add(action);
        }

        void Update()
        {
            Action[] due = pending.ToArray();
            pending.Clear();
            foreach (Action action in due)
                action();
        }
    }
}

using System;
using System.Collections.Generic;
using Prime31;
using GameCore.Common;
using GameCore.Net.Gold;
using GameCore.Tools;
using GameCore.UI.Gold;
using I2.Loc;

namespace GameCore
{
    /// <summary>
    /// The game's link to the store's in-app billing (Prime31): product prices, purchases, and
    /// handing a paid purchase to the server, which credits the gold.
    /// </summary>
    public static class IABModule
    {
        /// <summary>
        /// The application's licence key for checking receipts. It is not part of the code.
        /// </summary>
        public static string public_key = string.Empty;

        /// <summary>
        /// True once the module listens to the store's purchase events.
        /// </summary>
        public static bool is_awaken = false;

        static bool canSendData = false;
        static readonly List<GooglePurchase> pending = new List<GooglePurchase>();

        static IABModule()
        {
            GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
            GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
            is_awaken = true;
        }

        /// <summary>
        /// Paid purchases go to the server only while this is true (from the main menu on, not
        /// on the login screen). Purchases made meanwhile are sent when it turns true.
        /// </summary>
        public static bool can_send_data
        {
            get { return canSendData; }
            set
            {
                canSendData = value;
                if (canSendData)
                {
                    while (pending.Count > 0)
                    {
                        GooglePurchase purchase = pending[0];
                        pending.RemoveAt(0);
                        SendToServer(purchase);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the store for the products with these ids; the callback gets those it knows.
        /// </summary>
        public static void RequestProductData(string[] ids, Action<List<IAPProduct>> callback)
        {
            IAP.requestProductData(ids, ids, callback);
        }

        public static void PurchaseProduct(string id, string payload)
        {
            Log.Write("IABModule purchase " + id);
            GoogleIAB.purchaseProduct(id, payload);
        }

        static void OnPurchaseSucceeded(GooglePurchase purchase)
        {
            Log.Write("IABModule purchase succeeded " + purchase.productId);
            if (canSendData)
            {
                SendToServer(purchase);
            }
            else
            {
                pending.Add(purchase);
            }
        }

        static void OnPurchaseFailed(string error, int response)
        {
            Log.Write("IABModule purchase failed (" + response + "): " + error);
            PaymentProgressDialog.Hide();
            ActionManager.Instance.ShowError(ScriptLocalization.Get("shop.gold.purchaseFailed"));
        }

        static void SendToServer(GooglePurchase purchase)
        {
            ActionManager.Request<GoldBuyRequest>().SendBuy(purchase.originalJson, purchase.signature, purchase.productId, purchase.orderId);
        }
    }
}

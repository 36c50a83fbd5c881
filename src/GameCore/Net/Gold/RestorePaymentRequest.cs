/*
 * Asks the in-app billing module for product data again for a player who has a recorded purchase.
 * RestorePayments checks a per-player PlayerPrefs flag and only then starts the coroutine. The
 * coroutine fetches the gold product list, updates player and server data, collects the product
 * ids and passes them to IABModule.RequestProductData with a callback that ignores the result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Net.Gold
{
    public class RestorePaymentRequest : MonoBehaviour
    {
        public void RestorePayments()
        { 
            // The key joins the player id with "_purchase"; the request runs only when that key
            // exists and holds exactly 1, otherwise nothing happens.
            string key = string.Format("{0}_purchase", Player.player_id);
            if (PlayerPrefs.HasKey(key) && PlayerPrefs.GetInt(key) == 1)
            {
                Log.Write("Payment restoration process");
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/gold?payment_type=google_play"));
            }           
        }

        IEnumerator ProcessRequest(string url)
        {
            // The URL goes through JSONWWW.UrlFinalizer before the ManagedWWW is created from it.
            url = JSONWWW.UrlFinalizer(url);
            ManagedWWW www_ = new ManagedWWW(url);
            while (www_.processing)
            {
                yield return 0;
            }
            // Transport errors are only logged and server error objects end the coroutine
            // silently, so the player sees nothing on failure.
            if (!string.IsNullOrEmpty(www_.error))
            {
                Log.Write(www_.error);
                yield break;
            }
            MiniJSON.JSONObject json = MiniJSON.JSONObject.Parse(www_.text);
            www_.Dispose();
            MiniJSON.JSONObject response = json.GetObject("response");
            if (response.ContainsKey("error"))
            {
                yield break;
            }
            NetHelper.Net_player_update(response);
            NetHelper.Net_server_update(response);
            if (response.ContainsKey("payment_products"))
            {
                MiniJSON.JSONArray productsList = response.GetArray("payment_products");
                List<string> productIds = new List<string>();
                if (productsList != null)
                {
                    foreach (object p in productsList)
                    {
                        MiniJSON.JSONObject product = new MiniJSON.JSONObject(p);
                        productIds.Add(product.GetString("id"));
                    }
                }
                IABModule.RequestProductData(productIds.ToArray(), DoNothing);
            }
        }
        /// <summary>
        /// Callback for RequestProductData; the product list it receives is discarded.
        /// </summary>
        private void DoNothing(List<IAPProduct> list)
        {
        }

    }
}

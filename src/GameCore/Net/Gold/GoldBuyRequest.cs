/*
 * Sends a Google Play purchase receipt to the game server for verification and finishes the
 * purchase on the device from the reply. SendBuy posts the receipt JSON, its signature and the
 * product id. ProcessRequestGoogle waits on a QueueWWW request, hides the payment progress dialog,
 * then reads response.error or response.success. The product is consumed through Prime31.GoogleIAB
 * on success and on error code 400, but not on a network failure or any other server error.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.Tools;
using GameCore.Data;
using MiniJSON;
using GameCore.UI.Gold;

namespace GameCore.Net.Gold
{
    public class GoldBuyRequest:MonoBehaviour
    {
        public GoldBuyRequest() { }
        /// <summary>
        /// orderId is not posted. It is only passed to PurchaseDataCollector after a successful
        /// verification.
        /// </summary>
        public void SendBuy(string json, string signature, string product_id, string orderId)
        {
            WWWForm form = new WWWForm();
            form.AddField("bill", json);
            form.AddField("sig", signature);
            form.AddField("productId", product_id);
            StartCoroutine(ProcessRequestGoogle(AppplicationData.server_api + "/api/gold/buyGP", form, product_id, orderId, json, signature));
        }













        private IEnumerator ProcessRequestGoogle(string url, WWWForm form, string product_id, string orderId, string receipt, string signature)
        {
            Log.WriteToScreen(url);
            QueueWWW www_ = QueueWWW.GetInstance(string.Format("purchase_{0}",product_id), url, form);
            while (www_.processing)
            {
                yield return 0;
            }


            // The progress dialog is hidden before any outcome is checked, so it closes on errors
            // as well.
            UI.Gold.PaymentProgressDialog.Hide();
            // On a transport error the product stays unconsumed, and the player is told to contact
            // support.
            if (!string.IsNullOrEmpty(www_.error))
            {
                Log.WriteToScreen(www_.error);
                
                ActionManager.Instance.ShowError("Ошибка связи с сервером. Покупка не может быть завершена. Обратитьсь в службу поддержки.");
                yield break;
            }
            //получили ответ
            var json = JSONObject.Parse(www_.text);
            var response = json.GetObject("response");
            if(response.ContainsKey("error"))
            {
                var error = response.GetObject("error");
                int errCode = error.GetInt("code");
                // Other codes leave the product unconsumed and only show error.message when the
                // server supplies one.
                if(errCode == 400)
                {
                    //неправильные данные, нужно просто потребить
                    Log.Write("purchace fatal error");
                    ActionManager.Instance.ShowError("Покупка не может быть завершена. Обратитьсь в службу поддержки.");
                    global::Prime31.GoogleIAB.consumeProduct(product_id);
                }else if(error.ContainsKey("message"))
                {
                    ActionManager.Instance.ShowError(error.GetString("message"));
                }
                yield break;
            }
            if (response.ContainsKey("success"))
            {
                var success = response.GetObject("success");

                global::Prime31.GoogleIAB.consumeProduct(product_id);

                    // Lowers the counter stored under {player_id}_purchase by one, starting from 0
                    // when the key is unset. A stored 2 becomes 1, and an unset key becomes -1.
                    string key = string.Format("{0}_purchase", Player.player_id);
                    var before_purchases = PlayerPrefs.GetInt(key, 0);
                    PlayerPrefs.SetInt(key, before_purchases-1);
                PurchaseDataCollector.TrackData(product_id, orderId, receipt, signature);
            }


            yield break;
        }
    }
}

/*
 * Fetches the Google Play gold product list from the server and shows it either on the gold screen
 * or in the main shop's gold store. Send starts a coroutine that waits on a queued request, parses
 * the JSON "response", loads the gold scene and polls until it is ready. It then updates player
 * and server data from the response and builds a PanelData of prices for the chosen screen.
 * ActionManager.is_request_wait is cleared on the transport-error path and at the end of a
 * successful parse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Gold;

namespace GameCore.Net.Gold
{
    public class GoldProductListMulti : MonoBehaviour
    {
        public void Send()
        {
            Send(false);
        }

        /// <summary>
        /// isInShop picks where the list goes: false fills the UIGold scene and switches to the
        /// Gold state, true fills the main shop's gold store and switches to Shop_main.
        /// </summary>
        public void Send(bool isInShop)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/gold/getList?payment_type=google_play", isInShop));
        }

        IEnumerator ProcessRequest(string url, bool isInShop)
        {
            // Read before any yield, so the later SceneReady check gets the counter value from
            // when this request began.
            int Request_number = ActionManager.Request_number;
            Log.Write("GoldProductList.ProcessRequest [" + url + "]");
            // The queued request is fetched under the name "payment_list", and the loop below
            // polls it once per frame until it finishes.
            QueueWWW www_ = QueueWWW.GetInstance("payment_list", url);

            while (www_.processing)
            {
                yield return 0;
            }
            if (!string.IsNullOrEmpty(www_.error))
            {
                Log.Write(www_.error);
                ActionManager.Instance.ShowError(www_.error);
                www_.Dispose();
                ActionManager.is_request_wait = false; // последовательные запросы разрешаем
                yield break;
            }
            Debug.Log(www_.text);
            MiniJSON.JSONObject json = MiniJSON.JSONObject.Parse(www_.text);
            www_.Dispose();
            MiniJSON.JSONObject response = json.GetObject("response");
            // The gold scene is loaded and awaited even when the response carries an error, so
            // both branches below run only once the scene is ready.
            StateMachine.LoadScene(ActionManager.SceneNames.UIGold);
            while (!ActionManager.Instance.State.SceneReady(ActionManager.SceneNames.UIGold, Request_number))
            {
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            }
            // The description and message are both logged, but only the message is shown to the
            // player, and only when the key exists.
            if (response.ContainsKey("error"))
            {
                MiniJSON.JSONObject error = response.GetObject("error");
                Log.Write(error.GetString("description") + "  /  " + error.GetString("message"));
                if (error.ContainsKey("message"))
                {
                    ActionManager.Instance.ShowError(error.GetString("message"));
                }
                yield break;
            }
            NetHelper.Net_player_update(response);
            NetHelper.Net_server_update(response);
            if (response.ContainsKey("payment_products"))
            {
                MiniJSON.JSONArray productsList = response.GetArray("payment_products");
                UIGold.PanelData data = new UIGold.PanelData();
                data.price = new List<UIGold.PanelData_Price>();
                
                // If GetArray yields null, the price list stays empty and the screen is still set
                // with no entries.
                if (productsList != null)
                {
                    foreach (object p in productsList)
	                {
		                // Each entry is wrapped in a JSONObject; id and price are read as strings,
		                // and gold, bonus and mark as ints.
		                MiniJSON.JSONObject product = new MiniJSON.JSONObject(p);
                        UIGold.PanelData_Price panelData = new UIGold.PanelData_Price();
                        panelData.product_id = product.GetString("id");
                        panelData.gold = product.GetInt("gold");
                        panelData.bonus = product.GetInt("bonus");
                        panelData.price = product.GetString("price");
                        panelData.mark = product.GetInt("mark");
                        data.price.Add(panelData);
                        Log.Write(string.Format("get product id=[{0}]", panelData.product_id));
                    }
                }
                if (!isInShop)
                {
                    ActionManager.Instance.State.GetSceneComponent<UIGold>().Set(data);
                    ActionManager.Instance.State.state = StateMachine.GameState.Gold;
                }
                else
                {
                    ActionManager.Instance.State.GetScene(ActionManager.SceneNames.UIShopMain).GetComponent<UI.ShopMain.UIShopMain>().Set_gold_store(data);
                    ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                    ActionManager.is_request_wait = false;
                }
            } 
            // Reached on every path past the error checks, including when payment_products is
            // absent, so the shop branch's reset is repeated here.
            ActionManager.is_request_wait = false;
        }
    }
}

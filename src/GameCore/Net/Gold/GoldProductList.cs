/*
 * Fetches the Google Play gold product list from the server and shows it either in the UIGold
 * purchase screen or in the shop's gold store. ProcessRequest downloads through ManagedWWW, parses
 * the reply, loads the UIGold scene and waits for it. It then applies player and server updates
 * through NetHelper and builds one UIGold.PanelData_Price per entry in payment_products. The
 * isInShop flag only changes where the finished PanelData goes and which game state is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.UI;
using GameCore.Data;
using MiniJSON;
using GameCore.UI.Gold;
using GameCore.Tools;




namespace GameCore.Net.Gold
{
    public class GoldProductList:MonoBehaviour
    {

        public GoldProductList() { }

        /// <summary>
        /// Defaults to the standalone UIGold purchase screen rather than the shop.
        /// </summary>
        public void Send()
        {
            Send(false);
        }

        public void Send(bool isInShop)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/gold?payment_type=google_play", isInShop));
        }









        private IEnumerator ProcessRequest(string url, bool isInShop)
        {

            // Request_number is only passed to SceneReady here. It is never compared with
            // ActionManager.Request_number afterwards, so this request is not dropped when a newer
            // one starts.
            int Request_number = ActionManager.Request_number; // скопировать ID этого запроса

            Log.Write("GoldProductList.ProcessRequest");
            // The URL is completed by JSONWWW.UrlFinalizer because ManagedWWW is given the raw
            // string.
            url = JSONWWW.UrlFinalizer(url);
            Debug.Log(url);
            Log.Write("GoldProductList.ProcessRequest [" + url + "]");
            ManagedWWW www_ = new ManagedWWW(url);

           

            while (www_.processing)
            {
                yield return 0;
            }
            // Network error: the error is shown, the scene is not loaded and is_request_wait is
            // cleared.
            if (!string.IsNullOrEmpty(www_.error))
            {
                Log.Write(www_.error);
                Debug.Log(www_.error);
                ActionManager.Instance.ShowError(www_.error);
                www_.Dispose();
                ActionManager.is_request_wait = false; // последовательные запросы разрешаем
                yield break;
            }
            Debug.Log(www_.text);
            var json = JSONObject.Parse(www_.text);
            www_.Dispose();

            var response = json.GetObject("response");
            // UIGold is loaded in both modes, isInShop included, and only after a reply without a
            // network error has been parsed.
            StateMachine.LoadScene("UIGold");

            #region дожидаемся смены сцены
            while (!ActionManager.Instance.State.SceneReady("UIGold", Request_number))
            {
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            }
            #endregion

            // A server error is shown once the scene is ready, and the coroutine returns before
            // is_request_wait is cleared.
            if (response.ContainsKey("error"))
            {
                var error = response.GetObject("error");
                Debug.Log(error.GetString("description") + "  /  " + error.GetString("message"));
                Log.Write(error.GetString("description") + "  /  " + error.GetString("message"));
                if (error.ContainsKey("message"))
                {
                    ActionManager.Instance.ShowError(error.GetString("message"));
                }
                yield break;
            }

            //Player data updated

            Net.NetHelper.Net_player_update(response);

            

            //Server date updated
            Net.NetHelper.Net_server_update(response);


            // Without payment_products no panel is filled, and the method goes straight to
            // clearing is_request_wait.
            if (response.ContainsKey("payment_products"))
            {
                var payment_products = response.GetArray("payment_products");

                UIGold.PanelData data = new UIGold.PanelData();
                data.price = new List<UIGold.PanelData_Price>();
                // A null array leaves data.price empty, but data is still delivered below.
                if (payment_products != null)
                    {
                        foreach (object obj in payment_products)
                        {
                            var product = new JSONObject(obj);
                            UIGold.PanelData_Price p = new UIGold.PanelData_Price();
                            p.product_id = product.GetString("id");
                            p.gold = product.GetInt("gold");
                            p.bonus = product.GetInt("bonus");
                            p.price = product.GetString("price");
                            p.mark = product.GetInt("mark");
                            
                            data.price.Add(p);

                            Log.Write(string.Format("get product id=[{0}]", p.product_id));

                        

                        }
                    }

                
                
                // Outside the shop the list fills UIGold and the state becomes Gold. Inside the
                // shop it fills UIShopMain's gold store and the state becomes Shop_main.
                if (!isInShop)
                {
                    //Активируем форму покупки
                    ActionManager.Instance.State.GetSceneComponent<UIGold>().Set(data);
                    ActionManager.Instance.State.state = StateMachine.GameState.Gold;
                }
                else
                {
                    ActionManager.Instance.State.GetScene("UIShopMain").GetComponent<UI.ShopMain.UIShopMain>().Set_gold_store(data);
                    ActionManager.Instance.State.state = StateMachine.GameState.Shop_main;
                    ActionManager.is_request_wait = false; // последовательные запросы разрешаем
                }
                

            }



            // Cleared on every path that reaches here, including the shop branch, which has
            // already cleared it.
            ActionManager.is_request_wait = false; // последовательные запросы разрешаем



            yield break;
        }
    }
}

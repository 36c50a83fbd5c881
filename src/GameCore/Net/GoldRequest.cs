/*
 * Calls either the free money endpoint or the Google Play gold list and shows any returned gold
 * offers on the UIGold screen. The coroutine builds gold and bonus prices, then polls every 0.1 s
 * until the gold scene is ready. It applies the data only if Request_number is unchanged, and it
 * neither loads the scene itself nor clears is_request_wait.
 */
using UnityEngine;
using System.Collections;
using GameCore.Data;
using GameCore.Common;
using MiniJSON;
using GameCore.UI.Gold;

namespace GameCore.Net
{
    public class GoldRequest : MonoBehaviour
    {
		public void SendFreeGold()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/main/money", null));
		}

		public void SendGold()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/gold?payment_type=google_play", null));
		}


        IEnumerator ProcessRequest(string url, WWWForm form)
		{
			// Read before the request, so a newer request started meanwhile makes this one drop
			// its result.
			int Request_number = ActionManager.Request_number;
			JSONWWW www = new JSONWWW (url, form);

			while (www.processing) {
				yield return 0;
			}
			JSONObject response = www.GetResponse ();
            www.Dispose();

			if (response != null)
			{
				if (response.ContainsKey("payment_products"))
				{
					UIGold.PanelData data = new UIGold.PanelData();
					data.price = new System.Collections.Generic.List<UIGold.PanelData_Price>();
					
					
					JSONArray payment_products = response.GetArray("payment_products");
					// Only gold and bonus are read here; product_id, price and mark are not set.
					foreach (object p in payment_products)
					{
						JSONObject payment_product = new JSONObject(p);
						UIGold.PanelData_Price panelData = new UIGold.PanelData_Price();
						panelData.gold = payment_product.GetInt("gold");
						panelData.bonus = payment_product.GetInt("bonus");
						data.price.Add(panelData);
					}
					
					while (!ActionManager.Instance.State.SceneReady(ActionManager.SceneNames.UIGold))
					{
						yield return new WaitForSeconds(0.1f);
					}
					// The counter is checked after the scene wait, so a request overtaken during
					// either wait is discarded.
					if (Request_number!=ActionManager.Request_number)
					{
						yield break;
					}
					ActionManager.Instance.State.GetSceneComponent<UIGold>().Set(data);
					ActionManager.Instance.State.state= StateMachine.GameState.Gold;
				}
			}
		}
    }
}

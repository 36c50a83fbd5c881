/*
 * Requests the silver-for-gold exchange offers and buys a given silver amount, showing the offers
 * on the GoldBySilver screen or, in the admin variant, queuing a main menu request. All three
 * entry points share one coroutine. It first sends a money request sized from silverBuy, then
 * calls the bySilver endpoint, and drops the result if ActionManager.Request_number changed
 * meanwhile. Otherwise it shows a success popup and the offers, then shows a tooltip and clears
 * is_request_wait.
 */
using UnityEngine;
using System.Collections;
using GameCore.Data;
using GameCore.Common;
using GameCore.UI.GoldBySilver;
using MiniJSON;
using GameCore.UI.OtherProfile;

namespace GameCore.Net
{
    public class GoldBySilverRequest : MonoBehaviour
    {
        /// <summary>
        /// Last silver amount passed to a buy method, read by ProcessRequest to size the money
        /// request; plain list requests leave it at its previous value, 0 at first.
        /// </summary>
        int silverBuy;
		public void SendGoldBySilver()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/gold/bySilver", null, false));
		}

        public void SendGoldBySilverBuy(int silver)
        {
            // A zero amount sends nothing and leaves silverBuy unchanged.
            if (silver != 0)
            {
                silverBuy = silver;
                
                WWWForm form = new WWWForm();
                form.AddField("silver", silver);
                
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/gold/bySilver", form, false));
            }
        }

        /// <summary>
        /// Same request as SendGoldBySilverBuy, but the offers lead to a main menu request instead
        /// of the GoldBySilver screen, and no popup is shown.
        /// </summary>
        public void SendGoldBySilverBuy_Admin(int silver)
        {
            if (silver != 0)
            {
                silverBuy = silver;
                
                WWWForm form = new WWWForm();
                form.AddField("silver", silver);
                
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/gold/bySilver", form, true));
            }
        }

        IEnumerator ProcessRequest(string url, WWWForm form, bool is_admin)
		{
			int Request_number = ActionManager.Request_number;
			// Every caller passes a bySilver URL, so this money request runs on each call; its
			// gold parameter is silverBuy / 100 + 1 in integer division, so 250 silver gives 2 + 1
			// = 3 and silverBuy 0 gives 1, and its response is never read.
			if (url.Contains("bySilver"))
			{

				JSONWWW www_gold = new JSONWWW (AppplicationData.server_api + "/api/main/money?gold="+(silverBuy / 100+1).ToString());

				while (www_gold.processing) {
					yield return 0;
				}
			}

			JSONWWW www = new JSONWWW (url, form);

			while (www.processing) {
				yield return 0;
			}
			JSONObject response = www.GetResponse ();
			www.Dispose ();
			// If another request changed Request_number while this one was running, the response
			// is ignored and is_request_wait is not reset here.
			if (Request_number!=ActionManager.Request_number)
			{
				yield break;
			}
			if (response != null)
			{
                if (response.ContainsKey("success"))
                {
                    JSONObject success = response.GetObject("success");
                    // The popup goes under the parent of the UIOtherProfile scene object at unit
                    // scale and origin, and destroys itself when its TweenAlpha finishes.
                    if (!is_admin)
                    {

                        string label = "Серебро было успешно куплено в размере " + success.GetInt("silver").ToString();

                        GameObject Pop_up = GameObject.Instantiate(ActionManager.Instance.Prefab_popup) as GameObject;
                        Pop_up.transform.parent = ActionManager.Instance.State.GetSceneComponent<UIOtherProfile>().transform.parent;
                        Pop_up.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                        Pop_up.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                        Pop_up.transform.GetComponentInChildren<UILabel>().text = label;
                        EventDelegate.Add(Pop_up.GetComponent<TweenAlpha>().onFinished, delegate()
                            {
                                Destroy(Pop_up);
                            });
                    }
                }
                if (response.ContainsKey("buy_silver"))
				{
                    Debug.Log("Информация о серебре имеется");
                    UIGoldBySilver.PanelData data = new UIGoldBySilver.PanelData();
					JSONObject info = response.GetObject("buy_silver");
					if (info.ContainsKey("changes"))
					{
						// data.price is created only when "changes" is present; otherwise the
						// panel gets a PanelData whose price is left as the constructor set it.
						data.price = new System.Collections.Generic.List<UIGoldBySilver.PanelData_Price>();
						
						
						JSONArray prices = info.GetArray("changes");
						foreach (object p in prices)
						{
							JSONObject price = new JSONObject(p);
							UIGoldBySilver.PanelData_Price panelData = new UIGoldBySilver.PanelData_Price();
							panelData.gold = price.GetInt("gold");
							panelData.silver = price.GetInt("silver");
							data.price.Add(panelData);
						}
					}
                    
                    if (is_admin)
                    {
                        GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.MainMenu);

                    }
                    else
                    {
                        ActionManager.Instance.State.GetSceneComponent<UIGoldBySilver>().Set(data);
						ActionManager.Instance.State.state= StateMachine.GameState.GoldBySilver;
                    }




				}
			}
			else
			{
				// A null response sets is_need_resend and skips all panel updates.
				ActionManager.is_need_resend=true;
			}

            // Shown after every response that was not discarded, including a null one.
            GameCore.UI.Tooltip.UITooltip.Show("Получено дополнительное серебро!");

			ActionManager.is_request_wait=false;
		}
    }
}

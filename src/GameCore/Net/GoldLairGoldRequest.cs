/*
 * Reads and buys the lair gold offer. Both entry points share one coroutine that calls the
 * lairGold endpoint, with no form for a query and a form carrying change=1 for a purchase. A
 * success object produces a popup with the gold amount, a lair_gold object fills the
 * UIGoldLairGold panel and switches state, and is_request_wait is cleared at the end.
 */
using UnityEngine;
using System.Collections;
using GameCore.Data;
using GameCore.Common;
using MiniJSON;
using GameCore.UI.GoldLairGold;
using GameCore.UI.OtherProfile;

namespace GameCore.Net
{
    public class GoldLairGoldRequest : MonoBehaviour
    {
		public void SendGoldLairGold()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/gold/lairGold", null));
		}

        public void SendGoldLairGoldBuy()
        {
            WWWForm form = new WWWForm();
            // change=1 is the only field sent; the caller passes no quantity.
            form.AddField("change", 1);

            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/gold/lairGold", form));
        }

        IEnumerator ProcessRequest(string url, WWWForm form)
		{

			// No Request_number is captured, so the response is applied whenever it arrives.
			JSONWWW www = new JSONWWW (url, form);

			while (www.processing) {
				yield return 0;
			}
			JSONObject response = www.GetResponse ();
            www.Dispose();

			if (response != null)
			{
                if (response.ContainsKey("success"))
                {
                    JSONObject success = response.GetObject("success");

                    string label = "Золото было успешно куплено в размере " + success.GetInt("gold").ToString();

                    // The popup prefab and its parent both come from the UIOtherProfile scene
                    // component, so that scene must be loaded for this branch to work.
                    GameObject Pop_up = GameObject.Instantiate(ActionManager.Instance.State.GetSceneComponent<UIOtherProfile>().Prefab_error) as GameObject;
                    Pop_up.transform.parent = ActionManager.Instance.State.GetSceneComponent<UIOtherProfile>().transform.parent;
                    Pop_up.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    Pop_up.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    Pop_up.transform.GetComponentInChildren<UILabel>().text = label;
                    EventDelegate.Add(Pop_up.GetComponent<TweenAlpha>().onFinished, delegate()
                        {
                            Destroy(Pop_up);
                        });
                }

				if (response.ContainsKey("lair_gold"))
				{
					UIGoldLairGold.PanelData data = new UIGoldLairGold.PanelData();
					JSONObject info = response.GetObject("lair_gold");
					// The panel gets the remaining gold and the silver price, both read as ints
					// from lair_gold.
					data.gold_left = info.GetInt("gold_left");
					data.silver_price = info.GetInt("silver_price");

					ActionManager.Instance.State.GetSceneComponent<UIGoldLairGold>().Set(data);
                    ActionManager.Instance.State.state = StateMachine.GameState.GoldLairGold;

				}

			}
			// Cleared on every path, including a null response.
			ActionManager.is_request_wait = false;
		}
    }
}

/*
 * Fetches a clan's budget from the server, or adds gold and silver to it as form fields, and shows
 * the result in the clan budget panel. Both public methods call the same endpoint with the clan id
 * in the query. The coroutine waits for the response, copies the clan_budget object into a
 * PanelData, passes it to the UIClanBudget scene component and then switches the game state to
 * ClanBudget.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using GameCore.Data;
using GameCore.UI.ClanBudget;

namespace GameCore.Net
{
	public class ClanBudgetRequest : MonoBehaviour {
	
		public void SendClanBudget(int id){
			StartCoroutine (ProcessRequest (AppplicationData.server_api+"/api/clan/budget?id="+id, null));
		}

		public void SendClanBudget_add(int id, int gold, int silver) {
			
			WWWForm form = new WWWForm ();
			form.AddField ("gold", gold);
			form.AddField ("silver", silver);
			StartCoroutine (ProcessRequest (AppplicationData.server_api+"/api/clan/budget?id="+id, form));
		}


		IEnumerator ProcessRequest(string url, WWWForm form) {	
			JSONWWW www = new JSONWWW(url, form);
			while(www.processing){
				yield return 0;
			}

			JSONObject response = www.GetResponse();
			www.Dispose ();

			// A null response, or one without clan_budget, leaves both the panel and the game
			// state unchanged, and the caller is not told.
			if(response != null) {
				if(response.ContainsKey("clan_budget")) {
					UIClanBudget.PanelData panel_data = new UIClanBudget.PanelData();

					JSONObject resp = response.GetObject("clan_budget");
					panel_data.id = resp.GetInt("id");
					panel_data.name = resp.GetString("name");
					panel_data.silver = resp.GetInt("silver");
					panel_data.gold = resp.GetInt("gold");
					panel_data.diamond = resp.GetInt("diamond");
					panel_data.gold_limit = resp.GetInt("gold_limit");
					panel_data.can_add_budget = resp.GetBoolean("can_add_budget");
					panel_data.can_budget_time_left = resp.GetString("can_budget_time_left");

					Common.ActionManager.Instance.State.GetSceneComponent<UIClanBudget>().Set(panel_data);
					Common.ActionManager.Instance.State.state = Common.StateMachine.GameState.ClanBudget;
				}
			}
		}
	}
}

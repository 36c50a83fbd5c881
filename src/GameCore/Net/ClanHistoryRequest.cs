/*
 * Loads a clan's event history into the unlimited list of the UIClanHistory scene. It fetches
 * either a first page or further pages in one direction from a known id. Send(string) stores the
 * clan id, loads the scene and starts a fetch with way 0. Send(int,int) reuses the stored id, so
 * it depends on an earlier Send(string). ProcessRequest waits for the response and the scene,
 * turns each history entry into a list element keyed by its id and adjusts the list's id bounds.
 * Only a way 0 fetch switches the game state to ClanHistory.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using GameCore.Data;

using GameCore.UI.Fight;
using GameCore.Common;
using GameCore.UI;

namespace GameCore.Net
{
	public class ClanHistoryRequest : MonoBehaviour {

        enum RequestType
		{
			Main,
		};
		/// <summary>
		/// This is the page size sent as limit; a page shorter than this is treated as the end of
		/// history in that direction.
		/// </summary>
		private const int unlimitedLimit = 40;
		private string clanIdLast;
		/// <summary>
		/// Read by ProcessRequest after the response arrives, so it reflects whichever Send call
		/// ran most recently.
		/// </summary>
		bool is_update = false;

		public ClanHistoryRequest(){
		}
		private string clanIdParam() { return "clan_id=" + clanIdLast; }
		private string limitParam() { return "limit=" + unlimitedLimit; }

		public void Send(string clanId){
			is_update = false;
			clanIdLast = clanId;
			Debug.Log ("Get Clan History: /api/clan/getHistory?"+clanIdParam()+"limit="+unlimitedLimit);
			// Uses way 0 with lastid -999; -999 fails the lastid > -10 check, so the short-page
			// bounds update never runs for a first fetch.
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/getHistory?"+clanIdParam()+"&"+limitParam(), null, RequestType.Main, 0, -999));
		}


		public void Send(int way, int lastId){
			is_update = true;
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/getHistory?"+clanIdParam()+"&"+limitParam()+"&way="+way+"&filter="+lastId, null, RequestType.Main, way, lastId));
		}
		IEnumerator ProcessRequest(string url, WWWForm form, RequestType RT, int way, int lastid) {
			int Request_number = ActionManager.Request_number;
			if (!is_update){
				GameCore.Common.StateMachine.LoadScene("UIClanHistory");
			}
			JSONWWW www = new JSONWWW (url, form);
			while (www.processing) {
				yield return 0;
			}
		
			JSONObject response = www.GetResponse ();
			      
			www.Dispose ();

			// An update that returns after the player has left the history screen is dropped.
			if (is_update && (StateMachine.currentState != StateMachine.GameState.ClanHistory)){
				Debug.Log("Break Update Request");
				ActionManager.is_request_wait = false;
				yield break;
			}

			while (!ActionManager.Instance.State.SceneReady("UIClanHistory",Request_number))
			{
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}

           if(Request_number != ActionManager.Request_number)
           {
               yield break;
           }             
				if (response != null)
				{
					NetHelper.Net_player_update(response);
					NetHelper.Net_server_update(response);

					if (response.ContainsKey("error"))
					{
                        ActionManager.is_request_wait = false;
                        yield break;
                    }

					if (RT == RequestType.Main)
					{	
						FENNOVO_UnlimitedList_2 unlimitedList = ActionManager.Instance.State.GetSceneComponent<UIClanHistory>().unlimitedList;
						
						if (response.ContainsKey("history"))
						{
							JSONArray history = response.GetArray("history");
							int count = 0;
							foreach (object historyResp in history)
							{
							    JSONObject resp = new JSONObject(historyResp);
							    FENNOVO_UnlimitedList_2.ElementClass el = new FENNOVO_UnlimitedList_2.ElementClass();

								int historyId = resp.GetInt("id");
								int typeId = resp.GetInt ("code");
								if (resp.ContainsKey("code"))		   { el.data.Add("code",		typeId.ToString());}
								if (resp.ContainsKey("date"))		   { el.data.Add("date",		resp.GetString("date"));}
								if (resp.ContainsKey("player_name"))	   { el.data.Add("player_name",	resp.GetString("player_name"));}
								if (resp.ContainsKey("player_name2"))  { el.data.Add("player_name2",resp.GetString("player_name2"));}
								// For codes 4 and 5 the data field is read as an int and stored as
								// text; for every other code it is stored as a string.
								if (typeId == 4 || typeId == 5){
									if (resp.ContainsKey("data"))		   { el.data.Add("data",		resp.GetInt("data"	).ToString());}
								} else {
									if (resp.ContainsKey("data"))		   { el.data.Add("data",		resp.GetString("data"	));}
								}
								// With way 0, each element is added with the flag set to true and
								// the maximum id is raised after each entry.
								unlimitedList.AddElement(historyId, el, (way==0));
								if (way == 0) unlimitedList.SetMaxId(historyId, false);

								count++;
								// Tracks the furthest id seen. For example, with way 1, lastId 100
								// and entries 101 to 120, lastid becomes 120, and because 20 is
								// fewer than 40 the list's maximum id is fixed at 120.
								if (way ==  1 && historyId > lastid) lastid = historyId;
								if (way == -1 && historyId < lastid) lastid = historyId;
							}
							if (count < unlimitedLimit && lastid > -10)
							{
								if (way ==  1) unlimitedList.SetMaxId(lastid, false);
								if (way == -1) unlimitedList.SetMinId(lastid, true);
							}
						}

						if (way == 0){
							ActionManager.Instance.State.state = StateMachine.GameState.ClanHistory;
							ActionManager.Instance.State.GetSceneComponent<UIClanHistory>().Set(new UIClanHistory.PanelData());
						}
					}
				}
                ActionManager.is_request_wait = false;
                yield break;
		}
	}
}

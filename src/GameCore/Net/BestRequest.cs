/*
 * Requests leaderboard pages for players, PvP and clans, turns the JSON reply into a
 * UIBest.PanelData and hands it to the UIBest scene. Each public Send method builds a URL and
 * starts the ProcessRequest coroutine. A URL without "filter" is a first request and replaces the
 * whole panel through Set. A paged request appends rows through AddPlayer or AddClan and may mark
 * where the list ends. Coroutines share ActionManager.Request_number to drop stale replies, clear
 * ActionManager.is_request_wait when done, and poll SceneReady before touching UIBest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

using GameCore.Data;
using GameCore.Common;
using GameCore.UI.Best;
using GameCore.Tools;

namespace GameCore.Net
{
	//Данный класс отвечает за отправку запроса на сервер для получение детального списка лучших по рейтингу
	//А также приводит полученные данные к нормальному виду и отправляет их в UIBest
	public class BestRequest : MonoBehaviour
	{
		/// <summary>
		/// Category tag passed along with each request; how a reply is parsed is decided by the
		/// keys found in the response.
		/// </summary>
		private enum RequestType: int
		{
			Players = 0, 
			PVP 	= 1,  
			Clans	= 2,
			New_Players = 3,
		}//\\

		// Функция для отправки запроса для получения списка лучших

		public void SendBest()
		{
			// First-page request: no form, expected count 0, HardSwitch true and way 0, so the
			// reply replaces the whole panel through Set.
			StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/best", null, 0, RequestType.Players, true, 0, 0));
		}

		//=============//

		public void SendBestPVP()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/best/pvp", null, 0, RequestType.PVP, true, 0, 0));
		}

		//=============//

		public void SendBestClans()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/best/clans", null, 0, RequestType.Clans, true, 0, 0));
		}

		//=============//

		public void SendBest_find_clan(string name){
			// Clan search posts the name as a form field; the URL has no "filter", so the result
			// replaces the panel like a first request.
			WWWForm form = new WWWForm();
			form.AddField("name", name);
			Debug.Log("name: "+name);
			StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/best/searchClan", form, 0, RequestType.Clans, true, 0, 0)); 
		}

		public void SendBest_add_clan(string name){
			WWWForm form = new WWWForm();
			form.AddField("name", name);
			Debug.Log("Создания клана пока нету");
		}

		//=============//

		public void SendBest_new_pve(int place_from,int place_to,UIBest.ListType Category)
		{
			// Places are clamped to at least 1 so the filter value and the count below stay
			// positive.
			if (place_from < 1) {
				place_from = 1;
			}//\\
			if (place_to < 1) {
				place_to = 1;
			}//\\

			// Number of places in the requested range, inclusive in either direction: from 1 to 10
			// gives 10, and from 30 to 21 also gives 10. The value is also kept in the public
			// field.
			V_pos_count = Mathf.Abs(place_to - place_from) + 1;

			// Only the three listed categories send anything, and each returns after starting its
			// coroutine.
			if (Category == UIBest.ListType.Players) {
				if (place_to < place_from) {
					// Range running upward (place_to below place_from): filter is place_to - 1
					// with way=1. From 30 to 21 this sends filter=20&way=1&limit=10.
					StartCoroutine (ProcessRequest (AppplicationData.server_api + "/api/best?filter=" + (place_to -1).ToString() + "&way=1&limit=" + V_pos_count.ToString(),
						null, V_pos_count, RequestType.Players, false, 1, place_to));
				} else {
					// Range running downward: filter is place_to + 1 with way=-1. From 11 to 20
					// this sends filter=21&way=-1&limit=10. way and place_to are passed on so
					// ProcessRequest can detect the end of the list.
					StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/best?filter="+(place_to+1).ToString()+ "&way=-1&limit=" + V_pos_count.ToString(), 
						null, V_pos_count, RequestType.Players, false, -1, place_to));
				}
				return;
			}//\\

			if (Category == UIBest.ListType.PVP) {
				if (place_to < place_from) {
					StartCoroutine (ProcessRequest (AppplicationData.server_api + "/api/best/pvp?filter=" + (place_to - 1).ToString () + "&way=1&limit=" + V_pos_count.ToString (),
						null, V_pos_count, RequestType.PVP, false, 1, place_to));
				} else {
					StartCoroutine (ProcessRequest (AppplicationData.server_api + "/api/best/pvp?filter=" + (place_to + 1).ToString () + "&way=-1&limit=" + V_pos_count.ToString (),
						null, V_pos_count, RequestType.PVP, false, -1, place_to));
				}
				return;
			}//\\

			if (Category == UIBest.ListType.Clans) {
				if (place_to < place_from) {
					StartCoroutine (ProcessRequest (AppplicationData.server_api + "/api/best/clans?filter=" + (place_to - 1).ToString () + "&way=1&limit=" + V_pos_count.ToString (),
						null, V_pos_count, RequestType.Clans, false, 1, place_to));
				} else {
					StartCoroutine (ProcessRequest (AppplicationData.server_api + "/api/best/clans?filter=" + (place_to + 1).ToString () + "&way=-1&limit=" + V_pos_count.ToString (),
						null, V_pos_count, RequestType.Clans, false, -1, place_to));
				}
				return;
			}//\\
		}//\\

		// Функция для отправки запроса для получения списка лучших

		public int V_pos_count;

		/// <summary>
		/// Loads UIBest, waits for the reply and the scene, then fills PanelData from either the
		/// "best"/"best_pvp" block or the "best_clans" block. After every wait it rechecks that the
		/// request is still current.
		/// </summary>
		private IEnumerator ProcessRequest(string url, WWWForm form, int V_pos_count, RequestType RType, bool HardSwitch, int way, int place_to)
		{
			// Snapshot of the global request counter. If the counter has moved by the time the
			// reply arrives, a newer request has started and this reply is discarded.
			int Request_number = ActionManager.Request_number;

			// Any non-zero localRatingState asks the server for the local rating by adding
			// local=1.
			bool isLocal = UIBest.localRatingState != 0;

			if( isLocal ) {
				url = NetHelper.AddGetParam( url, "local", "1" );
			}

			// The scene starts loading before the network call, so both can progress at the same
			// time.
			StateMachine.LoadScene("UIBest");
			Debug.Log(url);
			// The paged Send methods are the only ones that put "filter" in the URL, so its
			// absence marks a first request.
			bool Is_first_request = url.IndexOf("filter") < 0;
			JSONWWW www = new JSONWWW(url, form);
			while (www.processing) {
				yield return 0;
			}//\\
			JSONObject response = www.GetResponse();
			www.Dispose();

			if (Request_number != ActionManager.Request_number) {
				yield break;
			}//\\

			// Polls every StateMachine.V_waitfor_scene seconds until UIBest is ready for this
			// request number.
			while (!ActionManager.Instance.State.SceneReady ("UIBest", Request_number)) {
				yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
			}//\\
			Log.Write ("Is_first_request = {0}",Is_first_request);
			if(response != null)
			{
				UIBest.PanelData data = new UIBest.PanelData();
				data.isLocal = isLocal;

				// блок 1 |ЕСЛИ В ЗАПРОСЕ ЕСТЬ БЛОК ИГРОКОВ|

				if (response.ContainsKey("best") || response.ContainsKey("best_pvp")) {
					Log.Write ("response contains best or best_pvp");
					// A paged player reply that arrives after the user has switched to the Clans
					// tab is dropped, and the wait flag is cleared.
					if (HardSwitch == false && ActionManager.Instance.State.GetSceneComponent<UIBest> ().GetListType () == UIBest.ListType.Clans) {
						ActionManager.is_request_wait = false;
						yield break;
					}//\\
					JSONObject best = null;
					if (response.ContainsKey ("best")) {
						Log.Write ("responce contains best");
						best = response.GetObject ("best");
						data.Category = UIBest.ListType.Players;
					}//\\
					// If both keys are present, best_pvp wins because it is read second.
					if (response.ContainsKey ("best_pvp")) {
						Log.Write ("responce contains best_pvp");
						best = response.GetObject ("best_pvp");
						data.Category = UIBest.ListType.PVP;
					}//\\

					// Highest place seen in this batch; it becomes V_last_element when the batch
					// is short.
					int Max_id = 0;

					if(best.ContainsKey("players"))
					{
						Log.Write ("best contains players");
						data.players = new List<UIBest.PanelData_players>();
						JSONArray players = best.GetArray("players");

						foreach(object value in players)
						{
							JSONObject val = new JSONObject(value);

							UIBest.PanelData_players player = new UIBest.PanelData_players();
							player.id = val.GetInt("id");
							player.place = val.GetInt("place");
							player.name = val.GetString("name");
							if (val.ContainsKey ("img")) {
								player.img = val.GetString ("img");
							}//\\
							player.rating = val.GetInt("rating");

							if (val.ContainsKey ("me")) {
								Log.Write ("me at list, name = {0}, rating = {1}, place = {2}, id = {3}",player.name,player.rating,player.place, player.id);
								player.me = val.GetBoolean ("me");
							}//\\

							data.players.Add(player);

							if (player.place > Max_id) {
								Max_id = player.place;
							}//\\
						}//\\

						// Fewer rows than requested means the list has ended. With limit 10 and
						// only places 41–44 returned, V_last_element becomes 44. First requests
						// pass a count of 0, so this never fires for them.
						if (players.Length < V_pos_count) {
							Debug.Log ("Максимальное значение установлено на " + Max_id.ToString ());
							while (!ActionManager.Instance.State.SceneReady ("UIBest", Request_number)) {
								yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
							}//\\
							if (Request_number != ActionManager.Request_number) {
								yield break;
							}//\\
							ActionManager.Instance.State.GetScene("UIBest").GetComponent<UIBest>().V_last_element = Max_id;
						}
					}//\\

					// The caller's own row arrives separately from the list; its name is also
					// copied into Player.player_name.
					if(best.ContainsKey("me"))
					{
						JSONObject me = best.GetObject("me");
						data.player_me.id = me.GetInt("id");
						data.player_me.place = me.GetInt("place");
						data.player_me.name = me.GetString("name");		
						if (me.ContainsKey ("img")) {
							data.player_me.img = me.GetString ("img");
						}//\\
						data.player_me.rating = me.GetInt("rating");
						data.player_me.me = true;
						Player.player_name = data.player_me.name;
						Log.Write ("me at best name = {0}, rating = {1}, place = {2}, id = {3}",data.player_me.name,data.player_me.rating,data.player_me.place, data.player_me.id);
					}
					else
					{
						data.player_me.me = false;
					}
					// The scene and the request number are checked again right before writing to
					// UIBest.
					while (!ActionManager.Instance.State.SceneReady ("UIBest", Request_number)) {
						yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
					}//\\
					if (Request_number != ActionManager.Request_number) {
						yield break;
					}//\\
					// A first request replaces the panel and switches the game state to Best.
					// Paged requests only append rows.
					if (Is_first_request) {
						ActionManager.Instance.State.GetScene ("UIBest").
							GetComponent<UIBest> ().
							Set (data);
						ActionManager.Instance.State.state = StateMachine.GameState.Best;
					} else {
						// -2 means no row has been seen yet; the first row sets both bounds.
						int min_id = -2;
						int max_id = -2;
						foreach (UIBest.PanelData_players obj in data.players) {
							if (min_id == -2) {
								min_id = obj.place;
							}
							if (obj.place < min_id) {
								min_id = obj.place;
							}
							if (max_id == -2) {
								max_id = obj.place;
							}
							if (obj.place > max_id) {
								max_id = obj.place;
							}
							ActionManager.Instance.State.GetSceneComponent<UIBest> ().AddPlayer (obj);
						}
						// Downward paging whose highest returned place is below place_to means the
						// list ended early: with place_to 20 and rows up to 17, V_id_last is 17.
						// With no rows, max_id stays -2 and the fallback is place_to -
						// V_pos_count, so 20 - 10 gives 10.
						if (way == -1 && max_id < place_to) {
							Debug.Log ("УСТАНОВЛЕН ПОСЛЕДНИЙ ЭЛЕМЕНТ С ID = "+ max_id);
							ActionManager.Instance.State.GetSceneComponent<UIBest> ().GetUList().V_id_last = max_id == -2 ? place_to - V_pos_count : max_id;
						}//\\
					}
				}//\\

				// блок 2 |ЕСЛИ В ЗАПРОСЕ ЕСТЬ БЛОК КЛАНОВ|
				else if(response.ContainsKey("best_clans")) 
				{
					JSONObject best_clans = response.GetObject("best_clans");
					// Clan replies always use the Clans category, whatever RequestType was passed.
					data.Category = UIBest.ListType.Clans;

					int Max_id = 0;

					if(best_clans.ContainsKey("clans"))
					{
						data.clans = new List<UIBest.PanelData_clans>();
						JSONArray clans = best_clans.GetArray("clans");

						foreach(object value in clans)
						{
							JSONObject val = new JSONObject(value);

							UIBest.PanelData_clans clan = new UIBest.PanelData_clans();

							clan.id = val.GetInt("id");
							clan.place = val.GetInt("place");
							clan.name = val.GetString("name");
							clan.level = val.GetInt("level");
							// Each clan's image string is turned into a static-data URL and
							// wrapped for download.
							clan.url = new WWWWrapped(NetHelper.FormStaticDataURL(val.GetString("img")));
							if (val.ContainsKey ("gerb_id")) {
								clan.clan_herb_id = val.GetInt ("gerb_id");
							}//\\
							if (val.ContainsKey ("me")) {
								clan.me = val.GetBoolean ("me");
							}//\\

							data.clans.Add(clan);

							if (clan.place > Max_id) {
								Max_id = clan.place;
							}//\\
						}
					}

					if(best_clans.ContainsKey("me"))
					{
						JSONObject me = best_clans.GetObject("me");

						data.player_me.id = me.GetInt("id");
						data.player_me.place = me.GetInt("place");
						data.player_me.name = me.GetString("name");
						if (me.ContainsKey ("img")) {
							data.player_me.img = me.GetString ("img");
						}//\\
						// Clan "me" entries may carry a level instead of a rating; the level then
						// fills the rating slot.
						if (me.ContainsKey ("rating")) {
							data.player_me.rating = me.GetInt ("rating");
						}//\\
						else if (me.ContainsKey ("level")) {
							data.player_me.rating = me.GetInt ("level");
						}//\\
						data.player_me.me = true;
					}
					else
					{
						data.player_me.me = false;
					}

					if (Is_first_request) {
						while (!ActionManager.Instance.State.SceneReady ("UIBest", Request_number)) {
							yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
						}//\\
						if (Request_number != ActionManager.Request_number) {
							yield break;
						}//\\
						ActionManager.Instance.State.GetScene ("UIBest").
							GetComponent<UIBest> ().
							Set (data);
						ActionManager.Instance.State.state = StateMachine.GameState.Best;
					} else {
						if (Request_number != ActionManager.Request_number) {
							yield break;
						}//\\
						// A paged clan reply is dropped if the user is no longer on the Clans tab,
						// unless HardSwitch is set.
						if (HardSwitch == false && ActionManager.Instance.State.GetSceneComponent<UIBest> ().GetListType () != UIBest.ListType.Clans) {
							ActionManager.is_request_wait = false;
							yield break;
						}//\\
						int min_id = -2;
						int max_id = -2;
						foreach (UIBest.PanelData_clans obj in data.clans) {
							if (min_id == -2) {
								min_id = obj.place;
							}
							if (obj.place < min_id) {
								min_id = obj.place;
							}
							if (max_id == -2) {
								max_id = obj.place;
							}
							if (obj.place > max_id) {
								max_id = obj.place;
							}
							ActionManager.Instance.State.GetSceneComponent<UIBest> ().AddClan (obj);
						}
						Debug.Log("============================================================ "+way.ToString()+" _ "+max_id.ToString() + " _ " + place_to.ToString());
						// Same end-of-list check as in the player branch, applied to clan places.
						if (way == -1 && max_id < place_to) {
							Debug.Log ("УСТАНОВЛЕН ПОСЛЕДНИЙ ЭЛЕМЕНТ С ID = "+ max_id);
							ActionManager.Instance.State.GetSceneComponent<UIBest> ().GetUList().V_id_last = max_id == -2 ? place_to - V_pos_count : max_id;
						}//\\
					}
				}//\\
			}//\\
			else
			{
				// An empty or failed reply flags the request for resending.
				ActionManager.is_need_resend = true;
			}//\\

			// Reached on normal completion only; the early stale-request exits leave
			// is_request_wait untouched.
			ActionManager.is_request_wait = false;
		}//\\
	}//\\
}//\\

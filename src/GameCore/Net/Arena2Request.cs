/*
 * Fetches the second arena's fight list or reports a finished fight to the server. Once the
 * response and both UI scenes are ready, it fills the arena panel or moves on. Send and SendFinish
 * each start RequestProcess with their own URL and request type. The coroutine loads the two
 * scenes, waits for the JSON download, then waits for the scenes. A snapshot of
 * ActionManager.Request_number lets a response that arrives after a newer request be dropped. The
 * shared ActionManager.is_request_wait flag is cleared at the end of every run that is not
 * dropped, including null and error responses.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using GameCore.Common;
using GameCore.Data;

namespace GameCore.Net {
	public class Arena2Request : MonoBehaviour {

		/// <summary>
		/// Cached instance: the inst getter creates it through ActionManager.Request on first use
		/// and returns the same one afterwards.
		/// </summary>
		private static Arena2Request instValue;
		public static Arena2Request inst {
			get {
				if (instValue == null)
					instValue = ActionManager.Request<Arena2Request>();
				return instValue;
			}
		}
		
		public void Send() {
			StartCoroutine(RequestProcess(AppplicationData.server_api + "/api/arena2", RequestType.Main));
		}

		/// <summary>
		/// lastId becomes the last_enemy query value, so 7 gives a URL ending in
		/// /api/arena2/fight?last_enemy=7. For this request type only Player.is_level_up is checked
		/// later, and the response body is not parsed.
		/// </summary>
		public void SendFinish(int lastId) {
			StartCoroutine(RequestProcess(AppplicationData.server_api + "/api/arena2/fight?last_enemy=" + lastId.ToString(), RequestType.Finish));
		}

		enum RequestType {Main, Finish}

		IEnumerator RequestProcess(string url, RequestType RT) {
			// If ActionManager.Request_number differs from this snapshot once the scenes are
			// ready, the coroutine exits without touching the UI or is_request_wait.
			int Request_number = ActionManager.Request_number;
			
			// Both scenes are requested before the download starts, so they load while it runs.
			// The waits below then block until each scene is ready for this request number.
			StateMachine.LoadScene("UI_SalePromotion");
			StateMachine.LoadScene("uiarena2");
			
			JSONWWW www = new JSONWWW(url);
			while (www.processing) {
				yield return 0;
			}
			
			JSONObject response = www.GetResponse();
			
			// The response is read before disposal, so only the parsed JSONObject is used from
			// here on.
			www.Dispose();
			
			while (!ActionManager.Instance.State.SceneReady("UI_SalePromotion", Request_number)) {
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}

			while (!ActionManager.Instance.State.SceneReady("uiarena2", Request_number)) {
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			
			if (Request_number != ActionManager.Request_number) yield break;
			
			// A response carrying an "error" key is treated like a null one: nothing is parsed,
			// and only the flag reset at the end runs.
			if (response != null && !response.ContainsKey("error")) {
				if (RT == RequestType.Main && response.ContainsKey("status")) {
					Debug.Log("status exist");
					
					JSONObject o_status = response.GetObject("status");
					UI.Fight.UIArena2.PanelData data = new UI.Fight.UIArena2.PanelData();

					// A missing upgrade_link sets the player flag to false instead of keeping an
					// earlier value.
					if (o_status.ContainsKey("upgrade_link")) {
						Data.Player.isCanUpgradeAmuletOnArena = o_status.GetBoolean("upgrade_link");
					}
					else {
						Data.Player.isCanUpgradeAmuletOnArena = false;
					}
					
					data.needShowTutorial = o_status.DefGetBool("tutorial", false);
					
					if (o_status.ContainsKey("fights")) {
						Debug.Log("fights exist");

						JSONArray o_fights_list = o_status.GetArray("fights");
						// Each array element becomes one DataTarget, appended to data.targetList
						// in server order. Keys that are absent leave that target's fields at
						// their defaults.
						foreach(var fight_var in o_fights_list) {
							JSONObject o_fight = new JSONObject(fight_var); 
							UI.Fight.UIArena2.DataTarget target = new GameCore.UI.Fight.UIArena2.DataTarget();

							if (o_fight.ContainsKey("index")) {
								target.fightId = o_fight.GetInt("index");
							}
							
							// квант награды
							if (o_fight.ContainsKey("reward")) {
								JSONObject o_reward = o_fight.GetObject("reward");
								if (o_reward.ContainsKey("silver")) {
									target.rewardSilver = o_reward.GetInt("silver");
								}
								if (o_reward.ContainsKey("exp")) {
									target.rewardExp = o_reward.GetInt("exp");
								}
								if (o_reward.ContainsKey("win")) {
									// win is read from inside the reward object, not from the
									// fight object itself.
									target.isWin = o_reward.GetBoolean("win"); 
								}
								if (o_reward.ContainsKey("items")) {
									JSONArray o_items_list = o_reward.GetArray("items");
									foreach(var item_var in o_items_list) {
										JSONObject o_item = new JSONObject(item_var);
										GameCore.UI.UIReward_v4.ItemData item = new GameCore.UI.UIReward_v4.ItemData();
										// name and item_id are read without a key check, unlike
										// the optional slot_id, best and type_id.
										item.name = o_item.GetString("name");
										item.item_id = o_item.GetInt("item_id");
										if (o_item.ContainsKey("slot_id")) {
											item.slot_id = o_item.GetInt("slot_id");
										}
										if (o_item.ContainsKey("best")) {
											// best arrives as an integer: any value above zero
											// becomes true, while 0 or a negative value gives
											// false.
											item.best = o_item.GetInt("best") > 0;
										}
										if (o_item.ContainsKey("type_id")) {
											item.type_id = o_item.GetInt("type_id");
										}
										target.rewItems.Add(item);
									}
								}
							}

							// квант состояния игрока
							if (o_fight.ContainsKey("player")) {
								JSONObject o_player = o_fight.GetObject("player");
								if (o_player.ContainsKey("health")) {
									// One health value fills both current and maximum, so each
									// fight starts at full health; for example, health 350 gives
									// 350 of 350.
									target.plHealthCur = target.plHealthMax = o_player.GetInt("health");
								}
							}

							// квант состояния цели
							if (o_fight.ContainsKey("target")) {
								JSONObject o_target = o_fight.GetObject("target");
								if (o_target.ContainsKey("health")) {
									target.healthCur = target.healthMax = o_target.GetInt("health");
								}
								if (o_target.ContainsKey("strength")) {
									target.str = o_target.GetInt("strength");
								}
								if (o_target.ContainsKey("defense")) {
									target.def = o_target.GetInt("defense");
								}
								target.targetName = o_target.GetString("name");
								target.targetAvatar = o_target.GetString("ava");
								if (o_target.ContainsKey("force")) {
									target.isForced = o_target.GetBoolean("force");
								}
							}

							// лог
							if (o_fight.ContainsKey("log")) {
								JSONArray o_log_list = o_fight.GetArray("log");
								// Each log entry holds the damage and ability for both sides of
								// one exchange. A side missing from the entry leaves its fields at
								// their defaults.
								foreach(var log_var in o_log_list) {
									JSONObject o_log = new JSONObject(log_var);
									UI.Fight.UIArena2.DataLog log = new GameCore.UI.Fight.UIArena2.DataLog();
									if (o_log.ContainsKey("target")) {
										JSONObject o_tg = o_log.GetObject("target");
										if (o_tg.ContainsKey("last_damage")) {
											log.damageToTarget = o_tg.GetInt("last_damage");
										}
										if (o_tg.ContainsKey("ability")) {
											log.abilityToTarget = o_tg.GetString("ability"); 
										}
									}
									if (o_log.ContainsKey("player")) {
										JSONObject o_pl = o_log.GetObject("player");
										if (o_pl.ContainsKey("last_damage")) {
											log.damageToPlayer = o_pl.GetInt("last_damage"); 
										}
										if (o_pl.ContainsKey("ability")) {
											log.abilityToPlayer = o_pl.GetString("ability");
										}
									}
									target.logList.Add(log);
								}
							}

							// квант списка
							data.targetList.Add(target);
						}
					}
					
					// The panel still receives data when "fights" is absent; targetList then stays
					// as the PanelData constructor left it.
					GameCore.UI.Fight.UIArena2.inst.Set(data);
				}
				else if (RT == RequestType.Finish) {
					
					// A level-up shows the level-up reward instead of queueing the main menu
					// request.
					if (Data.Player.is_level_up)
						GameCore.UI.UIReward_v4.inst.SetLevelUpReward();
					else
						ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
				}
			}
			ActionManager.is_request_wait = false;
		}
	}
}

/*
 * Drives the first arena screen. Five public methods call different arena endpoints, and all of
 * them feed one coroutine that downloads JSON, waits for the UIArena scene and updates it. The
 * shape of the response, not the method called, decides what happens, checked in this order: an
 * "arena" object fills the fight panel, a "fights" array fills the history, and a "reward" object
 * opens the reward panel. A response is dropped without UI changes if ActionManager.Request_number
 * moved on during the download. ActionManager.is_request_wait is cleared on every path except that
 * drop.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using GameCore.UI.Fight;
using GameCore.Data;
using GameCore.Common;
using System.Collections.Generic;

namespace GameCore.Net {
	public class ArenaRequest : MonoBehaviour {
		public void Send() {
			StartCoroutine(RequestProcess(AppplicationData.server_api + "/api/arena"));
		}
		
		public void SendAttack() {
			StartCoroutine(RequestProcess(AppplicationData.server_api + "/api/arena/fight"));
		}
		
		public void GetFights() {
			StartCoroutine(RequestProcess(AppplicationData.server_api + "/api/arena/getfights"));
		}
		
		public void GetReward() {
			StartCoroutine(RequestProcess(AppplicationData.server_api + "/api/arena/getreward"));
		}
		
		public void GetItem(int item_id) {
			// item_id goes into the query string, so 12 gives /api/arena/getitem?item_id=12.
			StartCoroutine(RequestProcess(AppplicationData.server_api + "/api/arena/getitem?item_id=" + item_id.ToString()));
		}
		
		IEnumerator RequestProcess(string url) {
			int Request_number = ActionManager.Request_number;
			
			StateMachine.LoadScene("UIArena");
			
			JSONWWW www = new JSONWWW(url);
			while (www.processing) {
				yield return 0;
			}
			
			JSONObject response = www.GetResponse();
			
			www.Dispose();

			// Here the stale check comes before the scene wait, so an outdated response never
			// waits for UIArena.
			if (Request_number != ActionManager.Request_number) yield break;
			
			while (!ActionManager.Instance.State.SceneReady("UIArena", Request_number)) {
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			
			if (response != null && !response.ContainsKey("error")) {
				if (response.ContainsKey("arena")) {
					JSONObject o_arena = response.GetObject("arena");
					// player is read from the top level of the response, not from inside "arena",
					// and its fields are read without a null check.
					JSONObject o_player = response.GetObject("player");
					
					JSONObject o_enemy = o_arena.GetObject("enemy");
					JSONObject o_status = o_arena.GetObject("status");
					JSONObject o_result = o_arena.GetObject("result");
					
					// total_reward is looked up only when a fight result exists. Without a result
					// there is no reward panel data.
					JSONObject o_reward = (o_result != null) ? o_result.GetObject("total_reward") : null;
					
					UIArena.PanelData data = new UIArena.PanelData();
					
					data.player_name = o_arena.GetString("player_name");
					
					data.player_strength = o_player.GetInt("strength");
					data.player_defense = o_player.GetInt("defense");
					data.player_health = o_player.GetInt("health");
					data.player_texture_str = o_arena.GetString("player_avatar");
					
					// tutorial is read with GetBoolean, not with a defaulting getter.
					data.needShowTutorial = o_arena.GetBoolean("tutorial");
					
					// Without upgrade_link, is_amulet_upgrade keeps its PanelData default.
					if (o_arena.ContainsKey("upgrade_link")) {
						data.is_amulet_upgrade = o_arena.GetBoolean("upgrade_link");
					}
					
					if (o_enemy != null) {
						data.enemy_name = o_enemy.GetString("name");
						data.enemy_strength = o_enemy.GetInt("strength");
						data.enemy_defense = o_enemy.GetInt("defense");
						data.enemy_health = o_enemy.GetInt("health");
						data.enemy_texture_str = o_enemy.GetString("avatar");
						data.enemy_force = o_enemy.GetBoolean("force");
					}
					
					if (o_result != null) {
						data.arena_fight_result = new GameCore.UI.Fight.UIArena.ArenaFightResult();
						data.arena_fight_result.result_status = o_result.GetBoolean("status");
						data.arena_fight_result.result_exp = o_result.GetInt("exp");
						data.arena_fight_result.result_silver = o_result.GetInt("silver");
						
						if (o_result.ContainsKey("items")) {
							// The item list is created only when "items" is present and otherwise
							// keeps its default. Each entry contributes only its item_id.
							data.arena_fight_result.items = new List<int>();
							JSONArray o_items = o_result.GetArray("items");
							foreach(var fi in o_items) {
								JSONObject o_fi = new JSONObject(fi);
								data.arena_fight_result.items.Add(o_fi.GetInt("item_id"));
							}
						}
					}
					
					if (o_reward != null) {
						GameCore.UI.UIReward_v4.PanelData fight_result_rewad_data_var = new GameCore.UI.UIReward_v4.PanelData();
						fight_result_rewad_data_var.exp = o_reward.GetInt("exp");
						fight_result_rewad_data_var.silver = o_reward.GetInt("silver");
						// item_count fills items_trash, and state true with type Arena marks this
						// as the arena reward.
						fight_result_rewad_data_var.items_trash = o_reward.GetInt("item_count");
						fight_result_rewad_data_var.state = true;
						fight_result_rewad_data_var.type = GameCore.UI.UIReward_v4.RewardType.Arena;
						data.result_data = fight_result_rewad_data_var;
					}

					data.enemies_left = o_status.GetInt("arena_left");
					
					// With no enemies left and no reward to show, the run ends before the game
					// state or panel changes. For example, arena_left 0 with no total_reward stops
					// here, while arena_left 0 with a reward still shows it.
					if ((data.enemies_left == 0) && data.result_data == null){
						ActionManager.is_request_wait = false;
						yield break;
					}
					ActionManager.Instance.State.state = StateMachine.GameState.FightArena;
					ActionManager.Instance.State.GetSceneComponent<UIArena>().Set(data);
					Debug.Log("ActionManager.Instance.State.GetSceneComponent   = 3");
				}
				else if (response.ContainsKey("fights")) {
					JSONArray o_fights = response.GetArray("fights");
					
					UIArena.ArenaFights historyData = new UIArena.ArenaFights();
					// Both flags come from the presence of the key, not its value, so "tutorial":
					// false still yields true.
					historyData.tutorial = response.ContainsKey("tutorial");
					historyData.upgradeLink = response.ContainsKey("upgrade_link");
					
					historyData.fights = new List<UIArena.ArenaFight>();
					foreach(var fc in o_fights) {
						// Each fight element is serialized back to a string and decoded by
						// MiniJSON into a fresh ArenaFight instance.
						UIArena.ArenaFight fight = MiniJSON.MiniJSON.JsonDecode<UIArena.ArenaFight>(new UIArena.ArenaFight(), new JSONObject(fc).ToString(), true);
						historyData.fights.Add(fight);
					}
					
					ActionManager.Instance.State.state = StateMachine.GameState.FightArena;
					ActionManager.Instance.State.GetSceneComponent<UIArena>().Set(historyData);
					Debug.Log("ActionManager.Instance.State.GetSceneComponent   = 1");
				}
				else if (response.ContainsKey("reward")) {
						
					JSONObject o_reward = response.GetObject("reward");
					
					// A reward without a silver key is ignored and no panel opens. This branch
					// never changes the game state.
					if (o_reward.ContainsKey("silver")) {
						GameCore.UI.Fight.UIArena.ArenaReward reward = MiniJSON.MiniJSON.JsonDecode<GameCore.UI.Fight.UIArena.ArenaReward>(new GameCore.UI.Fight.UIArena.ArenaReward(), o_reward.ToString(), true);
						
						ActionManager.Instance.State.GetSceneComponent<UIArena>().ShowRewardPanel(reward);
						Debug.Log("ActionManager.Instance.State.GetSceneComponent   = 2");
					}
				}
			}
			ActionManager.is_request_wait = false;
		}
	}
}

/*
 * Talks to the server's PvP endpoints and turns each JSON reply into lobby or fight screen data.
 * Each Send method starts a coroutine on this component. RequestProcess checks the reply for
 * pvp_wait, pvp_countdown, pvp_fight, pvp_wait_result and pvp_result, in that order. A lobby reply
 * becomes a UIPvPLobby.PanelData with a phase and optional quest data from ProcessQuestData; it is
 * pushed to the UIPvPLobby scene component and the state switches to PvPLobby. A fight reply fills
 * a UIFight.PanelData and switches the state to Fight, while SendCompleteTask only sends its
 * request and logs any error.
 */
using UnityEngine;
using System.Collections;
using GameCore.Data;
using System.Collections.Generic;
using GameCore.UI.PvP;
using MiniJSON;
using GameCore.Common;
using GameCore.UI;
using GameCore.UI.Fight;
using static GameCore.Common.StateMachine;
using System;
using GameCore.UI.FightMain_PVP;

namespace GameCore.Net
{
    public class PvPFight : MonoBehaviour
    {
    	/// <summary>
    	/// Enter, update, attack, switch and dodge differ only in the endpoint and all share
    	/// RequestProcess, so the key the server returns decides the screen, not the method that
    	/// was called.
    	/// </summary>
    	public void SendEnter()
        {
            var url = AppplicationData.server_api + "/api/pvp/in";
            StartCoroutine(RequestProcess(url));
        }

        public void SendUpdate()
        {
        	string url = AppplicationData.server_api + "/api/pvp";
            StartCoroutine(RequestProcess(url));
        }

        public void SendAttack()
        {
			string url = AppplicationData.server_api + "/api/pvp/fight";
        	StartCoroutine(RequestProcess(url));
        }

		public void SendSwitch()
        {
			string url = AppplicationData.server_api + "/api/pvp/change";
        	StartCoroutine(RequestProcess(url));
        }

        public void SendDodge()
        {
			string url = AppplicationData.server_api + "/api/pvp/dodge";
        	StartCoroutine(RequestProcess(url));
        }

        /// <summary>
        /// Uses QuestCompleteProcess, which ignores the reply body, so completing a task does not
        /// by itself refresh the lobby.
        /// </summary>
        public void SendCompleteTask()
        {
            string url = AppplicationData.server_api + "/api/pvp/completeTask";
            StartCoroutine(QuestCompleteProcess(url));
        }

		/// <summary>
		/// Yields one frame at a time until the request finishes, disposes it once the response is
		/// read, and does nothing on a null response. The five keys are tested independently, not
		/// as else-if, so a reply carrying several of them runs each handler in turn and the last
		/// state assignment decides the screen.
		/// </summary>
		IEnumerator RequestProcess(string url)
		{
            JSONWWW www = new JSONWWW(url);
			while (www.processing)
			{
				yield return 0;
			}
            JSONObject response = www.GetResponse();
			www.Dispose();

			if (response != null)
			{
				if (response.ContainsKey("pvp_wait"))
				{
					JSONObject wait_node = response.GetObject("pvp_wait");
					JSONArray players_node = wait_node.GetArray("players");
					
					// In the wait phase each player carries only avatar, rating and myself; no
					// leader flag or time left is read here.
					UIPvPLobby.PanelData data = new UIPvPLobby.PanelData();
					data.phase = UIPvPLobby.PvPPhase.Wait;
					data.league_id = wait_node.GetInt("league_id");
					data.rating = wait_node.GetInt("rating");
					data.players = new List<UIPvPLobby.PlayerData>();

					foreach (object object_player_node in players_node)
					{
						JSONObject player_node = new JSONObject(object_player_node);

						var player = new UIPvPLobby.PlayerData();
						// The img value is passed through NetHelper.FormStaticDataURL before being
						// wrapped in a WWWWrapped for the avatar.
						player.avatar = new WWWWrapped(NetHelper.FormStaticDataURL(player_node.GetString("img")));
						player.rating = player_node.GetInt("rating");
                        player.myself = player_node.GetBoolean("myself");
						data.players.Add(player);
                    }

                    // pvp_task is read from the top of the response, not from the phase node;
                    // ProcessQuestData skips a null task and leaves data.quest unset.
                    var private_quest = response.GetObject("pvp_task");
                    ProcessQuestData(private_quest, data);

					ActionManager.Instance.State.GetSceneComponent<UIPvPLobby>().Set(data);
					ActionManager.Instance.State.state = GameState.PvPLobby;
				}

                if (response.ContainsKey("pvp_countdown"))
                {
					JSONObject countdown_node = response.GetObject("pvp_countdown");
                    JSONArray players_node = countdown_node.GetArray("players");

					// The countdown phase adds time_left and each player's leader flag on top of
					// the fields read in the wait phase.
					UIPvPLobby.PanelData data = new UIPvPLobby.PanelData();
					data.phase = UIPvPLobby.PvPPhase.Countdown;
					data.league_id = countdown_node.GetInt("league_id");
					data.rating = countdown_node.GetInt("rating");
					data.time_before_fight = countdown_node.GetInt("time_left");
					data.players = new List<UIPvPLobby.PlayerData>();

					foreach (object object_player_node in players_node)
					{
                        JSONObject player_node = new JSONObject(object_player_node as Dictionary<string, System.Object>);

						var player = new UIPvPLobby.PlayerData();
						player.avatar = new WWWWrapped(NetHelper.FormStaticDataURL(player_node.GetString("img")));
						player.rating = player_node.GetInt("rating");
						player.is_leader = player_node.GetBoolean("leader");
                        player.myself = player_node.GetBoolean("myself");
						data.players.Add(player);
                    }

                    var private_quest = response.GetObject("pvp_task");
                    ProcessQuestData(private_quest, data);

					ActionManager.Instance.State.GetSceneComponent<UIPvPLobby>().Set(data);
					ActionManager.Instance.State.state = GameState.PvPLobby;
				}

                if (response.ContainsKey("pvp_fight"))
                {
					// The player's own side is built from two nodes: base strength, defense and
					// health come from the top-level player object, while current health, name,
					// avatar and dodge state come from the fight's player object. The opponent is
					// read entirely from target.
					JSONObject fight_node = response.GetObject("pvp_fight");
                    JSONObject defender_node = fight_node.GetObject("target");
                    JSONObject player_node = response.GetObject("player");
                    JSONObject attacker_node = fight_node.GetObject("player");
                    JSONArray messages_node = fight_node.GetArray("messages");

                    // Battle log lines are keyed by their server id, so the SortedDictionary hands
                    // them to the UI in id order whatever order they arrive in. An id repeated
                    // within one reply makes Add throw, which ends the coroutine.
                    SortedDictionary<int, string> messages = new SortedDictionary<int,string>();
					foreach (object object_message_node in messages_node)
					{
                        JSONObject message_node = new JSONObject(object_message_node);
						messages.Add(message_node.GetInt("id"), message_node.GetString("msg"));
                    }

                    UIFight.PanelData data = new UIFight.PanelData(UIFight.FightMode.PvP);
                    data.enemies_left = fight_node.GetInt("players_left");
                    data.enemy_strength = defender_node.GetInt("strength");
                    data.enemy_defense = defender_node.GetInt("defense");
                    data.enemy_health = defender_node.GetInt("health");
                    data.enemy_health_left = defender_node.GetInt("health_left");
                    data.enemy_name = defender_node.GetString("name");
					data.enemy_texture_str = defender_node.GetString("avatar");
                    data.player_strength = player_node.GetInt("strength");
                    data.player_defense = player_node.GetInt("defense");
                    data.player_health = player_node.GetInt("health");
                    data.player_health_left = attacker_node.GetInt("health_left");
                    data.player_name = attacker_node.GetString("name");
					data.player_texture_str = attacker_node.GetString("avatar");
                    data.skill_hasDodge = attacker_node.GetBoolean("dodge");
                    data.skill_dodge_cooldown = attacker_node.GetInt("dodge_cooldown");
                    data.messages = messages;

                    Debug.Log("State to Fight from PVP Fight");
                    ActionManager.Instance.State.GetSceneComponent<UIFight>().Set(data);
					ActionManager.Instance.State.state = GameState.Fight;
				}

                if (response.ContainsKey("pvp_wait_result"))
                {
                    ProcessPvPWaitResult(response);
                }

                if (response.ContainsKey("pvp_result"))
                {
                    ProcessPvPResult(response);
                }
			}
		}

        /// <summary>
        /// The URL is finalized with JSONWWW.UrlFinalizer and sent through ManagedWWW directly.
        /// Only the error string is checked and logged, and nothing in the reply updates the UI or
        /// game state.
        /// </summary>
        IEnumerator QuestCompleteProcess(string url)
        {
			url = JSONWWW.UrlFinalizer(url);

			Debug.Log(url);
            ManagedWWW www_ = new ManagedWWW(url);
            while (www_.processing)
            {
                yield return 0;
            }

			if (www_.error != null && www_.error != string.Empty)
            {
				Debug.Log(www_.error);
				yield break;
            }
			www_.Dispose();
        }

        /// <summary>
        /// Builds the WaitResult phase, the only lobby phase that also reads each player's current
        /// and maximum health (health_left, health_max). It ends like the other lobby branches:
        /// quest data, a Set on UIPvPLobby, then the PvPLobby state.
        /// </summary>
        private void ProcessPvPWaitResult(JSONObject response)
        {
            JSONObject wait_node = response.GetObject("pvp_wait_result");
            JSONArray players_node = wait_node.GetArray("players");

            UIPvPLobby.PanelData data = new UIPvPLobby.PanelData();
            data.phase = UIPvPLobby.PvPPhase.WaitResult;
            data.league_id = wait_node.GetInt("league_id");
            data.rating = wait_node.GetInt("rating");
            data.players = new List<UIPvPLobby.PlayerData>();

            foreach (object object_player_node in players_node)
            {
                JSONObject player_node = new JSONObject(object_player_node as Dictionary<string, System.Object>);

				var player = new UIPvPLobby.PlayerData();
				player.health = player_node.GetInt("health_left");
				player.health_max = player_node.GetInt("health_max");
				player.avatar = new WWWWrapped(NetHelper.FormStaticDataURL(player_node.GetString("img")));
				player.rating = player_node.GetInt("rating");
				player.is_leader = player_node.GetBoolean("leader");
                player.myself = player_node.GetBoolean("myself");
				data.players.Add(player);
            }

            var private_quest = response.GetObject("pvp_task");
            ProcessQuestData(private_quest, data);

            ActionManager.Instance.State.GetSceneComponent<UIPvPLobby>().Set(data);
            ActionManager.Instance.State.state = GameState.PvPLobby;
        }

        /// <summary>
        /// Builds the final Result phase. status starts false and turns true only when an entry
        /// flagged as the local player is also flagged winner, so a reply with no such entry shows
        /// a loss. The local flag is read from me rather than myself, and points becomes each
        /// player's rating_diff.
        /// </summary>
        private void ProcessPvPResult(JSONObject response)
        {
            JSONObject wait_node = response.GetObject("pvp_result");
            JSONArray players_node = wait_node.GetArray("players");

            UIPvPLobby.PanelData data = new UIPvPLobby.PanelData();
            data.phase = UIPvPLobby.PvPPhase.Result;
            data.league_id = wait_node.GetInt("league_id");
            data.rating = wait_node.GetInt("rating");
            data.status = false;
            data.players = new List<UIPvPLobby.PlayerData>();
            
            foreach (object object_player_node in players_node)
            {
                JSONObject player_node = new JSONObject(object_player_node as Dictionary<string, System.Object>);
				
				var player = new UIPvPLobby.PlayerData();
				player.avatar = new WWWWrapped(NetHelper.FormStaticDataURL(player_node.GetString("img")));
				player.rating = player_node.GetInt("rating");
				player.is_leader = player_node.GetBoolean("leader");
                player.myself = player_node.GetBoolean("me");
                player.rating_diff = player_node.GetInt("points");
				data.players.Add(player);

                // If several entries are flagged winner, victor_name keeps the name of the last
                // one in the list.
                if (player_node.GetBoolean("winner"))
                {
                    data.victor_name = player_node.GetString("name");
                }

                if (player.myself && player_node.GetBoolean("winner"))
                {
                    data.status = true;
                }
            }

            // reward is always created, so the panel never receives a null reward. Each silver
            // field is filled only when its key is present; otherwise it keeps whatever a new
            // RewardData holds.
            data.reward = new UIPvPLobby.RewardData();
            if (wait_node.ContainsKey("rewards"))
            {
                JSONObject reward_node = wait_node.GetObject("rewards");
                if (reward_node.ContainsKey("silver_all")) { data.reward.silver_all = reward_node.GetInt("silver_all"); }
                if (reward_node.ContainsKey("silver_kill")) { data.reward.silver_kill = reward_node.GetInt("silver_kill"); }
                if (reward_node.ContainsKey("silver_kill_best")) { data.reward.silver_kill_best = reward_node.GetInt("silver_kill_best"); }
            }

            var private_quest = response.GetObject("pvp_task");
            ProcessQuestData(private_quest, data);

            ActionManager.Instance.State.GetSceneComponent<UIPvPLobby>().Set(data);
            ActionManager.Instance.State.state = GameState.PvPLobby;
        }

        /// <summary>
        /// Copies the task description, the current and maximum progress, and the gold and exp
        /// reward onto the panel data. With a null task it does nothing, so data.quest stays
        /// unassigned for each caller here.
        /// </summary>
        private void ProcessQuestData(JSONObject pvp_task, UIPvPLobby.PanelData data)
        {
            if (pvp_task != null)
            {
                var reward_node = pvp_task.GetObject("reward");
                data.quest = new UIPvPLobby.QuestData();
                data.quest.description = pvp_task.GetString("description");
                data.quest.progress = pvp_task.GetInt("progress_current");
                data.quest.progress_max = pvp_task.GetInt("progress_max");
                data.quest.reward_gold = reward_node.GetInt("gold");
                data.quest.reward_exp = reward_node.GetInt("exp");
            }
        }
    }
}

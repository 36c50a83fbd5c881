/*
 * Runs the client side of the maze mode. Each public Send method builds a server API URL and
 * starts one ProcessRequest coroutine, tagged with a RequestType that decides how the JSON reply
 * is applied. ProcessRequest loads the map scene, plus the entry or fight scene for Main and
 * Battle, then waits for the reply and for those scenes. It drops the reply if
 * ActionManager.Request_number moved on meanwhile. Otherwise it either builds a fight replay or
 * rebuilds the map panel data and routes it by request type. The current cell lives in PlayerPrefs
 * per player id, and reward replies keep their panel data in rememberData so
 * SendBattleRewardGetted can show the map again afterwards.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using GameCore.Data;
using System.Collections.Generic;
using GameCore.UI;
using GameCore.UI.Tooltip;
using GameCore.UI.Fight;
using GameCore.Common;

namespace GameCore.Net
{
    public class MazeRequest : MonoBehaviour
    {           
        /// <summary>
        /// Stored per player under "cell_i" plus the player id, defaulting to 0 when unset;
        /// SendBuyKeys and SendBattleReward send it as the confirmed cell's row index.
        /// </summary>
        public static int cell_i {
            get { return PlayerPrefs.GetInt("cell_i"+Player.player_id,0); }
            set { PlayerPrefs.SetInt("cell_i"+Player.player_id, value); }
        }
        /// <summary>
        /// Column partner of cell_i, stored the same way under "cell_j" plus the player id and read
        /// by the same confirm requests.
        /// </summary>
        public static int cell_j {
            get { return PlayerPrefs.GetInt("cell_j"+Player.player_id,0); }
            set { PlayerPrefs.SetInt("cell_j"+Player.player_id, value); }
        }
		/// <summary>
		/// Map panel data kept from the last OpenChest or BattleReward reply, or from a reply while
		/// UIMaze_Map.mazeReward is pending; SendBattleRewardGetted replays it once the reward
		/// screen is done, and it is null until such a reply arrives.
		/// </summary>
		UIMaze_Map.PanelData rememberData;
        /// <summary>
        /// Picks which scenes ProcessRequest loads and waits for and which branch applies the
        /// reply; Open, OpenChest, Trap and Battle all hit the same open endpoint and differ only
        /// here.
        /// </summary>
        private enum RequestType
        {
			Main,
			Complete,
			Update,
			AdminKeys,
			Open,
			OpenChest,
			Battle,
			BattleReward,
			Trap,
			Tutorial,
			
        }

        public void SendMain()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/maze", null, RequestType.Main));
        }

        /// <summary>
        /// Tagged Update, so the rebuilt map goes to UIMaze_Map.SetUpdate instead of a full Set.
        /// </summary>
        public void SendMove(int i, int j)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/maze/move?i="+i+"&j="+j, null, RequestType.Update));
        }

        public void SendOpen(int i, int j)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/maze/open?i="+i+"&j="+j, null, RequestType.Open));
        }
        
        /// <summary>
        /// Same URL as SendOpen; the OpenChest tag makes a reward carrying "history" open the
        /// reward screen and leave the maze.
        /// </summary>
        public void SendOpenChest(int i, int j)
        {
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/maze/open?i="+i+"&j="+j, null, RequestType.OpenChest));
        }
        
        /// <summary>
        /// The Trap tag makes the reply clear the trap, refresh the map and apply the damage or
        /// loss it reports.
        /// </summary>
        public void SendOpenTrap(int i, int j)
        {
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/maze/open?i="+i+"&j="+j, null, RequestType.Trap));
        }

        /// <summary>
        /// The Battle tag also makes ProcessRequest load and wait for the UIFight scene before the
        /// fight log is parsed.
        /// </summary>
        public void SendBattle(int i, int j)
        {
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/maze/open?i="+i+"&j="+j, null, RequestType.Battle));
        }
        
        /// <summary>
        /// Uses the open endpoint, but the reply is treated as a plain map update like a move.
        /// </summary>
        public void SendNextLevel(int i, int j)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/maze/open?i="+i+"&j="+j, null, RequestType.Update));
        }

        /// <summary>
        /// confirm=1 with the stored cell instead of explicit coordinates; handled as Open, so a
        /// "reward" in the reply goes to SetRewardOpened.
        /// </summary>
        public void SendBuyKeys() {
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/maze/open?confirm=1&i="+cell_i+"&j="+cell_j, null, RequestType.Open));
		}
		/// <summary>
		/// The BattleReward tag keeps the reply's "reward" object from being read as a fight and
		/// sends it to the reward screen instead.
		/// </summary>
		public void SendBattleReward() {
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/maze/open?confirm=1&i="+cell_i+"&j="+cell_j, null, RequestType.BattleReward));
		}
		/// <summary>
		/// No request is made; the panel saved by the last reward reply is pushed back to the map,
		/// then OpenMaze chooses the game state from Player.isInMaze.
		/// </summary>
		public void SendBattleRewardGetted() {
			
			UIMaze_Map.Set(rememberData);
			OpenMaze(rememberData);
		}
		/// <summary>
		/// Returns without sending anything in release builds; the reply only updates the map's key
		/// label.
		/// </summary>
		public void SendAdminAddkeys(int num) {
			if (AppplicationData.isReleaseVersion()) return;
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/admin/addKeys?keys="+num, null, RequestType.AdminKeys));
		}
		/// <summary>
		/// Also returns in release builds; the getReward reply is handled like a chest opening, so
		/// it can bring up the reward screen.
		/// </summary>
		public void SendAdminWin() {
			if (AppplicationData.isReleaseVersion()) return;
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/maze/getReward", null, RequestType.OpenChest));
		}
		public void SendTutorialFinish() {
			
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/main/tutorial?type=maze", null, RequestType.Tutorial));
		}

        private IEnumerator ProcessRequest(string url, WWWForm form, RequestType RType)
        {
            // Snapshot of the global request counter; if another action bumps it while this
            // download runs, the reply is discarded below.
            int Request_number = ActionManager.Request_number; 
            
			// Scene loading starts before the download so the two overlap; the map scene is
			// requested for every request type.
			StateMachine.LoadScene("UIMaze_Map");
			if (RType == RequestType.Main) StateMachine.LoadScene("UIMaze_Enter");
            if (RType == RequestType.Battle) StateMachine.LoadScene("UIFight"); 
            
            JSONWWW www = new JSONWWW(url, form);
            // Polls once per frame until the JSONWWW transfer ends.
            while (www.processing)
                yield return 0;
            JSONObject response = www.GetResponse();
            www.Dispose();
            
            // A superseded request ends here, so the is_request_wait reset at the end of the
            // coroutine is not reached.
            if (Request_number != ActionManager.Request_number) 
                yield break;
            
            // Waits in steps of V_waitfor_scene until the map scene reports ready for this request
            // number; Main and Battle then wait for their extra scene too.
            while (!ActionManager.Instance.State.SceneReady("UIMaze_Map", Request_number))
            {
                 yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            }
			if (RType == RequestType.Main) {
				while (!ActionManager.Instance.State.SceneReady("UIMaze_Enter", Request_number)) {
					yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
				}
			}
			if (RType == RequestType.Battle) {
                
                while (!ActionManager.Instance.State.SceneReady("UIFight", Request_number))
                    yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
            // A null response skips all parsing and goes straight to the final reset.
            if (response != null)
            {

				//Out of moving = {"error_move":2}
                if (response.ContainsKey("error_move"))
                {
                    // Code 2 shows the no-keys tooltip and code 1 is only logged; processing
                    // carries on, so other keys in the same reply are still applied.
                    int error_number = response.GetInt("error_move");
                    if (error_number == 1)
                    {
                        Debug.Log("Нет возможности открыть эту комнату");
                    }
                    else if (error_number == 2)
                    {
                        UITooltip.Show(I2.Loc.ScriptLocalization.tooltip_maze_noKeys);
                    }
                    Debug.Log("Error = "+error_number);
                }
                // Refreshes the entry panel with the server's key count, paired with the locally
                // held Player.health.
                if (response.ContainsKey("player"))
                {
                    UIMaze_Enter.Set(new UIMaze_Enter.PanelData
                    {
                        keyValue = response.GetObject("player").GetInt("keys"),
						heartValue = Player.health
                    });
                }
                
                bool isBattle = false;
				// Stays 0 when the reply has no "keys", and that 0 is what reaches
				// panelData.keyValue further down.
				int keysMaze = 0;
				if (response.ContainsKey("keys")) {

					keysMaze = response.GetInt("keys");
				} 
				// An AdminKeys reply only rewrites the key label; the else chain keeps its
				// "reward", if any, from being read as a fight.
				if (RType == RequestType.AdminKeys) {

					UIMaze_Map.Inst.labelKeys.text = keysMaze.ToString();
				} else
                if (response.ContainsKey("reward") && (RType != RequestType.BattleReward))
                {
                    JSONObject battle = response.GetObject("reward");
                    // проверяем получили ли мы обьект - битва
                    if (battle.ContainsKey("log"))
                    {
                        // Marks the reply as a fight, so the map rebuild below is skipped
                        // entirely.
                        isBattle = true;
                        // The player's maze health for the fight comes from the top level of the
                        // reply, not from the reward object.
                        UIFight.playerMazeHp = response.GetInt("maze_health");
                        UIFight.LairFight fightData = new UIFight.LairFight();
                        JSONObject battle_info = battle.GetObject("boss_info");
                        // Fixed values for a maze fight: no lair count, no tutorial, not a first
                        // fight, and empty description and title.
                        fightData.lairLeft = 0;
                        fightData.tutorial = false;
                        fightData.firstFight = false;
                        fightData.info = new UIFight.LairTarget();
						fightData.info.maze_monstr_id = battle_info.GetInt("id");
                        fightData.info.defense = battle_info.GetInt("defense");
                        fightData.info.health = battle_info.GetInt("health");
                        fightData.info.strength = battle_info.GetInt("strength");
                        fightData.info.description = string.Empty;
                        fightData.info.name = battle_info.GetString("name");
                        fightData.info.lairTitle = string.Empty;
                        fightData.log = new List<UIFight.LairLogItem>();
                        
                        JSONArray battle_log = battle.GetArray("log");
                        // Each log entry becomes one round. The player check runs first, so if
                        // both sides reach 0 health in the same round, e.g. player 0 and target 0,
                        // the round is marked lose, not win.
                        foreach (object var in battle_log) {
                            JSONObject battle_log_line = new JSONObject(var);
                            UIFight.LairLogItem newLogItem = new UIFight.LairLogItem();
                            newLogItem.player = new UIFight.LairLogInfo();
                            newLogItem.player.lastDamage = battle_log_line.GetObject("player").GetInt("last_damage");
                            newLogItem.player.healthLeft = battle_log_line.GetObject("player").GetInt("health_left");
                            newLogItem.target = new UIFight.LairLogInfo();
                            newLogItem.target.lastDamage = battle_log_line.GetObject("target").GetInt("last_damage");
                            newLogItem.target.healthLeft = battle_log_line.GetObject("target").GetInt("health_left");
                            if (newLogItem.player.healthLeft <= 0)
                            {
                                newLogItem.lose = true;
                            } else if (newLogItem.target.healthLeft <= 0)
                            {
                                newLogItem.win = true;
                            }
                            fightData.log.Add(newLogItem);
                        }
                        // Mode and fight data are set on the UIFight scene component before the
                        // game state switches to Fight.
                        UIFight.mode = UIFight.FightMode.Maze;
                        ActionManager.Instance.State.GetScene("UIFight").GetComponent<UIFight>().Init(fightData);
                        ActionManager.Instance.State.state = StateMachine.GameState.Fight;
                    }
                }
                
                if (!isBattle)
                {
                    //открываем ключ если можем открыть дверь
                    // просчитываем если можем открыть дверь, то добавляем информирующий ключ
					bool isCanOpen = (response.ContainsKey("canOpen") && response.GetBoolean("canOpen"));
                    if (isCanOpen)
                    {
						// Activates and animates the key hint only when it is hidden, so repeated
						// replies do not restart the tween; the tween plays only if the object is
						// active in the hierarchy.
						if (!UIMaze_Map.Inst.mapKeyTs.gameObject.activeSelf) {
							
							GeneralPrefs.SetObjActive(UIMaze_Map.Inst.mapKeyTs.gameObject, true);
							
							if (UIMaze_Map.Inst.mapKeyTs.gameObject.activeInHierarchy) GeneralPrefs.PlayTweenAnimations(UIMaze_Map.Inst.mapKeyTs);
						}
                    } else
                    {
						GeneralPrefs.SetObjActive(UIMaze_Map.Inst.mapKeyTs.gameObject, false);
                    }
                    
                    if (response.ContainsKey("maze"))
                    {
                        // y counts rows and x counts cells within a row, with x reset for each
                        // row; cells are stored as [y, x].
                        int x = 0;
                        int y = 0;
                        UIMaze_Map.PanelData panelData = new UIMaze_Map.PanelData();
                        JSONArray labirint = response.GetArray("maze");
                        foreach (object line in labirint) {
                            x = 0;
                            JSONArray labirintLine = new JSONArray(line);
                            foreach (object cell in labirintLine) {
                                JSONObject cell_info = new JSONObject(cell);
                                panelData.cells[y, x] = new UIMaze_Map.PanelDataCell();
                                // The centre cell (2,2) gets item 99 before its own fields are
                                // read, so an "id" sent for that cell replaces it.
                                if ((y == 2) && (x == 2)) {
                                    panelData.cells[y, x].item = 99;
                                }
                                if (cell_info.ContainsKey("c"))
                                {
                                    panelData.cells[y,x].isCanVisit = true;
                                }
                                if (cell_info.ContainsKey("x"))
                                {
                                    panelData.cells[y,x].isBossVisit = true;
                                }
                                if (cell_info.ContainsKey("d"))
                                {
                                    panelData.cells[y,x].dir = cell_info.GetInt("d");
                                }
                                if (cell_info.ContainsKey("id"))
                                {
                                    panelData.cells[y,x].item = cell_info.GetInt("id");
                                }
                                if (cell_info.ContainsKey("type"))
                                {
                                    panelData.cells[y,x].monstr_id = cell_info.GetInt("type");
                                }
                                // Taken from any cell that has both "keys" and "price"; if several
                                // do, the last one in row order wins.
                                if (cell_info.ContainsKey("keys") && cell_info.ContainsKey("price"))
                                {
                                    panelData.ariadnaKeys = cell_info.GetInt("keys");
                                    panelData.ariadnaPrice = cell_info.GetInt("price");
                                }
                                // Item 7 marks the door: its position is recorded and its open
                                // state copies isCanOpen.
                                if (panelData.cells[y, x].item == 7)
                                {
                                    panelData.xDoor = x;
                                    panelData.yDoor = y;
                                    panelData.isDoorOpen = isCanOpen;
                                }
                                x++;
                            }
                            y++;
                        }
                        panelData.level = response.GetInt("level");
                        // Hearts fall back to 0 when the reply has no maze_health.
                        if (response.ContainsKey("maze_health")) {
                            panelData.heartValue = response.GetInt("maze_health");
                        } else {
                            panelData.heartValue = 0;
                        }
                        if (response.ContainsKey("maze_health_max")) 
                            panelData.isHeartValueMax = response.GetBoolean("maze_health_max");
                        
                        panelData.keyValue = keysMaze;
                        // UIMaze_Map.lvl changes only when the reply carries no "reward", so a
                        // reward screen does not move the stored level.
                        if (response.ContainsKey("level"))
                        {
                            panelData.level = response.GetInt("level");
                            if (!response.ContainsKey("reward")) UIMaze_Map.lvl = panelData.level;
                        }
                        
                        // Main does a full Set and flags the tutorial when the "tutorial" key is
                        // present, whatever its value.
                        if (RType == RequestType.Main) {
                            if (response.ContainsKey("tutorial")) 
                            {
                                panelData.isTutorial = true;
                            }
                            UIMaze_Map.Set(panelData);
                        } else
                        if (RType == RequestType.Update){
                            UIMaze_Map.SetUpdate(panelData);
                        } else
                        if (RType == RequestType.Open){
                            // An Open reply without "reward" does not push the rebuilt panel to
                            // the map; absent reward fields stay at their defaults.
                            if (response.ContainsKey("reward")) {
                                UIMaze_Map.PanelDataReward rewardPanelData = new UIMaze_Map.PanelDataReward();
                                JSONObject reward = response.GetObject("reward");
                                if (reward.ContainsKey("gold")) rewardPanelData.gold = reward.GetInt("gold");
                                if (reward.ContainsKey("silver")) rewardPanelData.silver = reward.GetInt("silver");
                                if (reward.ContainsKey("exp")) rewardPanelData.exp = reward.GetInt("exp");
                                if (reward.ContainsKey("keys")) rewardPanelData.keys = reward.GetInt("keys");
                                if (reward.ContainsKey("key")) rewardPanelData.isLevelKey = true;
                                if (reward.ContainsKey("health")) rewardPanelData.health = reward.GetInt("health");
                                UIMaze_Map.SetRewardOpened(panelData, rewardPanelData);
                            }
                        } else 
                        if (RType == RequestType.OpenChest) {
                            if (response.ContainsKey("reward")) {
                                Debug.Log("CHEST OPEN REWARD");
                                JSONObject reward = response.GetObject("reward");
                                // The reward screen opens only if the reward has "history";
                                // GetMazeReward runs with isWin true and the player is marked as
                                // out of the maze.
                                if (reward.ContainsKey("history")) {
                                    Debug.Log("CHEST OPEN REWARD 2");
                                    
                                    UIReward_v4.inst.Set(GetMazeReward(reward, true));
                                    Player.isInMaze = false;
                                }
                            }
                        } else
                        // запрашиваем данные о ловушке - карта апдейтится
                        if (RType == RequestType.Trap) {
                            if (response.ContainsKey("reward")) {
                                // The trap is cleared before the map update. Damage defaults to 0
                                // and lose to false. A "history" stores the reward in
                                // UIMaze_Map.mazeReward instead of showing it, and that non-null
                                // value later sends this panel into rememberData.
                                UIMaze_Map.ClearTrapFromMap();
                                UIMaze_Map.SetUpdate(panelData);
                                JSONObject trapReward = response.GetObject("reward");
                                int damage = 0;
                                if (trapReward.ContainsKey("damage")) damage = trapReward.GetInt("damage");
                                bool isLose = false;
                                if (trapReward.ContainsKey("lose")) isLose = trapReward.GetBoolean("lose");
                                if (trapReward.ContainsKey("history")) {
                                    UIMaze_Map.mazeReward = GetMazeReward(trapReward, false);
                                    Player.isInMaze = false;
                                }
                                UIMaze_Map.Inst.TrapWrongWay(damage, isLose);
                            } 
                        } else 
						if (RType == RequestType.BattleReward) {
							if (response.ContainsKey("reward")) {
								JSONObject reward = response.GetObject("reward");
								UIReward_v4.PanelData resultData = GetMazeReward(reward, true);
								Player.isInMaze = false;
								// A lost result waits 0.6 s before the reward screen is filled; a
								// win shows it at once.
								if (!resultData.state) yield return new WaitForSeconds(0.6f);
								UIReward_v4.inst.Set(resultData);
							}
						}
                        // Picks the next screen. Reward-bearing replies only save the panel in
                        // rememberData, leaving the state alone; otherwise Player.isInMaze chooses
                        // between the map and the entry screen.
                        if (RType == RequestType.OpenChest) {
							Debug.Log("Награда");
                            rememberData = panelData;
							
						} else
						if (RType == RequestType.BattleReward) {
							rememberData = panelData;
							
						} else
						// проверяем не выкинуло ли нас, а во время награды отложим обратный вход на карту
						if (UIMaze_Map.mazeReward != null) {
							rememberData = panelData;
							
						} else
						if (Player.isInMaze) {
							ActionManager.Instance.State.state = StateMachine.GameState.MazeMap;
							
						} else {
							ActionManager.Instance.State.state = StateMachine.GameState.Maze;
						} 
                    }
                }
            }
            
            // Unblocks further actions for every reply that got this far, including null replies
            // and replies without "maze".
            ActionManager.is_request_wait = false;
        }
		/// <summary>
		/// With the player still in the maze, returns to the map; otherwise refreshes the entry
		/// panel with the remembered keys and hearts and switches to the entry state.
		/// </summary>
		private void OpenMaze(UIMaze_Map.PanelData panelData) {
			
			if (Player.isInMaze) {
				ActionManager.Instance.State.state = StateMachine.GameState.MazeMap;
			} else {
				UIMaze_Enter.Set(new UIMaze_Enter.PanelData {
					keyValue = panelData.keyValue,
					heartValue = panelData.heartValue
				});
				ActionManager.Instance.State.state = StateMachine.GameState.Maze;
			}
		}
		/// <summary>
		/// If "lose" is present, gold, silver and exp come from "history"; otherwise they come from
		/// the top level. At the end "state" stays true only if isWin is true and "lose" is absent. For example,
		/// {"lose":1,"history":{"gold":50}} gives gold 50, with state false.
		/// </summary>
		private UIReward_v4.PanelData GetMazeReward(JSONObject reward, bool isWin) {
			UIReward_v4.PanelData resultData = new UIReward_v4.PanelData();
			resultData.state = !reward.ContainsKey("lose");
            if (resultData.state) { //мы победили
				// выставляем награду, с учетом того что она сокращена
				if (reward.ContainsKey("gold")) resultData.gold = reward.GetInt("gold");
				if (reward.ContainsKey("silver")) resultData.silver = reward.GetInt("silver");
				if (reward.ContainsKey("exp")) resultData.exp = reward.GetInt("exp");
				
			} else {
				//Проиграли, собираем историю, с учетом того что награда будет сокращена
				if (reward.ContainsKey("history")) {
					JSONObject history = reward.GetObject("history");
					if (history.ContainsKey("gold")) resultData.gold = history.GetInt("gold");
					if (history.ContainsKey("silver")) resultData.silver = history.GetInt("silver");
					if (history.ContainsKey("exp")) resultData.exp = history.GetInt("exp");
				}
			}
			// Room and trap counts come from "history" whether or not the run was lost.
			if (reward.ContainsKey("history")) {
				JSONObject history = reward.GetObject("history");
				if (history.ContainsKey("rooms")) resultData.maze_cell = history.GetInt("rooms");
				if (history.ContainsKey("trap")) resultData.maze_traps = history.GetInt("trap");
				
			} 
			// Each dropped item keeps default values for any of the four fields that is missing.
			if (reward.ContainsKey("drop_items")) {  // закидываем нам сокровища
				resultData.items = new List<UIReward_v4.ItemData>();
                JSONArray Арray_data_items = reward.GetArray("drop_items");
                foreach (var Element in Арray_data_items)
                {
                    JSONObject item_json = new JSONObject(Element);
                    UIReward_v4.ItemData item_data = new UIReward_v4.ItemData();
                    if (item_json.ContainsKey("type_id")) { //тип предмета например ПЕРЧАТКИ
                        item_data.type_id = item_json.GetInt("type_id");
                    }
                    if (item_json.ContainsKey("item_id")) { // наш ID перчаток
                        item_data.item_id = item_json.GetInt("item_id");
                    }
                    if (item_json.ContainsKey("slot_id")) { // признак количества supper_item когда предметы только в одном экземпляре
                        item_data.slot_id = item_json.GetInt("slot_id");
                    }
                    if (item_json.ContainsKey("name")) { // название
                        item_data.name = item_json.GetString("name");
                    }
                    
                    resultData.items.Add(item_data);
                }
			}
			resultData.type = UIReward_v4.RewardType.Maze;
			// The win count shown is UIMaze_Map.lastLevel, not a value from the reply.
			resultData.winCount = UIMaze_Map.lastLevel;
			resultData.state = resultData.state && isWin;
			
			return resultData;
		}
    }
}

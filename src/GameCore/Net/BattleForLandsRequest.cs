/*
 * Sends battle-for-lands requests through PvpRequestConfigurator and turns the stored response
 * into the map, a castle or land entry window, the watching window, the fight screen or the
 * history. Most Send methods pass SendNotBattle as the callback, which starts ProcessRequest with
 * the configurator's stored response and type. SendGetReward passes an empty callback, so its
 * reply is never applied. Static fields hold the selected castle, a saved copy of it, the battle
 * castle and a reward to show later, and they keep their values across requests. A castleIdStat of
 * -1 means the main map; values below 100 are castle ids, and values of 100 or more are a land id
 * plus 100.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using GameCore.Common;

using GameCore.UI.BattleForLands;
using GameCore.UI.FightMain_PVP;

namespace GameCore.Net {
	public class BattleForLandsRequest : MonoBehaviour {
		private static BattleForLandsRequest InstVal;
		public static BattleForLandsRequest Inst {
			get {
				if (InstVal == null) InstVal = ActionManager.Request<BattleForLandsRequest>();
				return InstVal;
			}
		}

		/// <summary>
		/// SendMain and SendHistory reset this to -1, SendMainCastle sets it, and SendReturn
		/// restores it from castleIdStatSave.
		/// </summary>
		public static int castleIdStat = -1;
		public static int castleIdStatSave = -1;
		public static int castleIdStatBattle = -1;
		/// <summary>
		/// A reward held back until InitRememberedReward finds the wait counter in range. It is
		/// cleared once shown, or when a map response arrives with no record and no reward.
		/// </summary>
		public static GameCore.UI.UIReward_v4.PanelData rememberedReward;
		/// <summary>
		/// The last parsed map data; InitRememberedReward reads its status.
		/// </summary>
		static UI_BattleForLands_Map.PanelData mapData;

		/// <summary>
		/// Uses castle_id when it is positive, otherwise land_id plus 100. For example, castle_id 0
		/// with land_id 5 gives 105, the same key form that SendMainCastle accepts.
		/// </summary>
		static void UpdateCastleIdSaved(JSONObject throne) {
			castleIdStatBattle = throne.DefGetInt("castle_id", 0);
			if (castleIdStatBattle <= 0) {
				castleIdStatBattle = 100 + throne.DefGetInt("land_id", 0);
			}
		}

		public void SendMain() {
			Debug.Log("SendMain");
			castleIdStat = -1;
			PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.BattleForLands, PvpRequestConfigurator.RequstTypeEnum.Main, SendNotBattle);
		}
		
		public void SendMainCastle(int castl) {
			Debug.Log("SendMainCastle");
			string additional_param = string.Empty;
			// A positive log id from the watching window is appended as userLogId, so 42 adds
			// "&userLogId=42".
			int logId = UI_BattleForLands_WindowWatching.lastLogId;
			if (logId > 0) {
				additional_param = "&userLogId=" + logId.ToString();
			}
			castleIdStat = castl;
			castleIdStatSave = castleIdStat;
			
			// Keys of 100 and above are turned back into a land id, so 105 sends "?land_id=5".
			if (castleIdStat < 100) {
				PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.BattleForLands, PvpRequestConfigurator.RequstTypeEnum.None, SendNotBattle, "?castle_id=" + castleIdStat.ToString() + additional_param);
			}
			else {
				PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.BattleForLands, PvpRequestConfigurator.RequstTypeEnum.None, SendNotBattle, "?land_id=" + (castleIdStat-100).ToString() + additional_param);
			}
		}

        public void SendMainUpdate() {
            Debug.LogWarning("SendMainUpdate = " + castleIdStat.ToString());
            // Refreshes whatever is being viewed: the selected castle or land, or the main map
            // when castleIdStat is negative.
            if (castleIdStat >= 0) {
                SendMainCastle(castleIdStat);
            }
            else {
                SendMain();
            }
        }

		public void SendHistory() {
			Debug.Log("SendMain");
			castleIdStat = -1;
			PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.BattleForLands, PvpRequestConfigurator.RequstTypeEnum.History, SendNotBattle);
		}
		
		public void SendGetReward() {
			// The notificed flag is sent with an empty callback, so the reply never reaches
			// ProcessRequest.
			PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.BattleForLands, PvpRequestConfigurator.RequstTypeEnum.None, SendNotBattleIgnore, "?notificed=1");
		}
		
		public void SendStartAdmin() {
			PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.BattleForLands, PvpRequestConfigurator.RequstTypeEnum.StartAdmin_2, SendNotBattle);
		}
		
		public void SendEnter(int castleId) {
			PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.BattleForLands, PvpRequestConfigurator.RequstTypeEnum.None, SendNotBattle, "/in?castle_id=" + castleId.ToString());
		}
		
		public void SendNotBattle() {
			StartCoroutine(ProcessRequest(PvpRequestConfigurator.remoteResponse, PvpRequestConfigurator.remoteRequestType));
		}

		public void SendNotBattleIgnore() {

		}

		public void SendReturn() {
			StartCoroutine(ProcessRequestReturn());
		}

		/// <summary>
		/// Returns to the map scene without a server call and restores the selection saved by the
		/// last SendMainCastle.
		/// </summary>
		IEnumerator ProcessRequestReturn() {
			StateMachine.LoadScene("UI_BattleForLands");
			
			while (!ActionManager.Instance.State.SceneReady("UI_BattleForLands", ActionManager.Request_number)) {
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			ActionManager.Instance.State.state = StateMachine.GameState.BattleForLands;
			UI.CommonPanel.UICommonPanel.inst.SetDefaultFooter();
			
			castleIdStat = castleIdStatSave;
		}
		
		public static void InitRememberedReward() {
			if (rememberedReward == null) {
				return;
			}
			// The reward is shown only while isWaitReward lies between 1 and mapData.status. For
			// example, isWaitReward 2 with status 3 shows it, but with status 1 it keeps waiting.
			if(UI_BattleForLands_Battle.isWaitReward <= 0 || UI_BattleForLands_Battle.isWaitReward > mapData.status) {
				return;
			}
			UI.UIReward_v4.inst.Set(rememberedReward);
			UI_BattleForLands_Battle.isWaitReward = 0;
			rememberedReward = null;
		}

		IEnumerator ProcessRequest(JSONObject response, PvpRequestConfigurator.RequstTypeEnum RT) {
			int Request_number = ActionManager.Request_number;

			StateMachine.LoadScene("UI_BattleForLands");

			while (!ActionManager.Instance.State.SceneReady("UI_BattleForLands", Request_number)) {
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}

			if (Request_number != ActionManager.Request_number) yield break;

			// If the reward panel is ready to close, the footer and hidden resources are restored
			// and the panel is marked inactive before the new data is applied.
			if (UI.UIReward_v4.isReadyToClose) {
				Common.ActionManager.Instance.State.CommonPanels.GetComponent<UI.CommonPanel.UICommonPanel>().SetFooterActiveState(true);
				Common.ActionManager.Instance.State.CommonPanels.GetComponent<UI.CommonPanel.UICommonPanel>().SetHideResources();
				UI.UIReward_v4.isRewardActive = false;
			}

			if (response != null) {
				if (RT == PvpRequestConfigurator.RequstTypeEnum.History) {
					// History is shown even without a throne object; null is then passed to the
					// history panel.
					JSONObject throne_history = null;

					if (response.ContainsKey("throne")) {
						throne_history = response.GetObject("throne");
					}

					UI_BattleForLands_History.Inst.Set(throne_history);
				}
				else if (response.ContainsKey("throne")) {
					JSONObject throne = response.GetObject("throne");

					mapData = new UI_BattleForLands_Map.PanelData(throne);

					UI_BattleForLands_WindowWatching.PanelData watching_data = new UI_BattleForLands_WindowWatching.PanelData(throne);
					
					// FENNOVO_log_list_2.ClearMemoryColisey is called with the BattleForLands type
					// name on every throne response.
					FENNOVO_log_list_2.ClearMemoryColisey(UIFightPvpArena.BattleType.BattleForLands.ToString());

					// Three exclusive paths follow: an active lands fight, a watching log, or the
					// map view.
					bool fightEntered = StateMachine.inst.state == StateMachine.GameState.BattleForLandsFight;
					if (fightEntered) {
						UpdateCastleIdSaved(throne);

						// Fight data is parsed with phase 3 and the "throne" key, and the win and
						// loss flags follow mapData.isWinner.
						UIFightMain_PVP.PanelData_fight dataFight = SurvivalRequest.ParseFightData(response, false, 3, "throne");
						dataFight.isWinLog = mapData.isWinner;
						dataFight.isLoseLog = !(dataFight.isWinLog);

						UIFightPvpArena.Set(UIFightPvpArena.BattleType.BattleForLands, dataFight, true);

						// On this path a reward is only remembered, never shown, and only when the
						// wait counter is in range.
						UI_BattleForLands_Battle.finalResponse = throne;
						if (throne.ContainsKey("reward") && UI_BattleForLands_Battle.isWaitReward > 0 && UI_BattleForLands_Battle.isWaitReward <= mapData.status) {
							rememberedReward = new UI.UIReward_v4.PanelData(throne.GetObject("reward"), throne.DefGetBool("is_winner", false), UI.UIReward_v4.RewardType.BattleForLands);
						}
					}
					else if (watching_data.isWatchLog) {				
						
							UI_BattleForLands_Map.Inst.InitShort(mapData);

							// The second argument tells the window whether a castle or land is
							// selected.
							UI_BattleForLands_WindowWatching.Inst.Set(watching_data, castleIdStat >= 0);

							if (StateMachine.inst.state != StateMachine.GameState.FightPvpArena) {
								StateMachine.inst.state = StateMachine.GameState.BattleForLands;
							}


						if (throne.ContainsKey("reward") && UI_BattleForLands_Battle.isWaitReward > 0 && UI_BattleForLands_Battle.isWaitReward <= mapData.status) {
							
							UpdateCastleIdSaved(throne);

							rememberedReward = new UI.UIReward_v4.PanelData(throne.GetObject("reward"), throne.DefGetBool("is_winner", false), UI.UIReward_v4.RewardType.BattleForLands);
						}
					}
					else {
							UI_BattleForLands_WindowWatching.Inst.EasyHide(throne);

							// When the counter is in range, the reward is remembered and shown at
							// once, because InitRememberedReward repeats the same range check. Out
							// of range, it is only logged and any older remembered reward stays.
							if (throne.ContainsKey("reward") && UI_BattleForLands_Battle.isWaitReward > 0 && UI_BattleForLands_Battle.isWaitReward <= mapData.status) {
								UpdateCastleIdSaved(throne);
								rememberedReward = new UI.UIReward_v4.PanelData(throne.GetObject("reward"), throne.DefGetBool("is_winner", false), UI.UIReward_v4.RewardType.BattleForLands);

								InitRememberedReward();
							}
							else if (throne.ContainsKey("reward")) {
								Debug.Log("UI_BattleForLands_Battle.isWaitReward = " + UI_BattleForLands_Battle.isWaitReward);
							}
							else {
								// With no reward in this response, a reward remembered earlier can
								// still be shown if the counter is now in range.
								InitRememberedReward();
							}
							
							// For a recorded, living player, status 1 sets the counter to 2 and
							// status 3 sets it to 4, so a later reward is shown once
							// mapData.status reaches that value. Without a record and without a
							// reward, the counter and the remembered reward are cleared.
							if (mapData.isRecorded) {
								if (mapData.status == 1 && !mapData.isDead) {
									UI_BattleForLands_Battle.isWaitReward = 2;
								}
								if (mapData.status == 3 && !mapData.isDead) {
									UI_BattleForLands_Battle.isWaitReward = 4;
								}
							}
							else {
								if (!throne.ContainsKey("reward")) {
									UI_BattleForLands_Battle.isWaitReward = 0;
									rememberedReward = null;
								}
							}

							bool showUpdateStatus = false;
							// Entry windows and errors are considered only for
							// RequstTypeEnum.None, which SendMainCastle and SendEnter use.
							if (RT == PvpRequestConfigurator.RequstTypeEnum.None) {
								if (throne.ContainsKey("message")) {
									UI_BattleForLands_Map.Inst.ShowEnterError(throne.GetString("message"));
									showUpdateStatus = true;
								}
								else if (throne.ContainsKey("castle")) {
									UI_BattleForLands_Map.Inst.Init(mapData);
									UI_BattleForLands_WindowEnter.Inst.Init(new UI_BattleForLands_Map.PanelDataCastle(throne.GetObject("castle")), castleIdStat >= 0);
									showUpdateStatus = true;
								}
								else if (throne.ContainsKey("land")) {
									JSONArray land_array = throne.GetArray("land");
									JSONObject land = null;
									// Only the last element of the land array is kept for the
									// entry window.
									foreach(var l in land_array) {
										land = new JSONObject(l);
									}
									UI_BattleForLands_Map.Inst.Init(mapData);
									UI_BattleForLands_WindowEnter.Inst.Init(new UI_BattleForLands_Map.PanelDataCastle(land), castleIdStat >= 0);
									showUpdateStatus = true;
								}
							}

							// The map itself is refreshed only when no entry window or error was
							// shown and the throne includes land info. The state is not moved away
							// from FightPvpArena.
							if (!showUpdateStatus && mapData.hasLandInfo) {
								UI_BattleForLands.Inst.Set(mapData);

								if (StateMachine.inst.state != StateMachine.GameState.FightPvpArena) {
									StateMachine.inst.state = StateMachine.GameState.BattleForLands;
								}
							}
					}
				}
			}
			
			// Cleared after every run that is not stale, including null responses and responses
			// without a throne.
			ActionManager.is_request_wait = false;
		}
	}
}

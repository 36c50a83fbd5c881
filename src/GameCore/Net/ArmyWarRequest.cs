/*
 * Turns a PVP army-war response that PvpRequestConfigurator has already fetched into either the
 * army-war screen or the PVP fight screen. Send passes the configurator's stored response and
 * request type to ProcessRequest. ProcessRequest waits for the UI_PVP_ArmyWar scene and drops the
 * result if ActionManager.Request_number changed in the meantime. CheckBattleEntered and the
 * current game state choose between the two screens. The fight path also loads UIFightPvpArena and
 * counts the remaining enemies from the army commands.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using GameCore.UI.PVP_ArmyWar;
using GameCore.UI.FightMain_PVP;


namespace GameCore.Net {
	public class ArmyWarRequest : MonoBehaviour {
		private static ArmyWarRequest InstVal = null;
		public static ArmyWarRequest Inst {
			get {
				if (InstVal == null) InstVal = Common.ActionManager.Request<ArmyWarRequest>();
				return InstVal;
			}
		}

		public void Send() {
			// The stored response and type are captured as arguments at this moment, so later
			// changes on the configurator do not affect this run.
			StartCoroutine(ProcessRequest(PvpRequestConfigurator.remoteResponse, PvpRequestConfigurator.remoteRequestType));
		}

		IEnumerator ProcessRequest(JSONObject response, PvpRequestConfigurator.RequstTypeEnum RT) {
			int Request_number = Common.ActionManager.Request_number;

			Common.StateMachine.LoadScene("UI_PVP_ArmyWar");

			while (!Common.ActionManager.Instance.State.SceneReady("UI_PVP_ArmyWar", Request_number)) {
				yield return new WaitForSeconds(Common.StateMachine.V_waitfor_scene);
			}
			
			if (Request_number != Common.ActionManager.Request_number) yield break;
			
			// While UI_PVP_ArmyWar.Inst.jsonReward is set, responses are applied to neither
			// screen, though the wait flag is still cleared.
			if (response != null && UI_PVP_ArmyWar.Inst.jsonReward == null) {
				if (RT == PvpRequestConfigurator.RequstTypeEnum.StartAdmin) {
					if (response.ContainsKey("success") && response.GetBoolean("success")) {
						// For StartAdmin only the success flag matters: on success, timeUpdater is
						// set to 0.01f and nothing else changes.
						UI_PVP_ArmyWar.Inst.timeUpdater = 0.01f;
					}
				}
				else {
					UI_PVP_ArmyWar.PanelData data = new UI_PVP_ArmyWar.PanelData(response);
					data.RT = RT;

					// A battle already marked as ArmyWarBattle keeps using the fight screen even
					// when CheckBattleEntered fails for this response.
					if (CheckBattleEntered(data) || Common.ActionManager.Instance.State.state == Common.StateMachine.GameState.ArmyWarBattle) {

						Common.StateMachine.LoadScene("UIFightPvpArena");
						while (!Common.ActionManager.Instance.State.SceneReady("UIFightPvpArena", Request_number)) {
							yield return new WaitForSeconds(Common.StateMachine.V_waitfor_scene);
						}
						// Filling the fight screen waits until Flash.is_in_play_sv turns false.
						while (Common.ActionManager.Instance.State.Flash.is_in_play_sv) {
							yield return new WaitForSeconds(Common.StateMachine.V_waitfor_scene);
						}

						UIFightMain_PVP.PanelData_fight dataFight = SurvivalRequest.ParseFightData(response, RT == PvpRequestConfigurator.RequstTypeEnum.Switch, data.phase, "army");
						dataFight.enemies_left = 1;

						int userCmdId = -1;
						int enemiesLeft = 0;
						if (response.ContainsKey("army")) {
							JSONObject o = response.GetObject("army");
							
							// finishLog is cleared for each response. It is set back to the whole
							// response only when that response carries a reward or an isDeadNow
							// key.
							UI_PVP_ArmyWar.finishLog = null;
							
							if (o.ContainsKey("user")) {
								JSONObject oUser = o.GetObject("user");
								userCmdId = oUser.DefGetInt("cmdId", -1);
							}

							if (o.ContainsKey("commands")) {
								JSONArray oCommandResults = o.GetArray("commands");
								foreach(var command in oCommandResults) {
									JSONObject oCommand = new JSONObject(command);
									// Commands whose id matches the user's own command are
									// skipped. If the user has no cmdId it stays -1, so only
									// commands without an id are skipped.
									if (oCommand.DefGetInt("id", -1) != userCmdId) {
										enemiesLeft += oCommand.DefGetInt("aliveUserCount", 0);
									}
								}
							}

							if (o.ContainsKey("reward")) {
								JSONObject oReward = o.GetObject("reward");

								dataFight.isWinLog = oReward.GetBoolean("winner");

								UI_PVP_ArmyWar.finishLog = response;
							}
							if (o.ContainsKey("isDeadNow")) {
								dataFight.isLoseLog = o.GetBoolean("isDeadNow");

								UI_PVP_ArmyWar.finishLog = response;
							}
						}

						// Example: with the user in command 2 and other commands whose
						// aliveUserCount is 3 and 4, the count is 7 and enemies_left becomes 8.
						// With a count of 0, enemies_left stays 1.
						if (enemiesLeft > 0) {
							dataFight.enemies_left = enemiesLeft + 1;
						}

						UI_PVP_ArmyWar.PanelDataBattle army_counters = new UI_PVP_ArmyWar.PanelDataBattle(response);

						Common.ActionManager.Instance.State.state = Common.StateMachine.GameState.ArmyWarBattle;

						UIFightPvpArena.Set(UIFightPvpArena.BattleType.ArmyWar, dataFight, (data.phase == 4));
					}
					else {
						Common.ActionManager.Instance.State.state = Common.StateMachine.GameState.ArmyWar;
						UI_PVP_ArmyWar.Inst.Set(data);
					}
					
					
				}
			}

			Common.ActionManager.is_request_wait = false;
		}

		/// <summary>
		/// True only for phase 3, a non-negative userStatus other than 3 or 4, and no pending
		/// reward.
		/// </summary>
		private bool CheckBattleEntered(UI_PVP_ArmyWar.PanelData data) {
			return (data.phase == 3) &&
				(data.userStatus >= 0) &&
				(data.userStatus != 4) &&
				(data.userStatus != 3) &&
				(!data.isReward);
		}
	}
}

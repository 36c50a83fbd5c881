/*
 * Shows the survival PvP mode. Each Send method asks PvpRequestConfigurator for a Survival request
 * of a given type and passes SendNotBattle as the callback, which then reads the configurator's
 * static response and type. ProcessRequest loads the survival scene, then shows history, the
 * survival panel, or the fight arena when a battle is in progress. ParseFightData turns the
 * survival JSON into fight panel data and keeps the result in a static. Responses without a live
 * fight reuse the previous fighters and only add result and log data. A request-counter snapshot
 * drops responses that a newer request has overtaken.
 */
using UnityEngine;
using System.Collections;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI;
using MiniJSON;

namespace GameCore.Net
{
    public class SurvivalRequest : MonoBehaviour
    {
        const string api = "/api/survival";

        /// <summary>
        /// Cached in a static on first access, taken from ActionManager.Request.
        /// </summary>
        static SurvivalRequest InstVal = null;
        public static SurvivalRequest Inst
        {
            get
            {
                if (InstVal == null)
                    InstVal = ActionManager.Request<SurvivalRequest>();
                return InstVal;
            }
        }
        
        public void SendMain()
        {
            PvpRequestConfigurator.Inst.Send(
                PvpRequestConfigurator.PvpTypeEnum.Survival,
                PvpRequestConfigurator.RequstTypeEnum.Main,
                SendNotBattle
            );
        }

        public void SendEnter()
        {
            PvpRequestConfigurator.Inst.Send(
                PvpRequestConfigurator.PvpTypeEnum.Survival,
                PvpRequestConfigurator.RequstTypeEnum.Enter,
                SendNotBattle
            );
        }

        /// <summary>
        /// Uses the StartAdmin request type.
        /// </summary>
        public void SendStart()
        {
            PvpRequestConfigurator.Inst.Send(
                PvpRequestConfigurator.PvpTypeEnum.Survival,
                PvpRequestConfigurator.RequstTypeEnum.StartAdmin,
                SendNotBattle
            );
        }

        /// <summary>
        /// Uses the MainUpdate request type.
        /// </summary>
        public void SendUpdate()
        {
            PvpRequestConfigurator.Inst.Send(
                PvpRequestConfigurator.PvpTypeEnum.Survival,
                PvpRequestConfigurator.RequstTypeEnum.MainUpdate,
                SendNotBattle
            );
        }

        public void SendHistory()
        {

        }

        public enum RequestType
        {
            Main, Enter, Complete, Update, AdminKeys, Open, OpenChest, Battle, BattleReward, Trap, Tutorial
        }

        /// <summary>
        /// Reads PvpRequestConfigurator's static remoteResponse and remoteRequestType at call time,
        /// so the configurator must have filled them before invoking this callback.
        /// </summary>
        public void SendNotBattle()
        {
            StartCoroutine(ProcessRequest(PvpRequestConfigurator.remoteResponse, PvpRequestConfigurator.remoteRequestType));
        }

        System.Collections.IEnumerator ProcessRequest(JSONObject response, PvpRequestConfigurator.RequstTypeEnum RT)
        {
            int Request_number = ActionManager.Request_number;

            StateMachine.LoadScene("UI_PVP_Survival");

            // Waits for the scene in the context of the snapshotted request number.
            while (!ActionManager.Instance.State.SceneReady("UI_PVP_Survival", Request_number))
            {
                yield return new WaitForSeconds(GameCore.Common.StateMachine.V_waitfor_scene);
            }

            // If a newer request started while the scene loaded, it stops here and leaves
            // is_request_wait to that request.
            if (Request_number != ActionManager.Request_number) yield break;

            // A null response skips all display work but still reaches the reward cleanup and
            // clears the wait flag.
            if (response != null)
            {
                Debug.Log("SURVIVAL RESPONSE = " + response.ToString());

                if (RT == PvpRequestConfigurator.RequstTypeEnum.History)
                {
                    GameCore.UI.PVP_Survival.UI_PVP_Survival.PanelDataHistory history = new GameCore.UI.PVP_Survival.UI_PVP_Survival.PanelDataHistory(response);
                    GameCore.UI.PVP_Survival.UI_PVP_Survival.Inst.SetHistory(history);
                }
                else
                {
                    GameCore.UI.PVP_Survival.UI_PVP_Survival.PanelData data = new GameCore.UI.PVP_Survival.UI_PVP_Survival.PanelData(response);
                    data.RT = RT;

                    // The fight screen opens when the data shows the player entering battle, or
                    // when the state is already SurvivalBattle. That way later responses during a
                    // fight, such as one carrying a reward, stay on the fight screen.
                    if (CheckBattleEntered(data) || ActionManager.Instance.State.state == StateMachine.GameState.SurvivalBattle)
                    {
                        StateMachine.LoadScene("UIFightPvpArena");

                        while (!ActionManager.Instance.State.SceneReady("UIFightPvpArena", Request_number))
                        {
                            yield return new WaitForSeconds(GameCore.Common.StateMachine.V_waitfor_scene);
                        }

                        ActionManager.Instance.State.state = StateMachine.GameState.SurvivalBattle;
                        // Switched parsing applies only to a Switch request, and the final
                        // argument is true only when phase is 4.
                        UIFightPvpArena.Set(
                            UIFightPvpArena.BattleType.Survival,
                            ParseFightData(response, RT == PvpRequestConfigurator.RequstTypeEnum.Switch, data.phase),
                            data.phase == 4
                        );
                    }
                    else
                    {
                        ActionManager.Instance.State.state = StateMachine.GameState.Survival;

                        GameCore.UI.PVP_Survival.UI_PVP_Survival.Inst.Set(data);
                    }
                }
            }

            // The reward flag is reset only when the reward view is both active and ready to
            // close.
            if (GameCore.UI.UIReward_v4.isRewardActive && GameCore.UI.UIReward_v4.isReadyToClose)
            {
                GameCore.UI.UIReward_v4.isRewardActive = false;
            }

            ActionManager.is_request_wait = false;
        }

        /// <summary>
        /// True only for phase 3, a non-negative userStatus other than 3 or 4, and no reward. For
        /// example, phase 3, userStatus 2 and isReward false gives true, while userStatus 4 gives
        /// false.
        /// </summary>
        bool CheckBattleEntered(GameCore.UI.PVP_Survival.UI_PVP_Survival.PanelData data)
        {
            return (data.phase == 3) && (data.userStatus >= 0 && data.userStatus != 4 && data.userStatus != 3) && !data.isReward;
        }

        /// <summary>
        /// Shared by every caller of ParseFightData and replaced at the end of each call. It is the
        /// base for responses that carry no live fight data.
        /// </summary>
        static GameCore.UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight lastFightData;
        /// <summary>
        /// Public and static with a key parameter, so the same layout can be parsed under another
        /// top-level key. The object under key must exist, since it is read without a check.
        /// </summary>
        public static GameCore.UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight ParseFightData(JSONObject response, bool isSwitched, int phase, string key = "survival")
        {
            GameCore.UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight data = new GameCore.UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight();
            JSONObject survival = response.GetObject(key);

            // The live branch runs only in phase 3 when the object has none of reward, isDeadNow
            // or is_dead. Any other response takes the result branch below.
            if (phase == 3 && !(survival.ContainsKey("reward") || 
                survival.ContainsKey("isDeadNow") || 
                survival.ContainsKey("is_dead")))
            {
                // Sets the background percent to alive over entrants, skipped when inCount is 0.
                // For example, 12 alive of 40 gives 0.3. A missing inCount defaults to 1 and a
                // missing aliveUsersCnt to 0, which gives 0.
                int inCount = survival.DefGetInt("inCount", 1);
                int aliveUsersCnt = survival.DefGetInt("aliveUsersCnt", 0);
                if (inCount > 0) WarBgMassive.percent = (float)aliveUsersCnt / (float)inCount;
                JSONObject user = survival.GetObject("user");
                JSONObject target = survival.GetObject("target");
                data.player_name = user.GetString("name");
                // Strength, defense and maximum health come from the local Player. Only current
                // health and damage come from the response.
                data.player_strength = Player.strength;
                data.player_defense = Player.defense;
                data.player_health_max = Player.health;
                data.player_health = user.GetInt("curHealth");
                // Previous health is rebuilt as current health plus last damage, so curHealth 70
                // with lastDamage 15 gives 85.
                data.player_health_prev = data.player_health + user.GetInt("lastDamage");
                data.player_texture_str = user.GetString("ava");
                data.attack_counter = user.GetInt("attackersCount");
                // Dodge counts as available only when the server sends a dodgeCd value.
                if (user.ContainsKey("dodgeCd"))
                {
                    data.is_can_dodge = true;
                    data.wait_dodge = user.GetInt("dodgeCd");
                }
                else
                {
                    data.is_can_dodge = false;
                }
                if (user.ContainsKey("rageValue"))
                {
                    // Server percentages become fractions, so a rageValue of 25 gives 0.25. When a
                    // key is missing, that coefficient keeps whatever the new object holds.
                    data.coefRage = 0.01f * user.GetFloat("rageValue");
                }
                if (user.ContainsKey("punchValue"))
                {
                    data.coefPunch = 0.01f * user.GetFloat("punchValue");
                }
                if (target.ContainsKey("blockValue"))
                {
                    data.coefBlock = 0.01f * target.GetFloat("blockValue");
                }
                if (target.ContainsKey("protectValue"))
                {
                    data.coefProtect = 0.01f * target.GetFloat("protectValue");
                }
                // Becomes 2 if isCanHealing is true, otherwise 1 if isCanHeal is true, otherwise
                // 0. isCanHealing takes priority.
                data.healButtonStat = 0;
                if (user.ContainsKey("isCanHealing") && user.GetBoolean("isCanHealing"))
                {
                    data.healButtonStat = 2;
                }
                else
                {
                    if (user.ContainsKey("isCanHeal") && user.GetBoolean("isCanHeal"))
                    {
                        data.healButtonStat = 1;
                    }
                }
                // aliveUsersCnt is preferred. Otherwise players_left plus one is used, so 5 gives
                // 6. If neither is present the field is left unset.
                if (survival.ContainsKey("aliveUsersCnt"))
                {
                    data.enemies_left = survival.GetInt("aliveUsersCnt");
                }
                else
                {
                    if (survival.ContainsKey("players_left"))
                    {
                        data.enemies_left = survival.GetInt("players_left") + 1;
                    }
                }
                data.playerAttackNumber = user.DefGetInt("hitNumber", 0);
                data.enemy_id = target.GetInt("id");
                data.enemy_name = target.GetString("name");
                data.enemy_clan = target.GetString("clanName");
                data.enemy_clan_gerb = target.GetInt("clanAva");
                // The rank id is shifted down by one before the name lookup.
                data.enemy_clanRange = GameCore.Tools.StringTools.GetRangName(target.GetInt("clanRankId") - 1);
                data.enemy_strength = target.GetInt("strength");
                data.enemy_defense = target.GetInt("defense");
                data.enemy_health_max = target.GetInt("health");
                data.enemy_health = target.GetInt("curHealth");
                data.enemy_health_prev = data.enemy_health + target.GetInt("lastDamage");
                if (target.ContainsKey("last_damage_id"))
                {
                    data.enemy_last_damage_id = target.GetInt("last_damage_id");
                }
                data.enemy_texture_str = target.GetString("ava");
                if (target.ContainsKey("leader"))
                {
                    data.enemy_force = target.GetBoolean("leader");
                }
                // A switched target sets enemy_switched and skips reading enemy_dodged.
                if (isSwitched)
                {
                    data.enemy_switched = true;
                }
                else
                {
                    if (target.ContainsKey("enemy_dodged"))
                    {
                        data.enemy_dodged = target.GetBoolean("enemy_dodged");
                    }
                }
                if (target.ContainsKey("dodgeCd"))
                {
                    data.enemyDodgeTime = target.GetInt("dodgeCd");
                }
                else
                {
                    // A missing target dodgeCd falls back to 1000.
                    data.enemyDodgeTime = 1000;
                }
            }
            else
            {
                // With no live fight, the previous fight data is copied, or a blank object is used
                // on the first call, so the fighters stay on screen while the result is shown.
                data = CloneData(lastFightData);
                data.isWinLog = false;
                if (survival.ContainsKey("reward"))
                { 
                    JSONObject reward = survival.GetObject("reward");
                    // Stores the reward on the survival UI with a 0.25 timer.
                    GameCore.UI.PVP_Survival.UI_PVP_Survival.reward = reward;
                    GameCore.UI.PVP_Survival.UI_PVP_Survival.rewardTimer = 0.25f;
                    if (reward.ContainsKey("winner"))
                    {
                        data.isWinLog = reward.GetBoolean("winner");
                    }
                    else
                    {
                        // Without a winner flag, a place below 4 counts as a win, so place 3 wins
                        // and place 4 loses. A missing place defaults to 999, which is a loss.
                        // With no reward at all, isWinLog stays false and the result shows as a
                        // loss.
                        data.isWinLog = (reward.DefGetInt("place", 999) < 4);
                    }
                }
                data.isLoseLog = !data.isWinLog;
                // Cleared so that only this response's userLog entries appear.
                data.L_log.Clear();
            }
            // The event log is parsed in both branches.
            if (survival.ContainsKey("userLog"))
            {
                JSONArray log = survival.GetArray("userLog");
                if (log.Length > 0)
                {
                    foreach (var obj in log)
                    {
                        JSONObject item = new JSONObject(obj);
                        GameCore.UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight_log l = new GameCore.UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight_log();
                        l.id = item.GetInt("id");
                        l.code = item.GetInt("event");
                        l.player_id = item.GetInt("from");
                        l.player_name = item.GetString("from_name");
                        l.damage = item.GetInt("val");
                        // The same val fills both damage and value.
                        l.value = item.GetInt("val");
                        l.target_id = item.GetInt("to");
                        l.target_name = item.GetString("to_name");

                        // Server event codes are remapped to the fight log's codes. 1 and 12
                        // become 8. 2 becomes 10 with the player and target swapped. 3 to 7 become
                        // 4, tagged with an ability name. 9 to 11 become 5. 34 is kept. Any other
                        // code, including 8, becomes 1000.
                        switch(l.code)
                        {
                        case 1:
                        case 12:
                            l.code = 8;
                            break;

                        case 2:
                            l.code = 10;
                            l.ReversePlayerTarget();
                            break;

                        case 3:
                            l.code = 4;
                            l.ab = "rage";
                            break;

                        case 4:
                            l.code = 4;
                            l.ab = "punch";
                            break;

                        case 5:
                            l.code = 4;
                            l.ab = "block";
                            break;

                        case 6:
                            l.code = 4;
                            l.ab = "protect";
                            break;

                        case 7:
                            l.code = 4;
                            l.ab = "dodge";
                            break;

                        case 9:
                        case 10:
                        case 11:
                            l.code = 5;
                            break;

                        case 34 :
                            l.code = 34;
                        break;

                        default:
                            l.code = 1000;
                            break;
                        }

                        data.L_log.Add(l);
                    }
                }
            }
            // Kept as the base for the next response that has no live fight.
            lastFightData = data;
            return data;
        }

        /// <summary>
        /// Copies the fighter fields one by one into a new object, or returns a blank one for null.
        /// The heal button state, win/lose flags and log are not copied, so the copy keeps whatever
        /// a new object holds for them.
        /// </summary>
        static GameCore.UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight CloneData(GameCore.UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight panelData)
        {
            if (panelData == null)
            {
                return new GameCore.UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight();
            }

            return new GameCore.UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight
            {
                player_name = panelData.player_name,
                player_strength = panelData.player_strength,
                player_defense = panelData.player_defense,
                player_health_max = panelData.player_health_max,
                player_health = panelData.player_health,
                player_health_prev = panelData.player_health_prev,
                player_texture_str = panelData.player_texture_str,
                attack_counter = panelData.attack_counter,
                is_can_dodge = panelData.is_can_dodge,
                wait_dodge = panelData.wait_dodge,
                coefRage = panelData.coefRage,
                coefPunch = panelData.coefPunch,
                coefBlock = panelData.coefBlock,
                coefProtect = panelData.coefProtect,
                playerAttackNumber = panelData.playerAttackNumber,

                enemies_left = panelData.enemies_left,

                enemy_id = panelData.enemy_id,
                enemy_name = panelData.enemy_name,
                enemy_clan = panelData.enemy_clan,
                enemy_clan_gerb = panelData.enemy_clan_gerb,
                enemy_clanRange = panelData.enemy_clanRange,
                enemy_strength = panelData.enemy_strength,
                enemy_defense = panelData.enemy_defense,
                enemy_health_max = panelData.enemy_health_max,
                enemy_health = panelData.enemy_health,
                enemy_health_prev = panelData.enemy_health_prev,
                enemy_last_damage_id = panelData.enemy_last_damage_id,
                enemy_texture_str = panelData.enemy_texture_str,
                enemy_force = panelData.enemy_force,
                enemy_switched = panelData.enemy_switched,
                enemy_dodged = panelData.enemy_dodged,
                
                enemyDodgeTime = panelData.enemyDodgeTime
            };
        }
    }
}

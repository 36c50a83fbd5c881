/*
 * Builds and sends PvP requests for the five modes in PvpTypeEnum and routes each reply either
 * into the fight arena scene or to a callback supplied by the caller. Send composes the URL from
 * the server root, a per-mode prefix, a per-request suffix and query parameters, attaching queued
 * attack timings taken from FightPVPcomponent. ProcessRequest waits for the Flash TA_light tween,
 * performs the request and drops stale replies by comparing ActionManager.Request_number. It then
 * loads the needed scenes and sets the game state. The last mode and callback are kept in static
 * fields so the shorter Send overloads can repeat them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Data;
using GameCore.UI.FightMain_PVP;
using GameCore.UI.BattleForLands;
using GameCore.Common;
using static GameCore.Common.StateMachine;
using GameCore.UI.Fight;
using MiniJSON;

namespace GameCore.Net
{
    public class PvpRequestConfigurator : MonoBehaviour
    {
        public static PvpRequestConfigurator Inst
        {
            // Created lazily through ActionManager.Request on first access and cached in the
            // static field.
            get { if( inst == null ) inst = ActionManager.Request<PvpRequestConfigurator>(); return inst; }
        }
        private static PvpRequestConfigurator inst = null;

        private static List<int> attackTimers
        {
            get { return FightPVPcomponent.attacksTime; }
        }
        /// <summary>
        /// Serializes the queued attack times as a JSON array: times 120 and 340 give [120,340],
        /// and an empty list gives []. Reading the property also adds the count to
        /// FightPVPcomponent.currentPunchNum, so every read counts the punches again; Send reads it
        /// once, just before clearing the list.
        /// </summary>
        public static string timersToJson
        {
            get
            {
                string json = "[";
                for(int i = 0; i < attackTimers.Count; i++ )
                {
                    if( i != 0 )
                    {
                        json += "," + attackTimers[i].ToString();
                    }
                    else
                    {
                        json += attackTimers[i].ToString();
                    }
                }
                json += "]";
                FightPVPcomponent.currentPunchNum += attackTimers.Count;
                return json;
            }
        }

        public enum PvpTypeEnum
        {
            Collisey,
            Tornament,
            Survival,
            ArmyWar,
            BattleForLands,
        }
        public enum RequstTypeEnum
        {
            Main,
            MainUpdate,
            BattleUpdate,
            Switch,
            Dodge,
            Healing,
            Enter,
            StartAdmin,
            StartAdmin_2,
            Attack,
            History,
            Suicide,
            None,
        }

        /// <summary>
        /// Collisey and Tornament have no prefix, so their requests go to the API root plus the
        /// suffix.
        /// </summary>
        private static Dictionary<PvpTypeEnum, string> dictRequestPrefix = new Dictionary<PvpTypeEnum, string>()
            {
                { PvpTypeEnum.Survival, "/api/survival" },
                { PvpTypeEnum.ArmyWar, "/api/army" },
                { PvpTypeEnum.BattleForLands, "/api/throne" },
            };
        /// <summary>
        /// Has an entry for each PvpTypeEnum value, so the lookup in ProcessRequest finds every
        /// defined mode.
        /// </summary>
        private static Dictionary<PvpTypeEnum, UIFightPvpArena.BattleType> dictPvpConverter = new Dictionary<PvpTypeEnum, UIFightPvpArena.BattleType>()
            {
                { PvpTypeEnum.Collisey, UIFightPvpArena.BattleType.Colisey },
                { PvpTypeEnum.Tornament, UIFightPvpArena.BattleType.Turnament },
                { PvpTypeEnum.Survival, UIFightPvpArena.BattleType.Survival },
                { PvpTypeEnum.ArmyWar, UIFightPvpArena.BattleType.ArmyWar },
                { PvpTypeEnum.BattleForLands, UIFightPvpArena.BattleType.BattleForLands },
            };
        /// <summary>
        /// StartAdmin_2 and Suicide begin a query string, which AddGetParam detects so that later
        /// parameters join with &amp;. Main, MainUpdate and BattleUpdate have no entry and add
        /// nothing.
        /// </summary>
        private static Dictionary<RequstTypeEnum, string> dictRequestPostfix = new Dictionary<RequstTypeEnum, string>()
            {
                { RequstTypeEnum.Attack, "/attack" },
                { RequstTypeEnum.History, "/history" },
                { RequstTypeEnum.Dodge, "/dodge" },
                { RequstTypeEnum.Healing, "/healing" },
                { RequstTypeEnum.Switch, "/change" },
                { RequstTypeEnum.Enter, "/in" },
                { RequstTypeEnum.StartAdmin, "/start?time=" + 15.ToString() },
                { RequstTypeEnum.StartAdmin_2, "?start=" + 20.ToString() },
                { RequstTypeEnum.Suicide, "?suicide=1" },
                { RequstTypeEnum.None, string.Empty },
            };

        /// <summary>
        /// Returns only the separator plus the value, not the whole URL; the caller appends it. ?
        /// is used unless the URL already contains one, in which case &amp; is used.
        /// </summary>
        private string AddGetParam(string url, string value)
        {
            if (url.Contains("?"))
            {
                return "&" + value;
            }
            else
            {
                return "?" + value;
            }
        }

        /// <summary>
        /// Shared across calls: the overloads without a mode reuse the last mode sent, which is
        /// Collisey before any full Send.
        /// </summary>
        private static PvpTypeEnum lastPvpType = PvpTypeEnum.Collisey;
        public void Send(RequstTypeEnum requestType)
        {
            Send(lastPvpType, requestType, lastAction);
        }
        private static System.Action lastAction = null;
        public void Send(RequstTypeEnum requestType, System.Action notBattleAction)
        {
            Send(lastPvpType, requestType, notBattleAction);
        }
        public void Send(PvpTypeEnum pvpType, RequstTypeEnum requestType, System.Action notBattleAction)
        {
            Send(pvpType, requestType, notBattleAction, string.Empty);
        }
        public void Send(PvpTypeEnum pvpType, RequstTypeEnum requestType, System.Action notBattleAction, string addUrl)
        {
            // A battle update with attack times still queued is promoted to Attack, so the queued
            // times travel with it.
            if (requestType == RequstTypeEnum.BattleUpdate && attackTimers.Count > 0)
            {
                requestType = RequstTypeEnum.Attack;
            }

            lastPvpType = pvpType;
            lastAction = notBattleAction;

            // For example, Survival with Attack gives server_api + /api/survival/attack, and
            // Collisey with Enter gives server_api + /in.
            string url = AppplicationData.server_api;
            if (dictRequestPrefix.ContainsKey(lastPvpType)) url += dictRequestPrefix[lastPvpType];
            if (dictRequestPostfix.ContainsKey(requestType)) url += dictRequestPostfix[requestType];
            url += addUrl;

            if (requestType == RequstTypeEnum.BattleUpdate ||
                requestType == RequstTypeEnum.Attack ||
                requestType == RequstTypeEnum.Switch ||
                requestType == RequstTypeEnum.Dodge)
            {
                // Passes FightPVPcomponent.lastMessageId only when it is above zero. For example,
                // with lastMessageId 7 and timers queued, a Survival attack ends with
                // ?userLogId=7&targetId=...&timeList=[...].
                if (FightPVPcomponent.lastMessageId > 0)
                {
                    url += AddGetParam(url, "userLogId=" + FightPVPcomponent.lastMessageId.ToString());
                }
                // Timers are sent with the static target_id and then cleared, so each queued time
                // goes out once; timersToJson must be read before Clear.
                if (requestType != RequstTypeEnum.BattleUpdate && attackTimers.Count > 0)
                {
                    url += AddGetParam(url, "targetId=" + target_id.ToString());
                    url += AddGetParam(url, "timeList=" + timersToJson);
                    FightPVPcomponent.attacksTime.Clear();
                }
            }
            StartCoroutine(ProcessRequest(url, null, pvpType, requestType, notBattleAction));
        }

        public static int target_id = 0;
        public static JSONObject remoteResponse = null;
        public static RequstTypeEnum remoteRequestType = RequstTypeEnum.None;
        private IEnumerator ProcessRequest(string url, WWWForm form, PvpTypeEnum pvpType, RequstTypeEnum requestType, System.Action notBattleAction)
        {
            bool isRequestFinished = true;
            // Snapshot taken before any waiting. If a newer request changes the counter meanwhile,
            // this reply is dropped without touching is_request_wait.
            int Request_number = ActionManager.Request_number;

            // While the Flash effect is playing, the request is held until the TA_light tween
            // passes 0.9, checking every 0.1 seconds.
            while (ActionManager.Instance.State.Flash.is_in_play_sv
                && ActionManager.Instance.State.Flash.TA_light.tweenFactor < 0.9f)
            {
                yield return new WaitForSeconds(0.1F);
            }
            
            JSONWWW www = new JSONWWW(url, form);
            while (www.processing)
            {
                yield return 0;
            }
            var response = www.GetResponse();
            www.Dispose();

            // A null reply clears is_request_wait and stops. An error reply falls through both
            // branches below and likewise just clears it.
            if (response == null)
            {
                ActionManager.is_request_wait = false;
                yield break;
            }

            if (Request_number != ActionManager.Request_number)
            {
                yield break;   //This results was treated as out of datyed
            }

            if (response != null && !response.ContainsKey("error"))
            {
                if (response.ContainsKey("pvp_fight"))
                {
                    // A fight reply first loads UIFightPvpArena and waits until it is ready for
                    // this request number; BattleForLands then also loads UI_BattleForLands. The
                    // game state is set before the panel data.
                    StateMachine.LoadScene("UIFightPvpArena");
                    while (
                        !ActionManager.Instance.State.SceneReady("UIFightPvpArena", Request_number)
                        )
                    {
                        yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                    }

                    if (pvpType == PvpTypeEnum.BattleForLands)
                    {
                        StateMachine.LoadScene("UI_BattleForLands");
                        while (
                            !ActionManager.Instance.State.SceneReady("UI_BattleForLands", Request_number)
                            )
                        {
                            yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                        }

                        ActionManager.Instance.State.state = GameState.BattleForLandsFight;
                    }
                    else if (pvpType == PvpTypeEnum.Survival)
                    {
                        ActionManager.Instance.State.state = GameState.SurvivalBattle;
                    }
                    else
                    {
                        ActionManager.Instance.State.state = GameState.FightPvpArena;
                    }

                    if (pvpType == PvpTypeEnum.BattleForLands)
                    {
                        // BattleForLands fight data is parsed by SurvivalRequest.ParseFightData,
                        // which is told whether this reply answers a Switch, and the raw reply
                        // also goes to the BattleForLands battle panel. Other modes wrap the reply
                        // in PanelData_fight.
                        UIFightPvpArena.Set(dictPvpConverter[pvpType], SurvivalRequest.ParseFightData(
                            response,
                            requestType == RequstTypeEnum.Switch,
                            3,
                            "pvp_fight"));
                        UI_BattleForLands_Battle.Inst.Set(response);
                    }
                    else
                    {
                        UIFightPvpArena.Set(dictPvpConverter[pvpType], new UIFightMain_PVP.PanelData_fight(response, false));
                    }
                }
                else
                {
                    // A non-fight reply is stored in remoteResponse and remoteRequestType for
                    // notBattleAction to read. is_request_wait is left set, because
                    // isRequestFinished becomes false.
                    isRequestFinished = false;
                    remoteResponse = response;
                    remoteRequestType = requestType;
                    notBattleAction();
                }
            }

            if (isRequestFinished)
            {
                ActionManager.is_request_wait = false;
            }
        }
    }
}

/*
 * Sends lair requests and feeds the server's reply into the UIFight scene. Each public method only
 * picks an endpoint and starts ProcessRequest, which loads UIFight while the JSONWWW call runs,
 * then waits for the reply and for the scene. It drops the result if ActionManager.Request_number
 * changed in the meantime. The reply's keys pick the outcome: a fight log starts a boss fight, a
 * reward block shows rewards, lair_fight queues a LairFightsAll request, and lair_boss_info fills
 * the boss panel. A null reply sets is_need_resend; an error from the getreward endpoint clears
 * it.
 */
using UnityEngine;

using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using GameCore.UI.Fight;
using GameCore.Tools;
using I2.Loc;
using GameCore.Common;

namespace GameCore.Net
{
    public class LairRequest : MonoBehaviour
    {
        /// <summary>
        /// Send and GetLair call the same endpoint. For every sender the URL text matters later,
        /// because ProcessRequest tests it for "getreward" to decide how an error reply is handled.
        /// </summary>
        public void Send()
        {
            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/lair"));
        }
        public void SendAttack()
        {
            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/lair/fight"));
        }
        public void SendView()
        {
            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/lair/info"));
        }
        public void SendEnter()
        {
            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/lair/enter"));
        }
        public void GetLair()
        {
            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/lair"));
        }
        public void GetLairReward()
        {
            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/lair/getreward"));
        }
        IEnumerator ProcessRequest(string url)
        {
            // Snapshot of the shared request counter. It is compared after each wait, and any
            // mismatch ends the coroutine without touching the UI.
            int Request_number = ActionManager.Request_number;

            // The scene load starts before the network call so both proceed in parallel.
            GameCore.Common.StateMachine.LoadScene("UIFight");
            JSONWWW www = new JSONWWW(url);
            // Polls once per frame until the request completes.
            while (www.processing)
            {
                yield return 0;
            }
            // The response is taken before Dispose and may be null; a null falls through to the
            // final else, which sets is_need_resend.
            MiniJSON.JSONObject response = www.GetResponse();
            www.Dispose();

            // SceneReady is given this request's number, so the loop waits for the scene to be
            // ready for this particular request.
            while (!ActionManager.Instance.State.SceneReady("UIFight", Request_number))
            {
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            }
            if (Request_number != ActionManager.Request_number)
            {
                yield break;
            }


            // A reply from the getreward URL that holds "error" skips this block and goes to the
            // next branch. Any other non-null reply, even one with an error, is handled here.
            if (response != null && !(url.Contains("getreward") && response.ContainsKey("error")))
            {
                // A missing key resets the counter to 0, so a value from an earlier lair reply
                // does not linger.
                if (response.ContainsKey("lair_gold_left"))
                {
                    ActionManager.Instance.State.GetScene("UIFight").GetComponent<UIFight>().lair_gold_left_sv = response.GetInt("lair_gold_left");
                }
                else
                {
                    ActionManager.Instance.State.GetScene("UIFight").GetComponent<UIFight>().lair_gold_left_sv = 0;
                }

                if (response.ContainsKey("lairFight"))
                {
                    MiniJSON.JSONObject fight = response.GetObject("lairFight");
                    // The whole fight object is decoded into LairFight in one pass; only the
                    // abilities are patched afterwards.
                    UIFight.LairFight data = MiniJSON.MiniJSON.JsonDecode<UIFight.LairFight>(new UIFight.LairFight(), fight.ToString(), true);

                    // Abilities are copied from the raw log by position, so entry i of the raw
                    // array must match data.log[i]. Entries without an "ability" key keep what the
                    // decoder produced.
                    MiniJSON.JSONArray fightLog = fight.GetArray("log");
                    int index = 0;
                    foreach (object chr in fightLog)
                    {
                        MiniJSON.JSONObject element = new MiniJSON.JSONObject(chr);
                        if (element.GetObject("target").ContainsKey("ability"))
                        {
                            data.log[index].target.ability = element.GetObject("target").GetString("ability");
                        }
                        if (element.GetObject("player").ContainsKey("ability"))
                        {
                            data.log[index].player.ability = element.GetObject("player").GetString("ability");
                        }
                        index += 1;
                    }

                    if (Request_number != ActionManager.Request_number)
                    {
                        yield break;
                    }

                    // The boss panel is filled from the decoded fight info, not from a separate
                    // boss-info reply.
                    GameCore.UI.Fight.UIBossInfo.PanelData bossData = new GameCore.UI.Fight.UIBossInfo.PanelData();
                    bossData.name = data.info.name;
                    bossData.description = data.info.description;
                    bossData.stat_strength = data.info.strength;
                    bossData.stat_health = data.info.health;
                    bossData.stat_defense = data.info.defense;

                    // Readiness and the request number are checked again right before the scene is
                    // used.
                    while (!ActionManager.Instance.State.SceneReady("UIFight", Request_number)) 
                    {
                        yield return new WaitForSeconds(StateMachine.V_waitfor_scene); 
                    }
                    if (Request_number != ActionManager.Request_number)
                    {
                        yield break;
                    }

                    // Order: panel data first, then the static Boss mode, then Init(data), then
                    // the game state switches to Fight.
                    ActionManager.Instance.State.GetScene("UIFight").GetComponent<UIFight>().boss_info.Set(bossData);

                    UIFight.mode = UIFight.FightMode.Boss;

                    ActionManager.Instance.State.GetScene("UIFight").GetComponent<UIFight>().Init(data);
                    ActionManager.Instance.State.state = GameCore.Common.StateMachine.GameState.Fight;
                    // This branch clears is_request_wait itself and exits, skipping the shared
                    // tail.
                    ActionManager.is_request_wait = false;
                    yield break;
                }
                else if (response.ContainsKey("reward"))
                {
                    // Each reward field is copied only when its key is present; otherwise
                    // LairReward keeps its own initial value.
                    MiniJSON.JSONObject reward = response.GetObject("reward");
                    GameCore.UI.Fight.UIFight.LairReward data = new GameCore.UI.Fight.UIFight.LairReward();
                    if (reward.ContainsKey("gold"))
                    {
                        data.gold = reward.GetInt("gold");
                    }

                    if (reward.ContainsKey("silver"))
                    {
                        data.silver = reward.GetInt("silver");
                    }

                    if (reward.ContainsKey("expirience"))
                    {
                        data.expirience = reward.GetInt("expirience");
                    }

                    if (reward.ContainsKey("drop_items"))
                    {
                        // The list is created only when drop_items is present. Each entry gets
                        // only the fields its JSON carries.
                        data.dropItems = new List<GameCore.UI.Fight.UIArena.DropItem>();
                        MiniJSON.JSONArray drop_items = reward.GetArray("drop_items");
                        foreach (object chr in drop_items)
                        {
                            MiniJSON.JSONObject element = new MiniJSON.JSONObject(chr);
                            GameCore.UI.Fight.UIArena.DropItem item = new GameCore.UI.Fight.UIArena.DropItem();
                            if (element.ContainsKey("id"))
                            {
                                item.id = element.GetInt("id");
                            }
                            if (element.ContainsKey("type_id"))
                            {
                                item.typeId = element.GetInt("type_id");
                            }
                            if (element.ContainsKey("item_id"))
                            {
                                item.itemId = element.GetInt("item_id");
                            }
                            if (element.ContainsKey("slot_id"))
                            {
                                item.slotId = element.GetInt("slot_id");
                            }
                            if (element.ContainsKey("name"))
                            {
                                item.name = element.GetString("name");
                            }
                            data.dropItems.Add(item);
                        }
                    }

                    // Once "trophy" exists, its five fields are read without key checks. The panel
                    // type is fixed to TrophyLair and state to true.
                    if (reward.ContainsKey("trophy"))
                    {
                        MiniJSON.JSONObject trophy = reward.GetObject("trophy");
                        data.trophy_data = new GameCore.UI.UIReward_v4.PanelData();
                        data.trophy_data.type = GameCore.UI.UIReward_v4.RewardType.TrophyLair;
                        data.trophy_data.trophy_id = trophy.GetInt("id");
                        data.trophy_data.trophy_name = trophy.GetString("name");
                        data.trophy_data.parameters = trophy.GetInt("bonus_stats");
                        data.trophy_data.exp = trophy.GetInt("exp");
                        data.trophy_data.silver = trophy.GetInt("silver");
                        data.trophy_data.state = true;
                    }

                    // The last stale check before ShowReward, since building the reward involves
                    // no waiting.
                    if (Request_number != ActionManager.Request_number)
                    {
                        yield break;
                    }
                             
                    ActionManager.Instance.State.GetScene("UIFight").GetComponent<GameCore.UI.Fight.UIFight>().ShowReward(data);

                    ActionManager.is_request_wait = false;
                    yield break;
                }
                else if (response.ContainsKey("lair_fight"))
                {
                    // Queues a LairFightsAll request and ends here, skipping the shared tail that
                    // clears is_request_wait.
                    ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.LairFightsAll);
                    yield break;
                }
                else if (response.ContainsKey("lair_boss_info"))
                {
                    // The boss-info view does not enter a fight; it only fills the panel and then
                    // falls through to the shared tail.
                    Log.Write("lair_boss_info");
                    MiniJSON.JSONObject lair_boss_info = response.GetObject("lair_boss_info");
                    GameCore.UI.Fight.UIBossInfo.PanelData data = new GameCore.UI.Fight.UIBossInfo.PanelData();

                    data.name = lair_boss_info.GetString("name");
                    data.description = lair_boss_info.GetString("description");
                    data.stat_strength = lair_boss_info.GetInt("strength");
                    data.stat_health = lair_boss_info.GetInt("health");
                    data.stat_defense = lair_boss_info.GetInt("defense");

                    while (!ActionManager.Instance.State.SceneReady("UIFight", Request_number))
                    {
                        yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                    }
                    if (Request_number != ActionManager.Request_number)
                    {
                        yield break;
                    }

                    // No mode or state change here, unlike the lairFight branch.
                    ActionManager.Instance.State.GetScene("UIFight").GetComponent<UIFight>().boss_info.Set(data);
                }
            }
            else if (response != null && url.Contains("getreward") && response.ContainsKey("error"))
            {
                // ошибка награды в логове , прерываем цикл запросов 
                ActionManager.is_need_resend = false;
            }
            else
            {
                // Reached only when response is null: asks ActionManager to send the request
                // again.
                ActionManager.is_need_resend = true;
            }

            // Shared tail for the boss-info path, for replies with none of the known keys, and for
            // the getreward-error and null cases.
            ActionManager.is_request_wait = false;
        }
    }
}

/*
 * Drives travel mode: viewing and choosing a cave direction, the travel fight and the reward.
 * Every sender except SendEnter runs ProcessRequest, which loads the UIFight and UITravelDirection
 * scenes, sends the request, waits for both scenes and drops the reply if
 * ActionManager.Request_number has changed. The keys in the reply then decide the outcome: a
 * direction list, a fight replay, a reward screen, a running-travel wait panel, or a resend flag
 * when none of those keys is present. The direction sent through SendDirection is kept in dir_id
 * for the flash effect and the wait text.
 */
using UnityEngine;
using System.Collections;
using GameCore.UI.Fight;
using GameCore.UI.Travel;
using GameCore.Tools;
using GameCore.Data;
using MiniJSON;
using GameCore.Common;
using GameCore.UI;
using System.Collections.Generic;
using GameCore.UI.Common.Parts;

namespace GameCore.Net
{
	public class TravelRequest : MonoBehaviour
	{
        /// <summary>
        /// Marks which sender started a request; ProcessRequest only branches on Main, to decide
        /// whether a direction list also switches the game state.
        /// </summary>
        enum RequestType
        {
            Main,
            Enter,
            Fight,
            Reward
        }

        /// <summary>
        /// Last direction id sent by SendDirection, -1 before any; read by ShowFlash and the travel
        /// time text, including for replies to later requests.
        /// </summary>
        int dir_id = -1;

        public void SendView()
        {
            // Plain request for the travel state; with no form, a fight in the reply skips the
            // direction flash.
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/travel", null, RequestType.Main));
        }

        public void SendFight()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/travel/fight", null, RequestType.Fight));
            Debug.Log("Go to Travel Fight Request");
        }

        public void SendGetReward()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/travel/getreward", null, RequestType.Reward));
            Debug.Log("Get Trawel Reward request");
        }

        /// <summary>
        /// Sends nothing; it only clears ActionManager.is_request_wait.
        /// </summary>
        public void SendEnter()
        {
            ActionManager.is_request_wait = false;
        }

        /// <summary>
        /// Posts target_id to the same "/api/travel" endpoint as SendView; the non-null form is
        /// what later lets a fight reply play the direction flash first.
        /// </summary>
        public void SendDirection(int id)
        {
            WWWForm form = new WWWForm();

            form.AddField("target_id", id);
            dir_id = id;
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/travel", form, RequestType.Main));

        }

        IEnumerator ProcessRequest(string url, WWWForm form, RequestType RType)
        {
            // Captured before any waiting, so a request started later makes this one drop out at
            // the staleness checks.
            int Request_number = ActionManager.Request_number;

            Debug.Log("RType.Main: " + ((RType == RequestType.Main) == true ? "true" : "false"));
            Debug.Log("RType.Fight: " + ((RType == RequestType.Fight) == true ? "true" : "false"));
            Debug.Log("RType.Reward: " + ((RType == RequestType.Reward) == true ? "true" : "false"));

            // Both scenes are requested up front, and the waits below block on both whatever the
            // reply turns out to be.
            StateMachine.LoadScene("UIFight");
            StateMachine.LoadScene("UITravelDirection");

            JSONWWW www_ = new JSONWWW(url, form);
            while (www_.processing) { yield return 0; }
            MiniJSON.JSONObject response = www_.GetResponse();
            www_.Dispose();

            while (!ActionManager.Instance.State.SceneReady("UIFight", Request_number)) { yield return new WaitForSeconds(StateMachine.V_waitfor_scene); }
            while (!ActionManager.Instance.State.SceneReady("UITravelDirection", Request_number)) { yield return new WaitForSeconds(StateMachine.V_waitfor_scene); }


            // A stale reply stops here without updating the UI or the wait flag.
            if (Request_number != ActionManager.Request_number) yield break;

            if (response != null)
            {               
                // Read before the branches, so the tutorial flag is updated for every non-null,
                // current reply.
                ActionManager.Instance.State.GetSceneComponent<UITravelDirection>().isFirstTimeShown = response.GetBoolean("travel_tutorial");

                // Any of these four keys selects the travel branch. The sub-blocks inside it are
                // independent, so one reply can list directions, run a fight and show a reward;
                // with both a list and a fight, the TravelDirection state is then overwritten by
                // TravelFight.
                if (response.ContainsKey("travel_fight") || response.ContainsKey("travel_reward") || response.ContainsKey("reward") || response.ContainsKey("travel_targets"))
                {
                    UIFight.PanelData data = new UIFight.PanelData(UIFight.FightMode.Travel);
                    data.fight_mode = UIFight.FightMode.Travel;

                    if (response.ContainsKey("daily_chests"))
                    {
                        Player.UpdateChests(response.GetObject("daily_chests"));
                    }
                    if (response.ContainsKey("travel_targets"))
                    {
                        Debug.Log("travel_targets ");

                        MiniJSON.JSONArray travel_targets = response.GetArray("travel_targets");
                        UITravelDirection.PanelData pdata = new UITravelDirection.PanelData();
                        pdata.directions_info = new List<UITravelDirection.TravelDirectionInfo>();

                        foreach (object o in travel_targets)
                        {
                            MiniJSON.JSONObject target = new MiniJSON.JSONObject(o as Dictionary<string, object>);                            
                            UITravelDirection.TravelDirectionInfo tmp_info = new UITravelDirection.TravelDirectionInfo();
                            tmp_info.id = target.GetInt("id");
                            tmp_info.difficult = target.GetInt("difficulty");
                            tmp_info.strength_required = target.GetInt("strength_required");
                            tmp_info.time = target.GetString("time");
                            pdata.directions_info.Add(tmp_info);
                        }

                        while (!ActionManager.Instance.State.SceneReady("UITravelDirection", Request_number))
                        {
                            yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                        }

                        if (Request_number != ActionManager.Request_number) yield break;

                        ActionManager.Instance.State.GetScene("UITravelDirection").GetComponent<UITravelDirection>().Set(pdata);
                        // Only view and direction requests move the state to TravelDirection;
                        // fight and reward requests refresh the list without switching to it.
                        if (RType == RequestType.Main)
                            ActionManager.Instance.State.state = StateMachine.GameState.TravelDirection;
                    }
                    
                    if (response.ContainsKey("travel_fight"))
                    {
                        MiniJSON.JSONObject travelFight = response.GetObject("travel_fight");

                        UIFightTravel.PanelData pdata = new UIFightTravel.PanelData();

                        MiniJSON.JSONObject travel_target = travelFight.GetObject("target");
                        MiniJSON.JSONObject travel_player = travelFight.GetObject("player");

                        pdata.enemy.strength = travel_target.GetInt("strength");
                        pdata.enemy.defense = travel_target.GetInt("defense");
                        pdata.enemy.health = travel_target.GetInt("health");

                        pdata.player.strength = travel_player.GetInt("strength");
                        pdata.player.defense = travel_player.GetInt("defense");
                        pdata.player.health = travel_player.GetInt("health");

        
                        // Each log entry holds the target's and the player's damage, remaining
                        // health and ability for one step.
                        MiniJSON.JSONArray fightLog = travelFight.GetArray("log");

                        bool? fightWin = null;
                        pdata.fightSequence.Clear();
                        foreach (object o in fightLog)
                        {
                            MiniJSON.JSONObject step = new MiniJSON.JSONObject(o);
                            UIFightTravel.FightStep tmp_step = new UIFightTravel.FightStep();

                            MiniJSON.JSONObject target = step.GetObject("target");
                            tmp_step.target.last_damage = target.GetInt("last_damage");
                            tmp_step.target.health_left = target.GetInt("health_left");
                            tmp_step.target.ability = target.GetString("ability");


                            MiniJSON.JSONObject player_ = step.GetObject("player");
                            tmp_step.player.last_damage = player_.GetInt("last_damage");
                            tmp_step.player.health_left = player_.GetInt("health_left");
                            tmp_step.player.ability = player_.GetString("ability");

                            pdata.fightSequence.Add(tmp_step);
                            // Only steps carrying "win" set the result, and a later such step
                            // overwrites an earlier one; if none has it, fightWin stays null and
                            // isWin on UIFightTravel is left unchanged.
                            if (step.ContainsKey("win"))
                            {
                                Debug.Log("1");
                                fightWin = step.GetBoolean("win");
                            }
                        }
                        
                        // The fight id is the id of the same "target" object read for the enemy
                        // stats.
                        MiniJSON.JSONObject targetInfo = travelFight.GetObject("target");
                        pdata.fightId = targetInfo.GetInt("id");

                        Debug.Log(" Fight ID = " + pdata.fightId);
                        
                        MiniJSON.JSONObject playerInfo = travelFight.GetObject("player");
                        
                        // The flash runs only when the direction panel is active and this request
                        // carried a form, that is, came from SendDirection. The coroutine polls
                        // every 0.1 s until the flash stops before loading the fight scene.
                        if (ActionManager.Instance.State.GetSceneComponent<UITravelDirection>().gameObject.activeSelf)
                            if (form != null)
                            {
                                ActionManager.Instance.State.GetSceneComponent<UITravelDirection>().ShowFlash(dir_id);
                                ActionManager.Instance.State.Flash.PlayForward(StateMachine.GameState.TravelFight, false, 0f, Color.black);
                                while (ActionManager.Instance.State.Flash.is_in_play_sv) { yield return new WaitForSeconds(0.1f); }
                            }

                        // isWin is assigned and the state switched before Set(pdata), so the
                        // result and the TravelFight state are already in place when the fight
                        // scene receives the sequence.
                        StateMachine.LoadScene("UIFightTravel");
                        while (!ActionManager.Instance.State.SceneReady("UIFightTravel", Request_number)) { yield return new WaitForSeconds(StateMachine.V_waitfor_scene); }
                        if (fightWin.HasValue)
                            ActionManager.Instance.State.GetSceneComponent<UIFightTravel>().isWin = fightWin.Value;

                        ActionManager.Instance.State.state = StateMachine.GameState.TravelFight;
                        ActionManager.Instance.State.GetSceneComponent<UIFightTravel>().Set(pdata);
                        Debug.Log("Go to Travel Fight");

                    }

                    // The reward block runs after any fight block, so a reply with both loads the
                    // fight scene first and then shows the reward; the "winner" flag becomes the
                    // reward state.
                    if (response.ContainsKey("reward"))
                    {
                        MiniJSON.JSONObject reward = response.GetObject("reward");

                        UIReward_v4.PanelData data_reward = new UIReward_v4.PanelData(reward);

                        data_reward.state = reward.GetBoolean("winner");
       
                        data_reward.type = UIReward_v4.RewardType.Travel;
                      
                        // Switches the background battle music to the travel track before the
                        // reward panel is set.
                        AudioManager.SwitchBackgroundBattleMusic("travel");
                        UIReward_v4.inst.Set(data_reward);

                    }
                }
                else
                    if (response.ContainsKey("travel_in_progress"))
                    {
                        
                        // A travel still running: time_left becomes the travel cooldown, and the
                        // flash plays whenever the direction panel is active, whichever request
                        // started this.
                        MiniJSON.JSONObject travel_in_progress = response.GetObject("travel_in_progress");
                        Debug.Log("Wait 1");

                        if (Request_number != ActionManager.Request_number) yield break;

                        // The text is built from dir_id, so it reflects the direction this
                        // component sent last.
                        string timeRemained = "Ваш герой отправился исследовать одну из пещер. Исследование завершится через " + StringTools.GetTravelDirectionTime(dir_id);
                        Player.cooldownTravel.cooldown = travel_in_progress.GetInt("time_left");

                        if (ActionManager.Instance.State.GetSceneComponent<UITravelDirection>().gameObject.activeSelf)
                        {
                            ActionManager.Instance.State.GetSceneComponent<UITravelDirection>().ShowFlash(dir_id);
                            ActionManager.Instance.State.Flash.PlayForward(StateMachine.GameState.TravelProgress, false, 0f, Color.black);
                            while (ActionManager.Instance.State.Flash.is_in_play_sv) { yield return new WaitForSeconds(0.1f); }
                        }


                        // The TravelProgress state and the wait panel come only after any flash
                        // has finished.
                        ActionManager.Instance.State.state = StateMachine.GameState.TravelProgress;
                        ActionManager.Instance.State.GetSceneComponent<UITravelDirection>().ShowWaitPanel();


                    }
                else
                            ActionManager.is_need_resend = true;


                // Reached for every current, non-null reply, including one with none of the travel
                // keys, for which is_need_resend has just been set. A null reply ends the
                // coroutine without reaching this line.
                ActionManager.is_request_wait = false;
                yield break;


            }
        }
    }
}

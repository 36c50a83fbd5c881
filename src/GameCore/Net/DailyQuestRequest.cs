/*
 * Loads the daily quest log from the server and marks daily quests complete, either normally or by
 * paying silver. All three senders run ProcessRequest. It starts loading the UIDailyQuestsLog
 * scene, sends the request, waits until the scene reports ready for this request number, then
 * turns the quest_log JSON into a UIDailyQuestsLog.PanelData. The RequestType decides whether the
 * panel receives the data through Set or Complete. The shared ActionManager.Request_number
 * snapshot makes the coroutine give up without clearing is_request_wait once a newer request has
 * begun.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using GameCore.Data;
using GameCore.Common;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.QuestLog;
using UnityEngine;
using MiniJSON;

namespace GameCore.Net {
    public class DailyQuestRequest : MonoBehaviour {

        #region public functions
        
        /// <summary>
        /// Sent with no form, and the reply goes to the panel's Set.
        /// </summary>
        public void SendView() {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/task/daily", null, RequestType.Main));
        }

        public void SendComplete(int id) {
            var form = new WWWForm();
            // Posts to the same endpoint as SendView, but tagged Complete so the refreshed log
            // goes to the panel's Complete.
            form.AddField("task_id", id);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/task/daily", form, RequestType.Complete));
        }
        public void SendCompleteSilver(int id)
        {
            var form = new WWWForm();
            // The quest id is posted under both "id" and "task_id", together with silver=1, to the
            // dailySilver endpoint.
            form.AddField("id", id);
            form.AddField("task_id", id);
            form.AddField("silver", 1);
            Debug.LogError("SendCompleteSilver = "+id);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/task/dailySilver", form, RequestType.Complete));
        }

        #endregion
        #region request processing
        /// <summary>
        /// Selects which panel method receives the parsed log.
        /// </summary>
        enum RequestType {
            Main,
            Complete
        }

        IEnumerator ProcessRequest(string url, WWWForm form, RequestType RType) {
            int Request_number = ActionManager.Request_number;
           
            // The scene starts loading before the network call, so both proceed while the
            // coroutine waits.
            StateMachine.LoadScene("UIDailyQuestsLog", true);

            JSONWWW www = new JSONWWW(url, form);
            while (www.processing) { yield return 0; }
            JSONObject response = www.GetResponse();
            www.Dispose();

            
            // Rechecks every StateMachine.V_waitfor_scene seconds. SceneReady is given the request
            // number as well as the scene name.
            while (!ActionManager.Instance.State.SceneReady("UIDailyQuestsLog", Request_number,true))
            yield return new WaitForSeconds(StateMachine.V_waitfor_scene);

            // A newer request has started, so this one stops without touching the panel or the
            // wait flag.
            if (Request_number != ActionManager.Request_number) { yield break; }

            if (response != null) {
                Debug.Log(response);
                if (response.ContainsKey("quest_log")) {
                    var data = response.GetObject("quest_log");
                    var log = new UIDailyQuestsLog.PanelData();
                    var reward = data.GetObject("reward");
                    // The reward block is optional; without it log.reward keeps its default.
                    if (reward != null) {
                        log.reward = new UIDailyQuestsLog.Reward();
                        log.reward.gold = reward.GetInt("gold");
                        log.reward.keys = reward.GetInt("keys");
                        if (reward.ContainsKey("bonus_reward"))
                        {
                            log.reward.bonus = reward.GetString("bonus_reward");
                        }
                    }

                    // These fields are read with plain GetInt, with no presence check or default.
                    log.progress = data.GetInt("completed");
                    log.kToday = data.GetInt("k_today");
                    log.kTomorrow = data.GetInt("k_tomorrow");
                    log.timeLeft = data.GetInt("time");

                    if (data.ContainsKey("quests")) {
                        var quests = data.GetArray("quests");
                        foreach (var i in quests) {
                            // Each array element is expected to be a JSON object dictionary and is
                            // wrapped for typed access.
                            var quest = new JSONObject(i as Dictionary<string, object>);
                            var qi = new UIDailyQuestsLog.QuestInfo();
                            qi.id = quest.GetInt("id");
                            qi.description = quest.GetString("name");
                            qi.current_status = quest.GetInt("progress_current");
                            qi.goal_status = quest.GetInt("progress_max");
                            if (quest.ContainsKey("finished"))
                                qi.isFinished = quest.GetBoolean("finished");
                            if (quest.ContainsKey("reward"))
                                qi.gold = quest.GetInt("reward");
                            if (quest.ContainsKey("reward_keys"))
                                qi.keys = quest.GetString("reward_keys");
                            // A silver price is taken only for unfinished quests. With progress 3
                            // of 5, a price of 50 and 30 silver on hand, silverPrice becomes 0.
                            if (quest.ContainsKey("silverPrice") && qi.goal_status > qi.current_status)
                            {
                                qi.silverPrice = quest.GetInt("silverPrice");
                                if (qi.silverPrice > Player.silver) qi.silverPrice = 0; // запрет покупки за серебро если не достаточно
                            }
                            qi.hint = quest.GetString("hint");
                            log.quests.Add(qi);
                        }
                    }
                    if (Request_number != ActionManager.Request_number) { yield break; }

                    // Main refreshes the panel through Set, and Complete passes the new log to
                    // Complete.
                    if (RType==RequestType.Main)
                    ActionManager.Instance.State.GetScene("UIDailyQuestsLog").GetComponent<UIDailyQuestsLog> ().Set(log);
                    if (RType == RequestType.Complete) 
                        ActionManager.Instance.State.GetScene("UIDailyQuestsLog").GetComponent<UIDailyQuestsLog>().Complete(log);

                    // The game state switches to the quest log only when the reply contained
                    // quest_log.
                    ActionManager.Instance.State.state = StateMachine.GameState.DailyQuestsLog; 
                   
                }
            } else { ActionManager.is_need_resend = true; }
            // Reached after a parsed reply, after a null reply flagged for resend, or after a
            // reply without quest_log, which sets no resend flag.
            ActionManager.is_request_wait = false;
            yield break;
        }
        #endregion

    }

}

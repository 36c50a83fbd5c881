/*
 * Loads the quest log screen, asks the server for the current quest chapter or completes a quest,
 * and passes the parsed result to the UIQuestLog panel. SendView and SendComplete both start the
 * same coroutine, which differs only in the form it posts and the RequestType it carries. The
 * coroutine captures the shared ActionManager.Request_number, waits for the HTTP reply and for the
 * UIQuestLog scene to be ready, and then drops the result if that counter has changed meanwhile.
 * It builds a PanelData from the "quest_log" object. For Main it calls Set on the panel, for
 * Complete it calls Complete, and it clears ActionManager.is_request_wait when done.
 */
using UnityEngine;
using System.Collections;
using GameCore.UI.QuestLog;
using GameCore.Common;
using GameCore.Data;
using I2.Loc;
using MiniJSON;
using GameCore.UI.Tooltip;

namespace GameCore.Net
{
    public class QuestRequest : MonoBehaviour
    {
        /// <summary>
        /// Sends no form, so the endpoint is queried only for the current quest log.
        /// </summary>
        public void SendView()
        {
            StartCoroutine(ProcessRequest( AppplicationData.server_api + "/api/task", null, RequestType.Main));
        }

        /// <summary>
        /// Posts task_id to the same endpoint as SendView; the Complete request type makes the
        /// panel receive the data through Complete instead of Set.
        /// </summary>
        public void SendComplete(int id)
        {
            WWWForm form = new WWWForm();
            form.AddField("task_id", id);
            Debug.Log("========= Complete: " + id);
            StartCoroutine(ProcessRequest( AppplicationData.server_api + "/api/task", form, RequestType.Complete));
        }

        enum RequestType { Main, Complete }

        IEnumerator ProcessRequest(string url, WWWForm form, RequestType RType)
        {
            // Captured before any yield, so the later comparisons can tell whether a newer request
            // began while this one was waiting.
            int Request_number = ActionManager.Request_number;
            // The scene load starts before the HTTP request, so both proceed in parallel during
            // the waits below.
            StateMachine.LoadScene("UIQuestLog", true);

            JSONWWW www = new JSONWWW(url, form);
            // Polls once per frame until the request finishes.
            while (www.processing)
                yield return 0;

            JSONObject response = www.GetResponse();

            // The response is read before Dispose, and only the parsed JSONObject is used
            // afterward.
            www.Dispose();

            // Waits in steps of StateMachine.V_waitfor_scene until the scene reports ready for
            // this request number.
            while (!ActionManager.Instance.State.SceneReady("UIQuestLog", Request_number, true))
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            // A stale request stops here without touching the panel.
            if (Request_number != ActionManager.Request_number)
                yield break;

            if (response != null)
            {
                if (response.ContainsKey("quest_log"))
                {
                    JSONObject log = response.GetObject("quest_log");

                    UIQuestLog.PanelData data = new UIQuestLog.PanelData();

                    // With no "quests" array, the reply is a finished chapter (a "trophy" is
                    // present) or an empty log; this branch ends with its own yield break.
                    if (!log.ContainsKey("quests"))
                    {
                        // Without a trophy there is nothing to show, so only a localized tooltip
                        // appears.
                        if (!log.ContainsKey("trophy"))
                        {
                            Debug.Log("NoQuests");
                            UITooltip.Show(ScriptLocalization.message_noQuests);
                        }

                        else
                        {
                            // Reward, trophy and chapter are each optional here, and a missing
                            // object leaves the matching PanelData fields at their defaults.
                            JSONObject reward = log.GetObject("reward");
                            if (reward != null)
                            {
                                data.reward = new UIQuestLog.Reward();
                                data.reward.gold = reward.GetInt("gold");
                                data.reward.silver = reward.GetInt("silver");
                                data.reward.exp = reward.GetInt("exp");
                            }

                            JSONObject trophy = log.GetObject("trophy");
                            if (trophy != null)
                            {
                                data.trophy_info = new UIQuestLog.TrophyInfo();
                                data.trophy_info.name = trophy.GetString("name");
                                data.trophy_info.id = trophy.GetInt("id");
                                data.trophy_info.bonus_param = trophy.GetInt("bonus_stats");
                                data.trophy_info.bonus_silver = trophy.GetInt("silver");
                                data.trophy_info.bonus_exp = trophy.GetInt("exp");
                                data.trophy_info.bonus_diamond = trophy.GetInt("diamond");
                            }

                            JSONObject chapter = log.GetObject("chapter_info");
                            if (chapter != null)
                            {
                                data.id = chapter.GetInt("id");
                                data.number = chapter.GetInt("number");
                                data.name = chapter.GetString("name");
                                data.description = chapter.GetString("description");

                                data.progress_current = chapter.GetInt("progress_current");
                                data.progress_max = chapter.GetInt("progress_max");
                            }

                            // In this branch data.quests has not been assigned yet, so a Main
                            // request always queues a QuestComplete action for the chapter id, and
                            // only a Complete request reaches the panel.
                            if (RType == RequestType.Main && data.quests == null)
                            {
                                ActionManager.RequestClass_add(ActionManager.RequestTypes.QuestComplete, data.id);
                            }
                            else
                            {
                                ActionManager.Instance.State.state = StateMachine.GameState.QuestLog;
                                if (RType == RequestType.Main)
                                    ActionManager.Instance.State.GetScene("UIQuestLog").GetComponent<UIQuestLog>().Set(data);
                                if (RType == RequestType.Complete)
                                    ActionManager.Instance.State.GetScene("UIQuestLog").GetComponent<UIQuestLog>().Complete(data);
                            }
                        }

                        // Clears the wait flag here because the yield break skips the common clear
                        // at the end.
                        ActionManager.is_request_wait = false;
                        yield break;
                    }

                    // From here the log holds an active quest list together with its chapter,
                    // reward and trophy.
                    JSONArray quests = log.GetArray("quests");

                    JSONObject chapterf = log.GetObject("chapter_info");

                    JSONObject rewardf = log.GetObject("reward");
                    JSONObject trophyf = log.GetObject("trophy");


                    if (rewardf != null)
                    {
                        data.reward = new UIQuestLog.Reward();
                        data.reward.gold = rewardf.GetInt("gold");
                        data.reward.silver = rewardf.GetInt("silver");
                        data.reward.exp = rewardf.GetInt("exp");
                    }

                    if (trophyf != null)
                    {
                        data.trophy_info = new UIQuestLog.TrophyInfo();
                        data.trophy_info.name = trophyf.GetString("name");
                        data.trophy_info.id = trophyf.GetInt("id");
                        data.trophy_info.bonus_param = trophyf.GetInt("bonus_stats");
                        data.trophy_info.bonus_silver = trophyf.GetInt("silver");
                        data.trophy_info.bonus_exp = trophyf.GetInt("exp");
                        data.trophy_info.bonus_diamond = trophyf.GetInt("diamond");
                    }


                    // The list is created even when "quests" parses to null, so the panel receives
                    // an empty list instead of null.
                    data.quests = new System.Collections.Generic.List<UIQuestLog.QuestInfo>();
                    if (quests != null)
                        foreach (object elem in quests)
                        {
                            // Each array element is wrapped as a JSONObject so the typed getters
                            // can read its keys.
                            JSONObject dt = new JSONObject(elem as System.Collections.Generic.Dictionary<string, object>);
                            UIQuestLog.QuestInfo quest = new UIQuestLog.QuestInfo();

                            quest.id = dt.GetInt("id");
                            // The quest's "name" field fills the description shown in the log.
                            quest.description = dt.GetString("name");
                            quest.current_status = dt.GetInt("progress_current");
                            quest.goal_status = dt.GetInt("progress_max");
                            quest.type_id = dt.GetInt("type_id");

                            quest.hint = dt.GetString("hint");

                            quest.reward_gold = dt.GetInt("gold");
                            quest.reward_exp = dt.GetInt("exp");
                            quest.reward_silver = dt.GetInt("silver");

                            data.quests.Add(quest);
                        }

                    // Chapter

                    data.id = chapterf.GetInt("id");
                    // Unlike the trophy branch, chapter_info is read here without a null check.
                    data.number = chapterf.GetInt("number");
                    data.name = chapterf.GetString("name");
                    data.description = chapterf.GetString("description");

                    data.progress_current = chapterf.GetInt("progress_current");
                    data.progress_max = chapterf.GetInt("progress_max");

                    // Checks the request number again before updating the panel.
                    if (Request_number != ActionManager.Request_number)
                        yield break;

                    if (RType == RequestType.Main)
                        ActionManager.Instance.State.GetScene("UIQuestLog").GetComponent<UIQuestLog>().Set(data);
                    if (RType == RequestType.Complete)
                        ActionManager.Instance.State.GetScene("UIQuestLog").GetComponent<UIQuestLog>().Complete(data);
                    // Here the game state changes after the panel is filled, while the trophy
                    // branch sets it before.
                    ActionManager.Instance.State.state = StateMachine.GameState.QuestLog;
                    Debug.Log("============= QUESTS 2");
                }

            }
            else
            {
                // A null response means the request failed, so the flag asks ActionManager to send
                // it again.
                ActionManager.is_need_resend = true;
            }
            // Runs after both a handled response and a null one, releasing the shared request
            // wait.
            ActionManager.is_request_wait = false;

        }
    }
}

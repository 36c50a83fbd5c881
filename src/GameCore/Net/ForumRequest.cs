/*
 * Sends forum requests to the game server and turns each JSON reply into panel data for the
 * UIForum scene. Every public Send method builds a URL under AppplicationData.server_api,
 * sometimes with a WWWForm, and starts ProcessRequest with a RequestType. That RequestType picks
 * the parser for the reply and the UIForum method that receives it. ProcessRequest starts loading
 * the UIForum scene before the download, then waits for both the reply and the scene, and compares
 * ActionManager.Request_number at several points so it can exit when that number has changed.
 * Main, ShowForum and ShowThread requests are remembered in lastUrl and lastRt so SendLastTopic
 * can replay them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.Forum;
using GameCore.Data;
using MiniJSON;



namespace GameCore.Net{
    public class ForumRequest : MonoBehaviour {

        /// <summary>
        /// URL of the most recent Main, ShowForum or ShowThread request. ProcessRequest writes it
        /// before the download starts, so it is set even when that request later fails or is
        /// dropped.
        /// </summary>
        private string lastUrl;
        /// <summary>
        /// Request type paired with lastUrl; the two are only ever written together, in the same
        /// block of ProcessRequest.
        /// </summary>
        private RequestType lastRt;

        public ForumRequest() {
        }
        /// <summary>
        /// Requests the top-level forum list. It is parsed as Main, which builds one entry per
        /// sub-forum, and it is recorded for SendLastTopic.
        /// </summary>
        public void SendForum() {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum", null, RequestType.Main));
        }




        /// <summary>
        /// Same Main request as SendForum, with idClan appended as the clan_id query parameter; the
        /// reply's forum.clan_id is copied into the panel data.
        /// </summary>
        public void SendForumClan(int idClan)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum?clan_id=" + idClan, null, RequestType.Main));
        }



        /// <summary>
        /// Opens a forum. ShowForum replaces the whole forum panel through Set_ForumShow and is
        /// recorded in lastUrl.
        /// </summary>
        public void SendForumShow(int id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/getForum?id=" + id, null, RequestType.ShowForum));
        }


        /// <summary>
        /// Loads a further page of a forum. Forum_load appends each thread to the open panel as it
        /// is parsed instead of replacing the panel, and its URL is not recorded in lastUrl.
        /// </summary>
        public void SendForumShow_additional(int id, int page, int count)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/getForum?id=" + id + "&page=" + page + "&page_count=" + count, null, RequestType.Forum_load));
        }

        /// <summary>
        /// Creates a thread without a poll. Thread_add_new shows the returned thread_data as a full
        /// thread view and plays the send sound when the reply has success.
        /// </summary>
        public void SendForumNewThread(string name, string message, int id)
        {
            WWWForm form = new WWWForm();
            form.AddField("thread_name", name);
            form.AddField("thread_text", message);
            form.AddField("forum_id", id);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/createThread", form, RequestType.Thread_add_new));
        }

        /// <summary>
        /// Creates a thread with a poll. It posts vote=true and the options as vote1, vote2 and so
        /// on, numbered from 1.
        /// </summary>
        public void SendForumNewThread(string name, string message, string[] votes, int id)
        {
            WWWForm form = new WWWForm();
            form.AddField("thread_name", name);
            form.AddField("thread_text", message);
            form.AddField("forum_id", id);
            form.AddField("vote", "true");
            // Field suffix, starting at 1 and advanced only when a field is added. For
            // {"Yes","No"} the form gets vote1=Yes and vote2=No; with a single option the length
            // test below fails and no option field is sent.
            int i = 1;
            for(int j=0; j < votes.Length;j++)
            {
                if (votes.Length > 1)
                {
                    form.AddField("vote" + i, votes[j]);
                    i++;
                }


            }
            
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/createThread", form, RequestType.Thread_add_new));
        }







        



        /// <summary>
        /// Opens a thread. ShowThread replaces the thread panel through Set_ThreadShow, sets the
        /// Forum state and is recorded in lastUrl for SendLastTopic.
        /// </summary>
        public void SendThreadShow(int id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/getThread?id=" + id, null, RequestType.ShowThread));
        }


        /// <summary>
        /// Loads another page of messages. Thread_load appends each parsed message with
        /// Set_additional_messages and then calls Set_messages_max with false.
        /// </summary>
        public void SendThreadShow_additional(int id, int page, int count)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/getThread?id=" + id + "&page=" + page + "&page_count=" + count, null, RequestType.Thread_load));
        }

        /// <summary>
        /// Posts a reply to thread id. The returned thread_data is appended like a page load,
        /// Set_messages_max receives true, and the send sound plays when the reply has success.
        /// </summary>
        public void SendThreadNewMessage(string message, int id)
        {
            WWWForm form = new WWWForm();
            Debug.LogError("message = " + message);
            form.AddField("message_text", message);
            form.AddField("thread_id", id);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/createMessage", form, RequestType.Message_add_new));
        }




        /// <summary>
        /// Votes in a thread's poll. Voting appends the returned messages and then passes the
        /// parsed thread data, whose first message carries the poll counts, to Set_voting.
        /// </summary>
        public void SendForumVoting(int vote_thread_id, int vote_forum_id, int vote)
        {
            WWWForm form = new WWWForm();
            form.AddField("vote_thread_id", vote_thread_id);
            form.AddField("vote_forum_id", vote_forum_id);
            form.AddField("vote", vote);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/vote", form, RequestType.Voting));
        }







        /// <summary>
        /// Marks a forum as read. Check_all only looks for success in the reply and then calls
        /// UIForum.CheckedAll; nothing else is parsed.
        /// </summary>
        public void SendForumCheckAll(int forum_id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/readForum?id=" + forum_id, null, RequestType.Check_all));
        }






        /// <summary>
        /// Picks the close or open endpoint by the flag. SendThreadPick and SendThreadProtect below
        /// follow the same pattern and share ThreadControl, which re-reads the returned thread_data
        /// and, on success, redraws the thread buttons.
        /// </summary>
        public void SendThreadClose(int thread_id, bool Is_close)
        {
            if (Is_close)
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/closeThread?id=" + thread_id, null, RequestType.ThreadControl));
            else
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/openThread?id=" + thread_id, null, RequestType.ThreadControl));
        }

        /// <summary>
        /// Uses attachThread or detachThread by the flag. The reply's attached flag feeds
        /// Is_attached, and can_attach/can_detach feed Can_attach.
        /// </summary>
        public void SendThreadPick(int thread_id, bool Is_pick)
        {
            if (Is_pick)
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/attachThread?id=" + thread_id, null, RequestType.ThreadControl));
            else
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/detachThread?id=" + thread_id, null, RequestType.ThreadControl));
        }

        /// <summary>
        /// Uses saveThread or unsaveThread by the flag. The reply's saved flag feeds Is_saved, and
        /// can_save/can_unsave feed Can_protect.
        /// </summary>
        public void SendThreadProtect(int thread_id, bool Is_protect)
        {
            if (Is_protect)
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/saveThread?id=" + thread_id, null, RequestType.ThreadControl));
            else
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/unsaveThread?id=" + thread_id, null, RequestType.ThreadControl));
        }







        /// <summary>
        /// Handles the reply as ShowForum, so a reply with forum_data redraws the forum panel.
        /// Because it is a ShowForum request, this URL is also stored in lastUrl.
        /// </summary>
        public void SendThreadDelete(int thread_id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/deleteThread?id=" + thread_id, null, RequestType.ShowForum));
        }

        /// <summary>
        /// Fetches a thread for editing. EditThread reads the thread id and name, plus the id and
        /// text of first_message when present, and opens the editor through
        /// UIForum.inst.Activate_Edit_Thread.
        /// </summary>
        public void SendThreadEdit(int thread_id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/editThread?id=" + thread_id, null, RequestType.EditThread));
        }


        /// <summary>
        /// Saves an edited title and first message. message_id is posted as first_message_id, the
        /// id that EditThread reads from first_message.
        /// </summary>
        public void SendThreadEditUpdate(int thread_id, int message_id, string thread_name, string text)
        {
            WWWForm form = new WWWForm();
            form.AddField("thread_id", thread_id);
            form.AddField("thread_name", thread_name);
            form.AddField("first_message_id", message_id);
            form.AddField("thread_text", text);
            // When the reply has success, ProcessRequest switches the type to ShowThread, so the
            // returned thread is drawn as a full thread view.
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/updateThread", form, RequestType.EditThreadUpdate));
        }





        /// <summary>
        /// Opens a forum with notified=1 in the query and parses the reply as ShowForum.
        /// SendTopicNews does the same for a thread through ShowThread.
        /// </summary>
        public void SendForumNews(int id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/getForum?notified=1&id=" + id, null, RequestType.ShowForum));
        }
        public void SendTopicNews(int id)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/forum/getThread?notified=1&id=" + id, null,RequestType.ShowThread));
        }


        
        private void ErrorBlock(JSONObject error) {

            Debug.Log(error.GetString("description") );
        }
        /// <summary>
        /// Повторить Последний Запрос.
        /// </summary>
        public void SendLastTopic()
        {
            // Replays lastUrl without a form and parses it as the type recorded in lastRt.
            // lastUrl is null until a Main, ShowForum or ShowThread request has started.
            StartCoroutine(ProcessRequest(lastUrl, null, lastRt));
        }


        
        /// <summary>
        /// Picks the parsing branch in ProcessRequest and the UIForum call that receives the
        /// result. ShowForum and Forum_load share one parser, and six types share the thread_data
        /// parser.
        /// </summary>
        enum RequestType
        {
            Main = 0,
            ShowForum = 1,
            ShowThread = 2,
            Forum_load=3,
            Thread_load=4,
            Thread_add_new=5,
            Message_add_new=6,
            Voting=7,
            Check_all=8,
            ThreadControl = 9,
            DeleteThread=10,
            EditThread=11,
            EditThreadUpdate=12
        }
        /// <summary>
        /// Runs one request end to end: record the route, start the scene load, download, wait for
        /// the scene, then parse by RType. Request_number is captured at the start and compared
        /// after each wait; when ActionManager.Request_number has changed, the coroutine exits
        /// without touching the UI.
        /// </summary>
        private IEnumerator ProcessRequest(string url, WWWForm form, RequestType RType)
        {
            #region запись последнего роута
            if (RType == RequestType.Main || RType == RequestType.ShowForum || RType == RequestType.ShowThread)
            {
                lastUrl = url;
                lastRt = RType;
            }
            #endregion

            int Request_number = ActionManager.Request_number;
            // The scene load starts before the download so the two overlap. The wait loop after
            // the download needs both to be done.
            StateMachine.LoadScene("UIForum"); // начинаем загрузку сцены

            JSONWWW www = new JSONWWW(url, form);
            while (www.processing)
            {
                yield return 0;
            }
            // The response is read before Dispose, which releases the request object.
            JSONObject response = www.GetResponse();
            www.Dispose();
            //wait for scene
            while (!ActionManager.Instance.State.SceneReady("UIForum", Request_number))
            {
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            }
            // Stale exit after the first wait. It returns without clearing is_request_wait.
            if (Request_number != ActionManager.Request_number)
            {
                yield break;
            }

            // A null response means nothing to parse. The code flags a resend and releases the
            // request lock before returning.
            if (response == null)
            {
                ActionManager.is_need_resend = true;// если не пришел ответ, то нужно повторить запрос
                ActionManager.is_request_wait = false; // последовательные запросы разрешаем
                yield break;
            }


            // An edit is shown as a thread view only when the server reports success. Otherwise
            // RType stays EditThreadUpdate, no branch below matches it, and nothing is drawn.
            if(RType == RequestType.EditThreadUpdate)
            {
                if (response.ContainsKey("success"))
                {
                    RType = RequestType.ShowThread;
                }
            }





            if(RType == RequestType.EditThread)
            {
                if (response.ContainsKey("thread_data"))
                {
                    // message_id and message are only filled when thread_data has first_message.
                    UIForum.PanelDataEditThread panelDataEditThread = new UIForum.PanelDataEditThread();

                    JSONObject edit_thread = response.GetObject("thread_data");
                    panelDataEditThread.thread_id = edit_thread.GetInt("id");
                    panelDataEditThread.thread_name = edit_thread.GetString("name");
                    if (edit_thread.ContainsKey("first_message"))
                    {
                        JSONObject messageEdit = edit_thread.GetObject("first_message");
                        panelDataEditThread.message_id = messageEdit.GetInt("id");
                        panelDataEditThread.message = messageEdit.GetString("text");
                    }
                    UIForum.inst.Activate_Edit_Thread(panelDataEditThread);
                }

            }
            
            
            
            
            
            
            // Main builds one entry per sub-forum with is_forum set and a 1-based index.
            // data.threads stays unassigned when forums is missing.
            if(RType == RequestType.Main)
            {

                if (response.ContainsKey("forum")) // ошибки быть не должно
                {
                    UIForum.PanelData data = new UIForum.PanelData();
                    


                    JSONObject forum = response.GetObject("forum");
                    data.clan_id = forum.GetInt("clan_id");

                    if (forum.ContainsKey("forums"))
                    {
                        JSONArray forums = forum.GetArray("forums");
                        data.threads = new List<UIForum.PanelData_Element_threads>();
                        int index = 1;
                        foreach (object x in forums)
                        {
                            JSONObject item = new JSONObject(x);
                            UIForum.PanelData_Element_threads element = new UIForum.PanelData_Element_threads();
                            element.index = index;
                            element.id = item.GetInt("id");
                            element.name = item.GetString("name");
                            element.is_forum = true;
                            data.threads.Add(element);
                            index++;
                        }
                    }

                    #region загрузка сцены и отрисовка данных
                    while (!ActionManager.Instance.State.SceneReady("UIForum", Request_number))
                    {
                        yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                    }
                    if (Request_number != ActionManager.Request_number)
                    {
                        yield break;
                    }
                    // Set replaces the panel contents, and only after that is the game state
                    // switched to Forum.
                    ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().Set(data);

                    ActionManager.Instance.State.state = StateMachine.GameState.Forum;

                    #endregion
                }
            }











            //Show forum
            if(RType == RequestType.ShowForum || RType == RequestType.Forum_load)
            {
                if (response.ContainsKey("forum_data")) // ошибки быть не должно
                {
                    UIForum.PanelData_ForumShow data = new UIForum.PanelData_ForumShow();

                    JSONObject forum_data = response.GetObject("forum_data");
                    // The denied text is passed to UpdateBanMessgae at once, for both ShowForum
                    // and Forum_load.
                    data.Denied_message = forum_data.GetString("denied_descript");
                    ActionManager.Instance.State.GetSceneComponent<UIForum>().UpdateBanMessgae(data.Denied_message);

                    data.name= forum_data.GetString("name");

                    data.page_size = forum_data.GetInt("page_size");
                    data.thread_count = forum_data.GetInt("thread_count");
                    data.can_create = forum_data.GetBoolean("can_create");
                    data.id = forum_data.GetInt("id");

                    // parent_id is only assigned when the key is present.
                    if (forum_data.ContainsKey("parent_id"))
                    {
                        data.parent_id = forum_data.GetInt("parent_id");
                    }

                    data.threads = new List<UIForum.PanelData_Element_threads>();
                    // Numbering continues across pages. With page 3 and page_size 20 this gives
                    // 1+2*20=41, so the first entry on that page is numbered 41. Sub-forums and
                    // threads share this counter, sub-forums first.
                    int index = 1+(forum_data.GetInt("page")-1)*data.page_size;


                    #region сборка форумов
                    // Sub-forum entries are only added to data. In Forum_load they are not sent to
                    // the panel one by one as threads are.
                    if (forum_data.ContainsKey("forums"))
                    {
                        JSONArray forums_forum = forum_data.GetArray("forums");
                        
                        foreach (object x in forums_forum)
                        {
                            JSONObject item = new JSONObject(x);
                            UIForum.PanelData_Element_threads element = new UIForum.PanelData_Element_threads();
                            element.index = index;
                            element.id = item.GetInt("id");
                            element.name = item.GetString("name");
                            element.is_forum = true;
                            data.threads.Add(element);
                            index++;
                           
                        }
                    }
                    #endregion

                    #region сборка тем
                    if (forum_data.ContainsKey("threads"))
                    {
                        JSONArray threads = forum_data.GetArray("threads");
                        


                        foreach (object x in threads)
                        {

                            JSONObject item = new JSONObject(x);
                            UIForum.PanelData_Element_threads element = new UIForum.PanelData_Element_threads();
                            element.index = index;
                            element.id = item.GetInt("id");
                            element.name = item.GetString("name");

                            // Each optional flag is read only when its key is present, so a
                            // missing key leaves the element's default.
                            if (item.ContainsKey("closed"))
                            {
                                element.closed = item.GetBoolean("closed");
                            }
                            if (item.ContainsKey("read"))
                            {
                                element.read = item.GetBoolean("read");
                            }
                            if (item.ContainsKey("attached"))
                            {
                                element.attached = item.GetBoolean("attached");
                            }

                            data.threads.Add(element);


                            // Forum_load pushes each thread to the open panel as soon as it is
                            // parsed and checks Request_number before each push. ShowForum instead
                            // sends the whole list at once after the wait below.
                            if (RType != RequestType.ShowForum)
                            {
                                if (Request_number != ActionManager.Request_number)
                                {
                                    yield break;
                                }
                                ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().Set_additional_threads(element);
                            }


                            

                            index++;
                        }

                    }
                    #endregion

                    if (RType == RequestType.ShowForum)
                    {
                    
                        #region загрузка сцены и отрисовка данных
                        while (!ActionManager.Instance.State.SceneReady("UIForum", Request_number))
                        {
                            yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                        }
                        if (Request_number != ActionManager.Request_number)
                        {
                            yield break;
                        }
                        ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().Set_ForumShow(data);
                        ActionManager.Instance.State.state = StateMachine.GameState.Forum;

                        #endregion

                    }
                    else
                    {
                        #region загрузка сцены и отрисовка данных
                        while (!ActionManager.Instance.State.SceneReady("UIForum", Request_number))
                        {
                            yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                        }
                        if (Request_number != ActionManager.Request_number)
                        {
                            yield break;
                        }
                        // For a page load the rows are already in the panel from the loop above,
                        // so only the total thread count is updated.
                        ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().Set_threads_max(data.thread_count, false);
                        #endregion
                    }

                }
            }
            #region********************************************************************************

            // All six types get a full thread_data object in the reply and share this parser. They
            // differ only in how the result reaches the panel afterwards.
            if (RType == RequestType.ShowThread || RType == RequestType.Thread_load
                || RType == RequestType.Message_add_new || RType==RequestType.Thread_add_new || RType==RequestType.Voting || RType==RequestType.ThreadControl)
            {
                if (response.ContainsKey("thread_data")) // ошибки быть не должно
                {
                    UIForum.PanelData_ThreadShow data = new UIForum.PanelData_ThreadShow();

                    JSONObject thread_data = response.GetObject("thread_data");

                    data.name = thread_data.GetString("name");

                    data.page_size = thread_data.GetInt("page_size");
                    data.message_count = thread_data.GetInt("message_count");
                    data.count_read = thread_data.GetInt("count_read");
                    data.page = thread_data.GetInt("page");
                    data.id = thread_data.GetInt("id");
                    // As with forums, the denied text goes to UpdateBanMessgae straight away.
                    data.denied_msg = thread_data.GetString("denied_descript");
                    ActionManager.Instance.State.GetSceneComponent<UIForum>().UpdateBanMessgae(data.denied_msg);
                  

                    if (thread_data.ContainsKey("parent_id"))
                    {
                        data.parent_id = thread_data.GetInt("parent_id");
                    }

                    // The closer's name and id are read only when closed is present and closer is
                    // given.
                    if(thread_data.ContainsKey("closed"))
                    {
                        data.Is_closed = thread_data.GetBoolean("closed");

                        if(thread_data.ContainsKey("closer"))
                        {
                            JSONObject closer = thread_data.GetObject("closer");
                            data.closer_name = closer.GetString("name");
                            data.closer_id = closer.GetInt("id");

                        }

                    }

                    if(thread_data.ContainsKey("attached"))
                    {
                        data.Is_attached = thread_data.GetBoolean("attached");
                        
                    }
                    if (thread_data.ContainsKey("saved"))
                    {
                        data.Is_saved = thread_data.GetBoolean("saved");

                    }

                    if (thread_data.ContainsKey("can_edit"))
                    {
                        data.Can_edit = thread_data.GetBoolean("can_edit");

                    }

                    if (thread_data.ContainsKey("can_create_comment"))
                    {
                        data.Can_write = thread_data.GetBoolean("can_create_comment");

                    }


                    if (thread_data.ContainsKey("can_delete"))
                    {
                        data.Can_delete = thread_data.GetBoolean("can_delete");

                    }

                    if (thread_data.ContainsKey("can_close"))
                    {
                        data.Can_close = thread_data.GetBoolean("can_close");

                    }

                    // can_close and can_open both write Can_close. When both keys are present, the
                    // can_open value is the one kept.
                    if (thread_data.ContainsKey("can_open"))
                    {
                        data.Can_close = thread_data.GetBoolean("can_open");

                    }

                    if (thread_data.ContainsKey("can_attach"))
                    {
                        data.Can_attach = thread_data.GetBoolean("can_attach");

                    }

                    // Same pairing as above: when both keys are present, can_detach overrides
                    // can_attach in Can_attach.
                    if (thread_data.ContainsKey("can_detach"))
                    {
                        data.Can_attach = thread_data.GetBoolean("can_detach");

                    }
                    if (thread_data.ContainsKey("can_save"))
                    {
                        data.Can_protect = thread_data.GetBoolean("can_save");

                    }

                    // can_unsave, when present, overrides can_save in Can_protect.
                    if (thread_data.ContainsKey("can_unsave"))
                    {
                        data.Can_protect = thread_data.GetBoolean("can_unsave");

                    }


                    // Same paging formula as for forums. For example, page 2 with page_size 10
                    // numbers the first message 11.
                    int index = 1 + (thread_data.GetInt("page") -1)*data.page_size;

                    #region сборка сообщений
                    // data.messages is only created when messages is present.
                    if (thread_data.ContainsKey("messages"))
                    {
                        JSONArray messages = thread_data.GetArray("messages");
                        data.messages = new List<UIForum.PanelData_Element_messages>();


                        foreach (object x in messages)
                        {

                            JSONObject item = new JSONObject(x);
                            UIForum.PanelData_Element_messages element = new UIForum.PanelData_Element_messages();


                            element.index = index;
                            element.id = item.GetInt("id");
                            element.player_id = item.GetInt("player_id");
                            element.player_name = item.GetString("player_name");
                            element.post_date = item.GetString("post_date");
                            element.avatar_string = item.GetString("img");
                            
                            if (item.ContainsKey("text"))
                            {
                                element.text = item.GetString("text");
                            }
                            if (item.ContainsKey("admin_post_controls"))
                            {
                                element.admin_post_controls = item.GetBoolean("admin_post_controls");
                            }
                            if (item.ContainsKey("bbcodes"))
                            {
                                element.IsBBcodes = item.GetBoolean("bbcodes");
                            }
                            // deleted defaults to false through DefGetBool, unlike the
                            // neighbouring optional fields, which are left untouched when their
                            // key is absent.
                            element.Is_deleted = item.DefGetBool("deleted", false);
                            if (item.ContainsKey("gender"))
                            {
                                element.gender = item.GetInt("gender");
                            }
                            if (item.ContainsKey("online"))
                            {
                                element.online = item.GetBoolean("online");
                            }
                            if (item.ContainsKey("msg_for_me"))
                            {
                                element.msg_for_me = item.GetBoolean("msg_for_me");
                            }
                            if (item.ContainsKey("msg_from_moder"))
                            {
                                element.msg_from_moder = item.GetBoolean("msg_from_moder");
                            }




                            #region Вопросы
                            // Poll fields live on thread_data but are attached only to the element
                            // numbered 1, the first message of page 1. On later pages numbering
                            // starts above 1 whenever page_size is positive, so those messages
                            // carry no poll data.
                            if (element.index == 1)
                            {

                                if (thread_data.ContainsKey("vote"))
                                {
                                    element.vote = thread_data.GetBoolean("vote");
                                }
                                if (thread_data.ContainsKey("vote_closed"))
                                {
                                    element.vote_closed = thread_data.GetBoolean("vote_closed");
                                }

                                if (thread_data.ContainsKey("voted"))
                                {
                                    element.voted = thread_data.GetBoolean("voted");
                                }

                                // Counts are read only when vote is true and vote_data is present;
                                // total_votes is optional.
                                if (element.vote)
                                {
                                    if(thread_data.ContainsKey("vote_data"))
                                    {
                                        if (thread_data.ContainsKey("total_votes"))
                                        {
                                            element.total_votes = thread_data.GetInt("total_votes");
                                        }
                                        JSONArray vote = thread_data.GetArray("vote_data");
                                        int i = 0;
                                        foreach (object y in vote)
                                        {
                                            // At most five options are copied, into slots 0 to 4
                                            // of vote_name and vote_votes; any further entries in
                                            // vote_data are ignored.
                                            if (i >= 5)
                                            {
                                                break;
                                            }

                                            JSONObject vot = new JSONObject(y);
                                            element.vote_name[i] = vot.GetString("name");
                                            element.vote_votes[i] = vot.GetInt("votes");
                                            
                                            i++;
                                        }

                                    }


                                }

                            }














                            #endregion

                            data.messages.Add(element);
                            index++;
                        }

                    }
                    #endregion


                    #region загрузка сцены и отрисовка данных
                    while (!ActionManager.Instance.State.SceneReady("UIForum", Request_number))
                    {
                        yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                    }
                    if (Request_number != ActionManager.Request_number)
                    {
                        yield break;
                    }
                    // ShowThread and Thread_add_new replace the thread panel and set the Forum
                    // state. Thread_load, Message_add_new, Voting and ThreadControl append each
                    // message with Set_additional_messages and then update the message total.
                    if (RType == RequestType.ShowThread || RType == RequestType.Thread_add_new)
                    {
                        ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().Set_ThreadShow(data);
                        ActionManager.Instance.State.state = StateMachine.GameState.Forum;
                    }
                    else
                    {
                        foreach (UIForum.PanelData_Element_messages element in data.messages)
                        {
                            ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().Set_additional_messages(element);
                        }
                        // Only a newly posted message passes true to Set_messages_max; every other
                        // appending type passes false.
                        if (RType == RequestType.Message_add_new)
                        {
                            ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().Set_messages_max(data.message_count, true);
                        }
                        else
                        {
                            ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().Set_messages_max(data.message_count, false);
                        }

                        if (RType == RequestType.Voting)
                        {
                            ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().Set_voting(data);
                        }
                    }

                    // ThreadControl goes through the append path above first. Then, on success, it
                    // redraws the thread buttons from the same parsed data.
                    if(RType == RequestType.ThreadControl)
                    {
                        if (response.ContainsKey("success"))
                        {
                            
                            Debug.Log("Thread Control seted");
                            ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().SetThreadButtons(data);
                        }
                    }

                    #endregion
                    

                    // The send sound plays only when a new message or thread reply carries
                    // success.
                    if(RType == RequestType.Message_add_new || RType == RequestType.Thread_add_new)
                    {
                        if(response.ContainsKey("success"))
                        {
                            
                            Debug.Log("Добавлено новое сообщение");
                            AudioManager.PlaySound(AudioManager.SoundList.MessageSend);
                           
                            
                        }
                    }





                }// response contains thread data
            }

            // Check_all has no data to parse; success alone triggers CheckedAll.
            if (RType == RequestType.Check_all)
            {
                if (response.ContainsKey("success"))
                {
                    ActionManager.Instance.State.GetScene("UIForum").GetComponent<UIForum>().CheckedAll();
                }
                
            }


            #endregion

            // Reached by every path that does not return early. The stale Request_number exits
            // above return without clearing is_request_wait, while the null-response exit clears
            // it itself.
            ActionManager.is_request_wait = false; // последовательные запросы разрешаем
        }
    }
}

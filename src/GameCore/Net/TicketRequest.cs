/*
 * Sends the support-ticket API calls and feeds the results into the UITickets scene. Each public
 * method builds a URL under AppplicationData.server_api, adding a page or id query and a WWWForm
 * body when there is something to post. When a method rejects its input it sends nothing, and the
 * two posting methods then clear ActionManager.is_request_wait instead. Every request goes through
 * the ProcessRequest coroutine, which loads UITickets while the call runs and drops the reply if
 * ActionManager.Request_number has moved on. It then fills either the ticket list or one ticket's
 * comment thread, and both paths set the game state to Ticket.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

using GameCore.Data;
using GameCore.UI.Tickets;
using GameCore.UI.Common.Parts;
using GameCore.Common;
using GameCore.UI;
using GameCore.Tools;

namespace GameCore.Net
{
	public class TicketRequest : MonoBehaviour
	{
        /// <summary>
        /// Page 0 means the first page, so the query is left off: SendTicket(0) requests
        /// "/api/ticket" and SendTicket(3) requests "/api/ticket?page=3". The reply is expected to
        /// carry a "tickets" object.
        /// </summary>
        public void SendTicket(int page)
        {
            if (page == 0)
            {
                StartCoroutine( ProcessRequest(AppplicationData.server_api + "/api/ticket", null));
            }
            else
            {
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/ticket?page=" + page, null));
            }
        }
        /// <summary>
        /// Posts a new ticket whose text goes in the "comment" form field. An empty comment sends
        /// nothing and only clears ActionManager.is_request_wait, which ProcessRequest would
        /// otherwise clear at its end.
        /// </summary>
        public void SendTicketSend(string comment)
        {
            if (comment != System.String.Empty)
            {
                WWWForm form = new WWWForm();
                form.AddField("comment", comment);
                Debug.LogError("Comment - " + comment);
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/ticket", form));
            }
            else
            {
                ActionManager.is_request_wait = false;
            }
        }

        /// <summary>
        /// Posts a reply to ticket id, with the creator id as a second form field and the id in the
        /// query; for example, id 12 posts to "/api/ticket/ticket?id=12". An empty comment, a null
        /// creator_id or an id of 0 each skip the request and only clear the wait flag.
        /// </summary>
        public void SendTicketSendComment(int id, string comment, string creator_id)
        {
            if (comment != System.String.Empty && creator_id != null && id != 0)
            {
                WWWForm form = new WWWForm();
                form.AddField("comment", comment);
                form.AddField("creator_id", creator_id);
                Debug.LogError("creator_id " +creator_id +": " + comment);                
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/ticket/ticket?id=" + id, form));
            }
            else
            {
                ActionManager.is_request_wait = false;
            }
        }

        /// <summary>
        /// Fetches one ticket with its comments, using the same page rule as SendTicket: (7, 0)
        /// gives "?id=7" and (7, 2) gives "?id=7&amp;page=2". An id of 0 sends nothing and leaves
        /// ActionManager.is_request_wait as it was.
        /// </summary>
        public void SendTicketGetComments(int id, int page)
        {
            if (id != 0)
            {
                Debug.Log("Запрос тикета с ID " + id);
                if (page == 0)
                {
                    StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/ticket/ticket?id=" + id, null));
                }
                else
                {
                    StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/ticket/ticket?id=" + id + "&page=" + page, null));
                }
            }
        }

        IEnumerator ProcessRequest(string url, WWWForm form)
        {
            Log.WriteToScreen("Start ticket request");
            // Snapshot of the global request counter; comparing it later tells whether a newer
            // request started while this one was in flight.
            int Request_number = ActionManager.Request_number;
            // Starts loading the scene before the network call so both proceed together; the
            // readiness wait comes only after the response has arrived.
            StateMachine.LoadScene("UITickets");
            Log.WriteToScreen("Loaded ticket scene");

            JSONWWW www_ = new JSONWWW(url, form);
            www_.isCheckPing = false;
            // Polls once per frame until JSONWWW finishes; the parsed reply is read afterwards and
            // the object disposed.
            while (www_.processing)
            {
                yield return 0;
            }
            MiniJSON.JSONObject response = www_.GetResponse();
            www_.Dispose();

            while (!ActionManager.Instance.State.SceneReady("UITickets", Request_number))
            {
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            }

            // A stale reply is dropped here without touching the UI or the wait flag.
            if (Request_number != ActionManager.Request_number) yield break;

            if (response != null)
            {
                // An "error" key ends the request with only the wait flag cleared, before either
                // the list or thread branch is tried.
                if (response.ContainsKey("error"))
                {
                    ActionManager.is_request_wait = false;
                    yield break;
                }
                // A "tickets" reply is the paged list; "forum_ticket_id", when present, is stored
                // in the static UITickets.forumHelpId.
                if (response.ContainsKey("tickets"))
                {
                    if (response.ContainsKey("forum_ticket_id"))
                    {
                        UITickets.forumHelpId = response.GetInt("forum_ticket_id");
                    }
                    List<UITickets.TicketData> tmp_tickets = new List<UITickets.TicketData>();
                    MiniJSON.JSONObject tickets = response.GetObject("tickets");

                    // The list sits under a nested "tickets" key inside the "tickets" object;
                    // without it the scene is initialised with an empty list.
                    if (tickets.ContainsKey("tickets"))
                    {
                        MiniJSON.JSONArray tickets_arr = tickets.GetArray("tickets");
                        foreach (object o in tickets_arr)
                        {
                            MiniJSON.JSONObject ticket = new MiniJSON.JSONObject(o);
                            UITickets.TicketData td = new UITickets.TicketData();
                            td.id = ticket.GetInt("id");
                            td.desc = ticket.GetString("desc");
                            td.date = ticket.GetInt("date_added");
                            // "support" is optional per ticket; when it is missing, isSupport
                            // keeps the value TicketData starts with.
                            if (ticket.ContainsKey("support"))
                            {
                                td.isSupport = ticket.GetBoolean("support");
                            }
                            tmp_tickets.Add(td);
                        }
                    }
                    Log.WriteToScreen("Finish ticket request");
                    ActionManager.Instance.State.GetSceneComponent<UITickets>().Init(tmp_tickets);
                    if (ActionManager.Instance.State.state != StateMachine.GameState.Ticket)
                    {
                        ActionManager.Instance.State.state = StateMachine.GameState.Ticket;
                    }
                }
                else if (response.ContainsKey("ticket"))
                {
                    // A "ticket" reply is a single thread, whose comments each carry name, text,
                    // date and a support flag.
                    UITickets.DetailedTicketData data = new UITickets.DetailedTicketData();
                    MiniJSON.JSONObject ticket = response.GetObject("ticket");
                    data.id = ticket.GetInt("id");
                    // creator_id is read as a long and turned into a string, the same form
                    // SendTicketSendComment takes back as its creator_id argument.
                    data.creatorId = ticket.GetLong("creator_id").ToString();

                    if (ticket.ContainsKey("comments"))
                    {
                        MiniJSON.JSONArray comments = ticket.GetArray("comments");
                        foreach(object o in comments)
                        {
                            MiniJSON.JSONObject comment = new MiniJSON.JSONObject(o);
                            data.comments.Add(new UITickets.CommentData
                            {
                                name = comment.GetString("name"),
                                comment = comment.GetString("comment"),
                                date = comment.GetInt("date"),
                                support = comment.GetBoolean("support")
                            });
                        }
                    }
                    // Checks UITickets readiness against the captured request number again before
                    // calling Init with the detailed data.
                    while (!ActionManager.Instance.State.SceneReady("UITickets", Request_number))
                    {
                        yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
                    }
                    ActionManager.Instance.State.GetSceneComponent<UITickets>().Init(data);
                    if (ActionManager.Instance.State.state != StateMachine.GameState.Ticket)
                    {
                        ActionManager.Instance.State.state = StateMachine.GameState.Ticket;
                    }
                }
            }           
            // Reached after a handled list or thread, after a null reply and after a reply with
            // neither key, so each of those releases the wait flag.
            ActionManager.is_request_wait = false;
        }
    }
}

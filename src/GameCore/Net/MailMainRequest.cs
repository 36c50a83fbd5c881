/*
 * Drives the network side of the main mail screen. Public Send methods only build a RequestClass
 * and append it to a queue, and Update starts at most one queued request per frame once
 * JSONWWW.TimeFromLastRequest reaches 0.2 seconds. ProcessRequest starts loading the UIMail_main
 * scene, fetches JSON from the server, waits for the scene, and routes the reply by RequestType
 * into the UIMail_main component as either the chat list or one conversation. After each wait it
 * compares the captured ActionManager.Request_number with the current one and exits if they
 * differ, because a newer request now owns the screen.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using GameCore;
using GameCore.Data;
using GameCore.Common;
using GameCore.UI.Mail;
using GameCore.UI.Mail_main;
using GameCore.UI;

using MiniJSON;

namespace GameCore.Net{
	public class MailMainRequest : MonoBehaviour {

	/// <summary>
	/// One queued call. url is a path relative to AppplicationData.server_api, and form is null for
	/// requests sent without a body. type picks the handler branch, and the meaning of id depends
	/// on the sender: a previous scene, a player id, a chat id or a friend or blacklist action
	/// code.
	/// </summary>
	private class RequestClass{
		public string url;
		public WWWForm form;
		public RequestType type;
		public int id = -1;

		public RequestClass(string url_set, WWWForm form_set, RequestType type_set, int id_set){
			this.url = url_set ;
			this.form = form_set ;
			this.type = type_set ;
			this.id = id_set;
		}
		
		public RequestClass(){
			form = null;
			id = -1;
			}
		}
		/// <summary>
		/// Selects the branch in ProcessRequest. ChangePlayerStat and Check_all have no case there,
		/// so their replies only clear the wait flag.
		/// </summary>
		private enum RequestType{
			Main,
			ShowMail,
			Main_load,
			ShowMail_load,
			Check_all,
			DeleteMail,
			ChangePlayerStat,
			SendMessage}

		/// <summary>
		/// First-in, first-out queue consumed by Update, so requests go out in the order the Send
		/// methods were called.
		/// </summary>
		List<RequestClass> requsts = new List<RequestClass>();

		void Update(){
			// This is a rate limit: a burst of Send calls leaves the queue one request per frame,
			// and only while at least 0.2 seconds have passed since the last request.
			if (requsts.Count >0 && JSONWWW.TimeFromLastRequest >= 0.2f){
				RequestClass request = requsts[0];
				requsts.Remove(requsts[0]);
				// The request is already removed at this point. When V_try_times has reached 3,
				// the request is dropped instead of sent, and the counter starts over.
				if (V_try_times == 3){
					V_try_times = 0;
					return;
				}
				else{
					StartCoroutine(ProcessRequest(request));
				}
			}
		}






		/// <summary>
		/// Compared with 3 in Update, and reset to 0 after any non-null reply.
		/// </summary>
		int V_try_times = 0;
		#region Request Init
		///<summary>
		///Отправить запрос Main
		/// </summary>
		/// <param name='page'>
		/// Страница писем
		/// </param>
		/// <param name='Prev_scene'>
		/// Предыдущая сцене, нужна для полного обновления писем
		/// </param>
		public void SendMailMain(int page, int Prev_scene){
			// A page of -1 means a full reload: type Main replaces the list and carries Prev_scene
			// in id, which later becomes PanelData.V_prev_scene. Any other page is appended
			// through Main_load with id -1.
			if (page == -1){
				RequestClass request = new RequestClass("/api/post", null, RequestType.Main, Prev_scene);
				requsts.Add(request);
			}
			else{
				RequestClass request = new RequestClass("/api/post?page=" + page, null, RequestType.Main_load, -1);
				requsts.Add(request);
			}
		}

		public void SendMailMainShow(int id, int id_from, int way){
			// An id_from of -1 opens the conversation with player id as ShowMail. Otherwise the
			// filter and way query parameters are added, and the result is appended as
			// ShowMail_load.
			if (id_from == -1){
				RequestClass request = new RequestClass("/api/post/messages?player_id=" + id, null, RequestType.ShowMail, id);
				requsts.Add(request);
			}
			else{
				RequestClass request = new RequestClass("/api/post/messages?player_id=" + id +"&filter=" + id_from + "&way=" + way, null, RequestType.ShowMail_load, id);
				requsts.Add(request);
			}
		}
		public void SendNewPost(int id, string message){
			SendNewPost(id, message, -1);
		}

		public void SendNewPost(int id, string message, int giftNum){
			WWWForm form = new WWWForm();
			form.AddField("text", message);
			form.AddField("player_id", id);

			// Only a non-negative giftNum adds gift_id, so the -1 from the two-argument overload
			// sends plain text.
			if (giftNum >= 0){form.AddField("gift_id", giftNum);}



			// The reply is parsed like a conversation page and appended, so the new message
			// appears without a separate reload.
			RequestClass request = new RequestClass("/api/post/sendMessage", form, RequestType.SendMessage, id);
			requsts.Add(request);
		}

		public void SendDeleteChat(int id){
			// Uses the Main type, so a reply that contains poster_list refreshes the list. The
			// chat id then lands in V_prev_scene.
			RequestClass request = new RequestClass("/api/post/delete?id=" + id, null, RequestType.Main, id);
			requsts.Add(request);
		}

		public void SendDeleteReded(){
			RequestClass request = new RequestClass("/api/post/deleteAllRead", null, RequestType.Main, - 1);
			requsts.Add(request);
		}

		public void SendAddFriend(int id, bool is_add){
			if (is_add){
				// The id values 1 to 4 match the action codes in the comment in ProcessRequest's
				// success handling. ChangePlayerStat replies are not parsed.
				RequestClass request = new RequestClass("/api/post/addFriend?player_id=" + id, null, RequestType.ChangePlayerStat, 1);
				requsts.Add(request);
			}
			else {
				RequestClass request = new RequestClass("/api/post/removeFriend?player_id=" + id, null, RequestType.ChangePlayerStat, 2);
				requsts.Add(request);
			}
		}

		public void SendAddBlackList(int id, bool is_add){
			if (is_add){
				RequestClass request = new RequestClass("/api/post/addBlack?player_id=" + id, null, RequestType.ChangePlayerStat, 3);
				requsts.Add(request);
			}
			else {
				RequestClass request = new RequestClass("/api/post/removeBlack?player_id=" + id, null, RequestType.ChangePlayerStat, 4);
				requsts.Add(request);
			}
		}

	public void SendMailMain_check_all(){
		RequestClass request = new RequestClass("/api/post/markAllAsRead", null, RequestType.Check_all, -1);
		requsts.Add(request);
	}
	#endregion
	#region Request
		IEnumerator ProcessRequest(RequestClass rc){

			// Snapshot of the global request counter. Every later check compares against it.
			int Request_number = ActionManager.Request_number;


			// The scene load starts before the HTTP call, so the load and the download proceed in
			// parallel.
			StateMachine.LoadScene("UIMail_main");

			JSONWWW www = new JSONWWW(AppplicationData.server_api + rc.url, rc.form);
			while (www.processing)
				yield return 0;
			JSONObject response = www.GetResponse();
			www.Dispose();


			//Ассинхронный цикл загрузки поверх https://docs.unity3d.com/ru/current/ScriptReference/AsyncOperation-allowSceneActivation.html
			while (!ActionManager.Instance.State.SceneReady("UIMail_main", Request_number)){
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}

			if (Request_number != ActionManager.Request_number)
				yield break;


			// A null reply marks the request for resending and releases the wait flag, and nothing
			// is shown. The superseded exit just above leaves is_request_wait untouched.
			if (response == null){
				ActionManager.is_need_resend = true;
				ActionManager.is_request_wait = false;
				yield break;
			}
			V_try_times = 0;




		switch (rc.type)
		{
		case RequestType.Main:
		case RequestType.Main_load:

		// A reply without poster_list gets no UI change here and goes straight on to clearing the
		// wait flag.
		if (response.ContainsKey("poster_list")){
			JSONObject poster_list = response.GetObject("poster_list");

				UIMail_main.PanelData data = new UIMail_main.PanelData();

			data.page_size = poster_list.GetInt("page_size");
			data.poster_count = poster_list.GetInt("poster_count");

			var posts = poster_list.GetArray("posts");
			data.posts = new List<UIMail_main.PanelData_element>();

					// This is the position just before the first post on this page. With page 2
					// and page_size 10 it starts at 10, and the increment before each post gives
					// indices 11, 12 and so on.
					int index = (poster_list.GetInt ("page") -1 ) * data.page_size;
				foreach (var post in posts){
					index ++; // Для того, чтобы сначала номер писем был последным, за тем мы перед доб. отнимаем 1, а для второго прибавляем

						JSONObject send_post = new JSONObject(post);

						UIMail_main.PanelData_element post_element = new UIMail_main.PanelData_element();
						post_element.id = send_post.GetInt("id");
						post_element.index = index;
						post_element.name = send_post.GetString("name");
						post_element.date = send_post.GetString("date");
						post_element.text = send_post.GetString("text");
						// Newlines become spaces so the preview fits on one line.
						post_element.text = post_element.text.Replace('\n', ' ');
					// Optional flags keep the PanelData_element defaults when their key is absent.
					if (send_post.ContainsKey("is_system"))
						post_element.is_system = send_post.GetBoolean("is_system");
					if (send_post.ContainsKey("online"))
						post_element.is_online = send_post.GetBoolean("online");
					if (send_post.ContainsKey("is_read"))
						post_element.is_read = send_post.GetBoolean("is_read");
					if (send_post.ContainsKey("unread_post"))
						post_element.unread_post = send_post.GetInt("unread_post");
						post_element.avatar = send_post.GetString("img");
					data.posts.Add(post_element);
				}

				// For Main this is the value SendMailMain got as Prev_scene, or the chat id for
				// SendDeleteChat. For Main_load it is -1.
				data.V_prev_scene = rc.id;


			// Repeats the readiness and request-number checks right before touching the scene
			// component.
			while (!ActionManager.Instance.State.SceneReady("UIMail_main", Request_number)){
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}

			if (Request_number != ActionManager.Request_number)
				yield break;


			// Main replaces the list and switches the state to Mail_main. Main_load only appends
			// and leaves the state as it is.
			if (rc.type == RequestType.Main)
				ActionManager.Instance.State.GetScene("UIMail_main").GetComponent<UIMail_main>().Set(data);
			if (rc.type == RequestType.Main_load)
				ActionManager.Instance.State.GetScene("UIMail_main").GetComponent<UIMail_main>().Set_additional(data);

			if (rc.type == RequestType.Main)
				ActionManager.Instance.State.state = StateMachine.GameState.Mail_main;
		}
			break;
		case RequestType.ShowMail:
		case RequestType.ShowMail_load:
		case RequestType.SendMessage:

		if (response.ContainsKey("posts")){
			// A reply to a sent message that holds a success object closes the gift picker.
			if (rc.type == RequestType.SendMessage)
				if (response.ContainsKey("success"))
					UIMail_Gifts.inst.Hide();

			JSONObject posts = response.GetObject("posts");



				UIMail_main.PanelData_show show = new UIMail_main.PanelData_show();
			show.post_count = posts.GetInt("post_count");
			show.page_size = posts.GetInt("page_size");

			if (posts.ContainsKey("receiver_name"))
				show.receiver_name = posts.GetString("receiver_name");
				// The language falls back to RU when the server omits it.
				show.receiver_lang = posts.DefGetString("receiver_lang", "RU");

			if (posts.ContainsKey("receiver_id"))
			show.receiver_id = posts.GetInt("receiver_id");

			if (posts.ContainsKey("online"))
				show.Is_online = posts.GetBoolean("online");

			if (posts.ContainsKey("img"))
				show.avatar = posts.GetString("img");

			if (posts.ContainsKey("gift")){
			JSONObject gift = posts.GetObject("gift");
			show.gift_id = gift.GetInt("id");
			show.gift_gold = gift.GetInt("gold");
			}

			if (posts.ContainsKey("posts")){
					JSONArray post_massive = posts.GetArray("posts");
					show.posts = new List<UIMail_main.PanelData_element_show>();




					int index = (posts.GetInt ("page") -1 ) * show.page_size;
					index += post_massive.Length;// Для того, чтобы сначала номер писем был последным, за тем мы перед доб. отнимаем 1, а для второго прибавляем

					foreach (var post_ in post_massive){
						JSONObject send_post = new JSONObject(post_);



						UIMail_main.PanelData_element_show post_element = new UIMail_main.PanelData_element_show();
						post_element.id = send_post.GetInt("id");
						// The message id is the ordering key that the sort check and the
						// previous/next links below rely on.
						post_element.index = send_post.GetInt("id");
						

						post_element.author_id = send_post.GetInt("author_id");
						post_element.author_name = send_post.GetString("author_name");
						post_element.date = send_post.GetString("date");
						post_element.text = send_post.GetString("text");
					if (send_post.ContainsKey("gift"))
					post_element.gift_in_post = send_post.GetObject("gift").GetInt("id");

					// An explicit me value wins. Otherwise authorship is inferred by comparing
					// author_id with the local Player.player_id, and a mismatch leaves the
					// default.
					if (send_post.ContainsKey("me"))
						post_element.me = send_post.GetBoolean("me");
					else if (post_element.author_id == Player.player_id)
						post_element.me = true;

						show.posts.Add(post_element);
						index --;
				}



					// Only the first two elements are compared. If they descend, the whole list is
					// reversed, so ids [9, 7, 5] become [5, 7, 9].
					if (show.posts.Count > 1)
						if (show.posts[0].index > show.posts[1].index) // Если массив идет не по возрастанию
							show.posts.Reverse();

					//Индексы чатов

					for (int i = 0; i < show.posts.Count; i ++){
						// Each message links to its neighbours' ids, with 0 at both ends. For [5,
						// 7, 9], index_prev is 0, 5, 7 and index_next is 7, 9, 0.
						if (i == 0) show.posts[i].index_prev = 0;
						else show.posts[i].index_prev = show.posts[i - 1].index;

						if (i == show.posts.Count - 1) show.posts[i].index_next = 0;
						else show.posts[i].index_next = show.posts[i + 1].index;
						}
					}



				// There is no scene wait in this branch; it relies on the one right after the HTTP
				// call.
				if (Request_number != ActionManager.Request_number)
					yield break;


				// ShowMail opens a conversation and stores the partner's player id in show.id.
				// ShowMail_load and SendMessage append to the conversation already open.
				if (rc.type == RequestType.ShowMail)
					{show.id = rc.id;
						ActionManager.Instance.State.GetScene("UIMail_main").GetComponent<UIMail_main>().Set_show(show);
				}
				if (rc.type == RequestType.ShowMail_load || rc.type == RequestType.SendMessage)
					ActionManager.Instance.State.GetScene("UIMail_main").GetComponent<UIMail_main>().Set_additional_show(show);

				if (rc.type == RequestType.ShowMail)
					ActionManager.Instance.State.state = StateMachine.GameState.Mail_main;
			}

			break;
		}


			// Handled after the switch, so it runs even when the reply has no posts object.
			if (rc.type == RequestType.SendMessage)
				if (response.ContainsKey("success")){

					JSONObject success = response.GetObject("success");

					//0-Отправил писать отвечать, 1- Добавил в друзья, 2- Убрал из друзей, 3- В черный список, 4- Убрал из черного списка

					while (!ActionManager.Instance.State.SceneReady("UIMail_main", Request_number)){
						yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
					}

					if (Request_number != ActionManager.Request_number)
						yield break;


					// success.id, when present, is stored in V_goto_my on the scene component.
					if (success.ContainsKey("id"))
						ActionManager.Instance.State.GetScene("UIMail_main").GetComponent<UIMail_main>().V_goto_my = success.GetInt("id");
				ActionManager.Instance.State.state = StateMachine.GameState.Mail_main;
					Debug.Log("Добавлено новое сообщение");

					AudioManager.PlaySound (AudioManager.SoundList.MessageSend);
				}

			// Reached after every reply that is neither null nor superseded, including types that
			// have no case in the switch.
			ActionManager.is_request_wait = false;

	}
		#endregion
	
	
	}
}

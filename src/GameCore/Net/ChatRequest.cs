/*
 * Loads the general or clan chat (the clan chat when UIChat.clanId is 0 or above) and posts
 * messages to it. SendChat loads the newest posts as a main request, SendChat_additional loads a
 * page around a post id, and SendChat_post sends a message. ProcessRequest parses the posts,
 * orders them newest first and links each one to its neighbours through next_id and prev_id. It
 * then calls Set or Set_additional on UIChat. ActionManager.Request_number discards stale replies,
 * and ActionManager.is_request_wait is cleared when processing finishes.
 */
using System.Collections;

using UnityEngine;
using MiniJSON;
using GameCore.Common;
using GameCore.UI.Chat;

namespace GameCore.Net
{
	//Данный класс отвечает за отправку запроса на получения онлайн чата и приведения полученных данных к нормальному виду и отправляет ихв UIChat
	public class ChatRequest : MonoBehaviour
	{
		// Функция отправки запроса для получения чата

		public void SendChat()
		{
			SendChat (0);
		}

		public void SendChat(int page)
		{
			Debug.Log ("======== AAA =========== "+UIChat.clanId);
			// A negative clanId selects the general chat; otherwise clan_id is added to the URL.
			if (UIChat.clanId < 0) {
				StartCoroutine (ProcessRequest (GameCore.Data.AppplicationData.server_api + "/api/chat",
					null, true, 0, 0, false));	
			} else {
				StartCoroutine (ProcessRequest (GameCore.Data.AppplicationData.server_api + "/api/chat?clan_id=" + UIChat.clanId.ToString(),
					null, true, 0, 0, false));
			}
		}//\\

		// Функция для отправки сообщений на сервер

		public void SendChat_post(string post)
		{
			// Empty or null messages are not sent.
			if (post != string.Empty && post != null) {
				WWWForm form = new WWWForm ();
				form.AddField ("message", post);
				if (UIChat.clanId < 0)
				{
					StartCoroutine(ProcessRequest_post(GameCore.Data.AppplicationData.server_api+"/api/chat", form, true));
				}
				else
				{
					StartCoroutine(ProcessRequest_post(GameCore.Data.AppplicationData.server_api+"/api/chat?clan_id="+UIChat.clanId.ToString(), form, true));
				}
			}
		}//\\

		/// <summary>
		/// Pages relative to post id with the given way and limit; limit and way travel to
		/// ProcessRequest so it can detect the start or end of history.
		/// </summary>
		public void SendChat_additional(int id, int way, int limit, bool Is_goto_request)
		{
			if (UIChat.clanId < 0) {
				StartCoroutine (ProcessRequest (GameCore.Data.AppplicationData.server_api + "/api/chat?filter=" + id.ToString () + "&way=" + way.ToString () + "&limit=" + limit.ToString (),
					null, false, limit, way, Is_goto_request));
			} else {
				StartCoroutine (ProcessRequest (GameCore.Data.AppplicationData.server_api + "/api/chat?clan_id=" + UIChat.clanId.ToString()+"&"+ "filter=" + id.ToString () + "&way=" + way.ToString () + "&limit=" + limit.ToString (),
					null, false, limit, way, Is_goto_request));
			}
		}//\\

		/// <summary>
		/// After a successful post, the new message id is handed to UIChat.SendRequest. On an error
		/// reply the input field is reactivated.
		/// </summary>
		private IEnumerator ProcessRequest_post(string url, WWWForm form, bool Is_main_request)
		{
			int Request_number = ActionManager.Request_number;
			StateMachine.LoadScene("UIChat");

			url = JSONWWW.UrlFinalizer( url );
			Debug.Log(url);
			JSONWWW www = new JSONWWW(url, form);
			while(www.processing)
			{
				yield return 0;
			}//\\
			JSONObject response = www.GetResponse();
			www.Dispose();


			// Waits for the UIChat scene, then drops the reply if a newer request has started.
			while (!ActionManager.Instance.State.SceneReady ("UIChat", Request_number)) {
				yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
			}//\\
			if (Request_number != ActionManager.Request_number) {
				yield break;
			}//\\

			while (!ActionManager.Instance.State.SceneReady ("UIChat", Request_number)) {
				yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
			}//\\

			// The server's error message is only logged; the user gets the input field back.
			if (response != null && response.ContainsKey ("error")) {
				JSONObject error = response.GetObject ("error");
				Debug.Log (error.GetString ("message"));
				while (!ActionManager.Instance.State.SceneReady ("UIChat", Request_number)) {
					yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
				}//\\
				if (Request_number != ActionManager.Request_number) {
					yield break;
				}//\\
				ActionManager.Instance.State.GetScene ("UIChat").GetComponent<UIChat> ().InputActivateIfNeed ();
			}//\\
			else if (response != null && response.ContainsKey ("success")) {
				UIChat.PanelData data = new UIChat.PanelData();
				JSONObject success = response.GetObject ("success");
				JSONObject success_data = null;
				if (success.ContainsKey ("data")) {
					success_data = success.GetObject ("data");
				}//\\

				// Nothing more happens unless the success block carries data with an id.
				if (success_data != null) {
					if (success_data.ContainsKey ("id")) {
						while (!ActionManager.Instance.State.SceneReady ("UIChat", Request_number)) {
							yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
						}//\\
						if (Request_number != ActionManager.Request_number) {
							yield break;
						}//\\
						ActionManager.Instance.State.GetScene ("UIChat").GetComponent<UIChat> ().SendRequest (success_data.GetInt ("id"));
						Debug.Log ("Добавлено новое сообщение");
					}//\\
				}//\\
			}//\\

			ActionManager.is_request_wait = false;
		}//\\

		/// <summary>
		/// Main requests replace the chat panel; additional requests extend it, and V_count and way
		/// are used to mark the ends of history.
		/// </summary>
		private IEnumerator ProcessRequest(string url, WWWForm form, bool Is_main_request, int V_count, int way, bool Is_goto_request)
		{
			int Request_number = ActionManager.Request_number;

			StateMachine.LoadScene("UIChat");

			url = JSONWWW.UrlFinalizer( url );

			Debug.Log( "Отправлен запрос: " + url );

			JSONWWW www = new JSONWWW(url, form);
			while(www.processing)
			{
				yield return 0;
			}//\\
			JSONObject response = www.GetResponse();
			www.Dispose();

			while (!ActionManager.Instance.State.SceneReady ("UIChat", Request_number)) {
				yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
			}//\\
			if (Request_number != ActionManager.Request_number) {
				yield break;
			}//\\

			while (!ActionManager.Instance.State.SceneReady ("UIChat", Request_number)) {
				yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
			}//\\

			if (response != null) {
				if (response.ContainsKey ("error")) {
					JSONObject response_1 = response.GetObject ("error");
					Debug.Log (response_1.GetString ("message"));
					// An error reply is logged and clears the resend flag, so it is not retried.
					ActionManager.is_need_resend = false;
				}//\\
				else {

					// Every non-error reply also updates player and server data through NetHelper
					// before the chat block is read.
					NetHelper.Net_player_update(response);
					NetHelper.Net_server_update(response);

					if (response.ContainsKey("chat")) {
						UIChat.PanelData data = new UIChat.PanelData();
						JSONObject chat = response.GetObject("chat");
						data.id = chat.GetInt("id");
						if (chat.ContainsKey ("can_write_code")) {
							data.can_write_id = chat.GetInt ("can_write_code");
						}//\\
						if (chat.ContainsKey ("can_write")) {
							data.can_write = chat.GetBoolean ("can_write");
						}//\\
						if (chat.ContainsKey ("can_write_msg")) {
							data.can_write_msg = chat.GetString ("can_write_msg");
						}//\\
						if (chat.ContainsKey ("can_moder")) {
							data.can_moder = chat.GetBoolean ("can_moder");
						}//\\
						if (chat.ContainsKey("posts")) {
							JSONArray posts = chat.GetArray("posts");
							data.posts = new System.Collections.Generic.List<UIChat.PanelData_Element>();

							int count = 0;
							int max_id = -1;
							int min_id = -1;

							// Posts are collected into an array first so they can be reordered
							// before linking; count tracks how many slots are filled.
							UIChat.PanelData_Element[] posts_array = new UIChat.PanelData_Element[100];

							foreach (object value in posts) {
								JSONObject val = new JSONObject (value);

								UIChat.PanelData_Element post = new UIChat.PanelData_Element ();
								post.id = val.GetInt("id");

								// -1 means unset; these bounds feed SetLastElement and
								// SetFirstElement below.
								if (max_id == -1 || post.id > max_id) {
									max_id = post.id;
								}//\\

								if (min_id == -1 || post.id < min_id) {
									min_id = post.id;
								}//\\

								post.player_id = val.GetInt ("player_id");
								post.timeOfCreation = val.GetInt ("age");
								// The server's age value is stored together with the local clock
								// reading at the moment the reply arrived.
								post.realCurrentTime = Time.realtimeSinceStartup;
								post.name = val.GetString ("name");
								post.gender = val.GetInt ("gender");
								post.online = val.GetBoolean ("online");
								if (val.ContainsKey ("msg_for_me")) {
									post.msg_for_me = val.GetBoolean ("msg_for_me");
								}//\\
								if (val.ContainsKey ("msg_from_moder")) {
									post.msg_from_moder = val.GetBoolean ("msg_from_moder");
								}//\\
								post.text = val.GetString ("text");
								post.text_link_id = val.GetInt ("text_link_id");
								post.Is_deleted = val.DefGetBool ("deleted",false);
								// Posts are flagged as moderator-edited only when both flags are
								// true; missing flags count as false.
								post.moderEdit = val.DefGetBool ("moder_edit", false) && val.DefGetBool ("moder_clan", false);
							
								posts_array [count] = post;
								count++;
							}//\\

							// A short page means this direction has no more posts: way 1 records
							// max_id as the last element, and other ways record min_id as the
							// first. Main requests pass V_count 0, so this check never fires for
							// them.
							if (posts.Length < V_count) {
								if (way == 1) {
									ActionManager.Instance.State.GetSceneComponent<UIChat> ().SetLastElement (max_id);
								} else {
									ActionManager.Instance.State.GetSceneComponent<UIChat> ().SetFirstElement (min_id);
								}
							}

							// Ascending ids are flipped to newest first. Reverse moves the filled
							// slots to the tail of the 100-slot array, and the loop shifts them
							// back to index 0: ids 5, 6, 7 end up as 7, 6, 5 in slots 0–2.
							if (count > 1 && posts_array [0].id < posts_array [1].id) {
								System.Array.Reverse (posts_array);
								for (int i = 0; i < posts_array.Length; i++) {
									if (posts_array [i] != null) {
										for (int j = i; j < posts_array.Length; j++) {
											posts_array [j - i] = posts_array [j];
										}
										ActionManager.is_request_wait = false;
										break;
									}//\\
								}
							}//\\

							// Interior posts link next_id to the newer neighbour and prev_id to
							// the older one: in 9, 8, 7 the post 8 gets next 9 and prev 7.
							for (int i = 0; i < count; i++) {
								if (i > 0 && i < count - 1) {	
									posts_array [i].next_id = posts_array [i - 1].id;
									posts_array [i].prev_id = posts_array [i + 1].id;
									data.posts.Add (posts_array [i]);
								}//\\

								// For a full load, the first entry gets next_id 0 and the last entry
								// gets prev_id 0. A single post gets 0 for both.
								if (Is_main_request) {
									if (i == 0 || i == count - 1) {
										if (count == 1) {
											posts_array [i].next_id = 0;
											posts_array [i].prev_id = 0;
											data.posts.Add (posts_array [i]);
										} else {
											posts_array [i].next_id = 0;
											if (i == count - 1) {
												posts_array [i].next_id = posts_array [i - 1].id;
												posts_array [i].prev_id = 0;
											} else {
												posts_array [i].prev_id = posts_array [i + 1].id;
											}//\\
											data.posts.Add (posts_array [i]);
										}
									}
								} else {
									// In paged loads with way 1, the first post gets next_id 0.
									// With any other way, the last post gets prev_id 0. The
									// opposite end is added without its links being set here.
									if (i == 0 && way == 1 && count > 1) {
										posts_array [i].next_id = 0;
										posts_array [i].prev_id = posts_array [i + 1].id;
									}//\\
									if (i == count - 1 && way != 1 && count > 1) {
										posts_array [i].next_id = posts_array [i - 1].id;
										posts_array [i].prev_id = 0;
									}//\\
									data.posts.Add (posts_array [i]);
								}//\\
							}//\\
							Debug.Log ("Количество заполенных сообщений " + data.posts.Count.ToString ());
						}//\\
						// Main requests replace the panel and switch the state to Chat; paged ones
						// pass Is_goto_request to Set_additional.
						if (Is_main_request) {
							while (!ActionManager.Instance.State.SceneReady ("UIChat", Request_number)) {
								yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
							}//\\
							if (Request_number != ActionManager.Request_number) {
								yield break;
							}//\\

							ActionManager.Instance.State.GetScene ("UIChat").GetComponent<UIChat> ().Set (data);
							ActionManager.Instance.State.state = StateMachine.GameState.Chat;
						} else {
							while (!ActionManager.Instance.State.SceneReady ("UIChat", Request_number)) {
								yield return new WaitForSeconds (StateMachine.V_waitfor_scene);
							}//\\
							if (Request_number != ActionManager.Request_number) {
								yield break;
							}//\\
							ActionManager.Instance.State.GetScene ("UIChat").GetComponent<UIChat> ().Set_additional (data, Is_goto_request);
						}//\\
					}//\\
				}//\\
				// Cleared only when a reply arrived; a null response leaves is_request_wait as it
				// was.
				ActionManager.is_request_wait = false;
			}//\\
		}//\\
	}//\\
}//\\

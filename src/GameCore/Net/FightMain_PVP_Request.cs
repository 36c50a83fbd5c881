/*
 * Queues PvP requests to the game server, sends them one at a time and turns each JSON reply into
 * updates for the PvP lobby scene (UIFightMain_PVP) or the arena scene (UIFightPvpArena). The
 * public Send methods only build a RequestClass and append it to a list. Update starts the next
 * one once at least 0.2 seconds have passed since the previous request, and ProcessRequest then
 * fetches the reply and routes it by which top-level keys it contains. Attack times, the last log
 * id and the target id come from static FightPVPcomponent fields, which a request copies and
 * clears as it is built. ProcessFinalize fades the screen out, sends a full-log request and only
 * fades back in once that reply has been handled, using isNeedReverseFlash as the signal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.FightMain_PVP;

namespace GameCore.Net
{
	/// <summary>
	/// A MonoBehaviour that owns a first-in, first-out request list. Inst is assigned inside
	/// ProcessRequest, so the static FinalizeBattle methods depend on at least one request having
	/// been processed first.
	/// </summary>
	public class FightMain_PVP_Request : MonoBehaviour
	{
		/// <summary>
		/// Главный контейнер синглтона
		/// </summary>
		public static FightMain_PVP_Request Inst = null;

		/// <summary>
		/// Внутренний класс - структура описывающая запрос
		/// </summary>
		private class RequestClass
		{
			/// <summary>
			/// Урл запроса
			/// </summary>
			public string url;
			// Форма запроса POST
			public WWWForm form;
			// Тип запроса
			public RequestType type;
            /// <summary>
            /// Синхронный ли запрос
            /// </summary>
            public bool isSynchronus;
            // Id запроса
            public int id = -1;

			/// <summary>
			/// Attack data carried with the request. ProcessRequest passes it to
			/// FightPVPcomponent.DamageSended only when damage is above zero, so the -1 defaults
			/// mean there is no attack to report.
			/// </summary>
			public int damage = -1;
			public int time = -1;
			public int targetId = -1;

            /// <summary>
            /// Заполняющий конструктор
            /// </summary>
            /// <param name="url_set">Урл</param>
            /// <param name="form_set">Запрос Пост</param>
            /// <param name="type_set">Тип запроса</param>
            /// <param name="id_set">ID запроса</param>
            public RequestClass(string url_set, WWWForm form_set, RequestType type_set, int id_set)
			{
				// isSynchronus is not set here and stays false unless the caller sets it
				// afterwards, as Send_Update_Fight does.
				this.url = url_set;
				this.form = form_set;
				this.type = type_set;
				this.id = id_set;
			}

			public RequestClass()
			{
			}

			/// <summary>
			/// Adds a query parameter, choosing the separator from whether the url already has a
			/// '?'. For example "/api/pvp" plus "last_message=8" gives "/api/pvp?last_message=8",
			/// and a second call with "time=120" then appends "&amp;time=120". The value is
			/// appended as given, without encoding.
			/// </summary>
			public void AddGetParam(string value)
			{
				if (url.Contains("?")) {
					url += "&" + value;
				}else{
					url += "?" + value;
				}
			}

			/// <summary>
			/// Copies pending fight state from FightPVPcomponent into the url and also consumes it.
			/// For example, with lastMessageId 7, attacksTime [120, 340] and targetId 15, the url
			/// gains "last_message=8&amp;time=120,340&amp;target_id=15", currentPunchNum rises by 2
			/// and attacksTime becomes empty.
			/// </summary>
			public void AddDamageAndLastId()
			{
				// Asks for messages starting after the last one seen, which is why one is added. A
				// lastMessageId of zero or below leaves the parameter out.
				if (FightPVPcomponent.lastMessageId > 0) {
					AddGetParam("last_message=" + (FightPVPcomponent.lastMessageId + 1).ToString());
				}

				// With no recorded attacks, neither time nor target_id is sent, and
				// currentPunchNum stays unchanged.
				if (FightPVPcomponent.attacksTime.Count > 0) {
					string strTime = string.Empty;
					for (int i = 0; i < FightPVPcomponent.attacksTime.Count; i++) {
						if (i != 0) {
							strTime += ",";
						}
						strTime += FightPVPcomponent.attacksTime[i].ToString();
					}

					AddGetParam("time=" + strTime.ToString());
					AddGetParam("target_id=" + FightPVPcomponent.targetId.ToString());

					// The list is cleared when the request is built, not when it is sent. Each
					// recorded attack time therefore goes into exactly one queued request, and
					// attacks recorded later go into the next one.
					FightPVPcomponent.currentPunchNum += FightPVPcomponent.attacksTime.Count;
					FightPVPcomponent.attacksTime.Clear();
				}
			}
		}

		/// Типы запросов - основной, ввода и боя
		private enum RequestType
		{
			/// <summary>
			/// In ProcessRequest, Main can reach both the lobby-status branch and the pvp_fight
			/// branch. Update reaches only the lobby-status branch. Fight reaches the pvp_fight
			/// branch and the win/lose handling for pvp_status.
			/// </summary>
			Main,
			Enter,
			Fight,
            Update,
		}

		/// <summary>
		/// Лист запросов
		/// </summary>
		private List<RequestClass> requsts = new List<RequestClass>();

		/// <summary>
		/// Handshake between ProcessFinalize and ProcessRequest. ProcessFinalize sets it to true
		/// before queuing its request and does not play the reverse flash until a processed reply
		/// has set it back to false.
		/// </summary>
		private bool isNeedReverseFlash = false;

		/// <summary>
		/// Update is called every frame, if the MonoBehaviour is enabled.
		/// </summary>
		void Update()
		{
			// Если есть запросы и с момента прошлого прошло достаточно времени
			// время прошлого обнуляется когда мы посылаем запрос
			if (requsts.Count > 0 && JSONWWW.TimeFromLastRequest >= 0.2f)
			{
				// берем первый
				RequestClass rc = requsts[0];
				//удаляем
				requsts.Remove(requsts[0]);
				//запускаем процесс обработки запроса
				StartCoroutine(ProcessRequest(rc));
			}
		}

		/// <summary>
		/// Посылка запроса с тайпом main и id -5 
		/// </summary>
		public void Send()
		{
			// Id -5 marks this as the full-log request. ProcessRequest gives it extra handling for
			// pvp_wait_result and pvp_result, and ProcessFinalize sends it after a battle ends.
			RequestClass rc = new RequestClass("/api/pvp?full_log=1", null, RequestType.Main, -5);
			requsts.Add(rc);
		}

		/// <summary>
		/// Посылка запроса с тайпом main и id -1 
		/// </summary>
		public void SendWithoutFullLog()
		{
			Log.Write("----------Send");
			// This is the same endpoint without full_log. Id -1 means no special handling by id in
			// ProcessRequest.
			RequestClass rc = new RequestClass("/api/pvp", null, RequestType.Main, -1);
			requsts.Add(rc);
		}

		/// <summary>
		/// Посылка запроса с тайпом update и id -1 
		/// </summary>
		public void Send_update()
		{
			Log.Write("----------Send_update");
			// An Update reply that carries lobby status is dropped unless the game is already in
			// the PvPLobby state.
			RequestClass rc = new RequestClass("/api/pvp", null, RequestType.Update, -1);
			requsts.Add(rc);
		}

		/// <summary>
		/// Посылка запроса с тайпом main и id -1 
		/// </summary>
		public void Send_Get_Reward()
		{
			Log.Write("----------Send_update");
			// It is sent as Main because ProcessRequest only plays the reward sound and calls
			// Set_get_reward for a Main reply that contains pvp_task_reward.
			RequestClass rc = new RequestClass("/api/pvp/completeTask", null, RequestType.Main, -1);
			requsts.Add(rc);
		}

		/// <summary>
		/// Посылка запроса с тайпом main и id -1 
		/// </summary>
		public void Send_Enter()
		{
			Log.Write("----------Send_update");
			// Sent as Main, so the reply can open either the lobby screen or the fight screen,
			// depending on its keys.
			RequestClass rc = new RequestClass("/api/pvp/in", null, RequestType.Main, -1);
			requsts.Add(rc);
		}

		/// <summary>
		/// Посылка запроса с тайпом fight и id -1 также суицид
		/// </summary>
		public void Send_Suicide()
		{
			// AddDamageAndLastId is not called here, so recorded attack times stay in
			// FightPVPcomponent.attacksTime for a later request.
			RequestClass rc = new RequestClass("/api/pvp?suicide=1", null, RequestType.Fight, -1);
			requsts.Add(rc);
		}

		public void Send_Attack()
		{
		}

		/// <summary>
		/// Посылка запроса с тайпом fight и id -2 также смена 
		/// </summary>
		public void Send_Switch()
		{
			Log.Write("----------Send_update");
			RequestClass rc = null;
			// Id -2 is the only id that makes ProcessRequest set enemy_switched on the fight data.
			// It also makes ProcessRequest skip reading enemy_dodged.
			rc  = new RequestClass("/api/pvp/change", null, RequestType.Fight, -2);
			rc.AddDamageAndLastId();
			requsts.Add(rc);
		}

		public void Send_Switch(int damage, int time)
		{
		}

		/// <summary>
		/// Посылка запроса с тайпом fight и id -1 
		/// </summary>
		public void Send_Dodge()
		{
			Log.Write("----------Send_update");
			RequestClass rc = null;
			// Pending attacks and the last message id go out with the dodge, so the server gets
			// them before it applies the dodge.
			rc = new RequestClass("/api/pvp/dodge", null, RequestType.Fight, -1);
			rc.AddDamageAndLastId();
			requsts.Add(rc);
		}

		// Восстановинть жизнь
		public void Send_Heal()
		{
			Log.Write("----------Send_Heal");
			RequestClass rc = null;
			// Like Send_Dodge, this sends any pending attacks and the last log id together with
			// the heal action.
			rc = new RequestClass("/api/pvp/healing", null, RequestType.Fight, -1);
			rc.AddDamageAndLastId();
			requsts.Add(rc);
		}


		/// <summary>
		/// Попробовать обновится, запрашивает в зависимости от состояния драки
		/// </summary>
		public void Send_Update_Fight()
		{
			Log.Write("----------Send_update");
			RequestClass rc = null;
			// Uses the /fight endpoint only when there are attack times to report. Otherwise it
			// falls back to a plain status poll.
			if (FightPVPcomponent.attacksTime.Count > 0) {
				rc = new RequestClass("/api/pvp/fight", null, RequestType.Fight, -1);
			}
			else {
				rc = new RequestClass("/api/pvp", null, RequestType.Fight, -1);
			}
            // This is copied into PanelData_fight.isSyncronus wherever ProcessRequest builds fight
            // data from the reply.
            rc.isSynchronus = FightPVPcomponent.isWaitRequest();
			// This call must come after the endpoint choice above, because it empties attacksTime,
			// and checking afterwards would always pick the plain poll.
			rc.AddDamageAndLastId();

			requsts.Add(rc);
		}

		public void Send_Update_Fight(int damage, int time)
		{
		}

		public void Send_Update_Wait()
		{
			Log.Write("----------send_update_wait");
			RequestClass rc = null;
			// The last log id the lobby wait panel has shown decides whether the full log or only
			// newer entries are requested.
			int log_last_id = ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().wait_panel.log_last_id;

			Log.Write("log_last_id = {0}", log_last_id);

				// A value of 0 or below asks for the whole log. A value of 42 gives
				// "/api/pvp?full_log=1&last_message=42". Unlike AddDamageAndLastId, the id is sent
				// without adding one.
				if (log_last_id <= 0)
					rc = new RequestClass("/api/pvp?full_log=1", null, RequestType.Main, -1);
				else
					rc = new RequestClass("/api/pvp?full_log=1&last_message=" + log_last_id.ToString(), null, RequestType.Main, -1);

			requsts.Add(rc);
		}







		/// <summary>
		/// Процесс обработки запроса
		/// </summary>
		/// <param name="rc">Структура запроса</param>
		private IEnumerator ProcessRequest(RequestClass rc)
		{
			// After the fetch, the reply is checked in a fixed order: reward-window exits, header,
			// wait panel, needed rating, result statistics, id -5 handling, lobby status,
			// pvp_fight, Fight win/lose, result or watching screens, and task reward. Each branch
			// that fully handles the reply clears is_request_wait and stops the coroutine.
			Log.Write("Fight main PVP ProcessRequest");
			if (Inst == null) {
				Inst = this;
			}

			// This snapshot of the request counter is checked again after the scene wait.
			// SceneReady is also checked against it, so a reply that belongs to an older counter
			// value is dropped.
			int Request_number = ActionManager.Request_number;

			//ставим на лодинг обе сцены
			StateMachine.LoadScene("UIFightMain_PVP");
			StateMachine.LoadScene("UIFightPvpArena");

			// The form is null in every request built in this class, so all parameters travel in
			// the url.
			JSONWWW www = new JSONWWW(AppplicationData.server_api + rc.url, rc.form);

			// ждем пока будет момент получить сообщение
			while (www.processing) {
				// Polls once per frame until the request finishes. The reply may still be null,
				// and that case is handled by the final else branch.
				yield return 0;
			}

			//если получили, то загружаем его, то есть переводим в json
			JSONObject response = www.GetResponse();

			// The reply has already been read into a JSONObject, so the request object is no
			// longer needed past this point.
			www.Dispose();

			//Если атакуем, то у нас по идее дамаг не -1, говорим, что атака идет
			if (rc.damage > 0) {
				FightPVPcomponent.DamageSended(rc.damage, rc.time, rc.targetId);
			}


			//проверяем что сцена готова
			while (!ActionManager.Instance.State.SceneReady("UIFightMain_PVP", Request_number)) {
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			// If the counter moved on while the scene was loading, this reply is stale and is
			// discarded without any UI change.
			if (Request_number != ActionManager.Request_number) {
				yield break;
			}

			//принимаем решение какую сцену показывать - бой или не бой
			if(rc.type == RequestType.Fight  && UIFightPvpArena.Inst.isWatching) {
				rc.type = RequestType.Main;
			}

			//смотрим время до которого должна показаться сцена после возвращения из боя
			while (UIFightMain_PVP.time_before_flash > 0) {
				yield return new WaitForSeconds(0.15f);
			}			

			//если есть чего обработать
			if (response != null) {

				//если окошко показано заканчиваем вообще и отключаем ожидание
				if (UIReward_v4.isRewardActive) {
					isNeedReverseFlash = false;
					ActionManager.is_request_wait = false;
					yield break;
				}
				// When both keys are present, league and rating from pvp_result take priority over
				// those from pvp_wait_result.
				if (response.ContainsKey("pvp_result")) {
					JSONObject pvp_result = response.GetObject("pvp_result");
					int league_id = pvp_result.GetInt("league_id");
					int rating = pvp_result.GetInt("rating");
					UIFightMain_PVP.Inst.UpdateHeader(league_id, rating);
				}else if (response.ContainsKey("pvp_wait_result")) {
					JSONObject pvp_result = response.GetObject("pvp_wait_result");
					int league_id = pvp_result.GetInt("league_id");
					int rating = pvp_result.GetInt("rating");
					UIFightMain_PVP.Inst.UpdateHeader(league_id, rating);
				}

				//снова если окошко покалзано, показалось пока изучалась шапка, то экстренный выход
				if (UIReward_v4.isRewardActive) {
					isNeedReverseFlash = false;
					ActionManager.is_request_wait = false;
					yield break;
				}

				// This only affects the arena wait panel when pvp_wait_result holds a players
				// array. Otherwise it does nothing.
				PrepareWaitPanel(response);

				//определяет ли нужный рейтинг для получения стороны
				ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().SetNeededRating(response.ContainsKey("php_need_rating") ? response.GetInt("php_need_rating") : -1);

				Debug.Log("Обработка запроса колизея response != null " + rc.type);
				//показываем окошко с статистикой, тут же делаем вычисления какой вид награды показавыать
				if (response.ContainsKey("pvp_result")) {
					UIFightMain_PVP.PanelData pvp_result = new UIFightMain_PVP.PanelData();
					pvp_result.isFirstTimeShown = response.GetBoolean("php_tutorial");

					JSONObject j_pvp_result = response.GetObject("pvp_result");

					// определяем награячувается серебро или определенные бонусы
					if (j_pvp_result.ContainsKey("rewards")) {
						JSONObject rewards = j_pvp_result.GetObject("rewards");
						int silver_all = 0;
						if (rewards.ContainsKey("silver_all")) {
							silver_all = rewards.GetInt("silver_all");
						}
						if (rewards.ContainsKey("silver_kill")) {
							pvp_result.PVP_result_reward_kill = rewards.GetInt("silver_kill");
						}
						if (rewards.ContainsKey("silver_kill_best")) {
							pvp_result.PVP_result_reward_kill_best = rewards.GetInt("silver_kill_best");
						}

						// Only the silver left after the two kill bonuses is shown as the base
						// reward. For example, silver_all 500, silver_kill 120 and
						// silver_kill_best 80 give 300.
						pvp_result.PVP_result_reward = silver_all - pvp_result.PVP_result_reward_kill - pvp_result.PVP_result_reward_kill_best;
					}
					if (j_pvp_result.ContainsKey("silver_limit")) {
						pvp_result.silver_limit = j_pvp_result.GetBoolean("silver_limit");
					}

					JSONArray j_pvp_result_players = j_pvp_result.GetArray("players");

					// Zero waiting players together with is_pvp_result puts the panel in result
					// mode instead of waiting mode.
					pvp_result.PVP_wait_num = 0;
					pvp_result.is_pvp_result = true;
					foreach (var j_player in j_pvp_result_players) {
						// Each array element is wrapped as a JSONObject. Keys checked with
						// ContainsKey are optional and keep the players defaults when absent.
						JSONObject player = new JSONObject(j_player);
						UIFightMain_PVP.players pl = new UIFightMain_PVP.players();
						pl.img = player.GetString("img");
						pl.name = player.GetString("name");
						pl.rating = player.GetInt("rating");
						if (player.ContainsKey("myself")) {
							pl.myself = player.GetBoolean("myself");
						}

						if (player.ContainsKey("id")) {
							pl.id = player.GetInt("id");
						}

						if (player.ContainsKey("winner")) {
							pl.winner = player.GetBoolean("winner");
						}

						if (player.ContainsKey("points")) {
							pl.points = player.GetInt("points");
						}

						pvp_result.List_players.Add(pl);
					}

					ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().Set_reward(pvp_result);
				}

				// Any non-null response that gets past both reward-window exits clears this flag.
				// That is what releases the wait loop in ProcessFinalize. If the reward window is
				// active, the method exits before this line after clearing the flag itself.
				isNeedReverseFlash = false;







				// Only the full-log request (Send) takes this path. It waits for the flash to
				// finish, then either switches the arena to spectating (pvp_wait_result) or resets
				// the arena animations and lets the arena decide about the reward (pvp_result).
				if (rc.id == -5) {
					if (response.ContainsKey("pvp_wait_result")) {
						while (ActionManager.Instance.State.Flash.is_in_play_sv) {
							yield return new WaitForSeconds(0.1f);
						}
						UIFightPvpArena.Inst.isWatching = true;
						UIFightPvpArena.AnimationManager.SetNull();
					}else if (response.ContainsKey("pvp_result")) {
						while (ActionManager.Instance.State.Flash.is_in_play_sv) {
							yield return new WaitForSeconds(0.1f);
						}
						UIFightPvpArena.AnimationManager.SetNull();

						Log.Write("UIFightPvpArena.AnimationManager.SetNull () => UIFightPvpArena.Inst.CheckShowReward");
						UIFightPvpArena.Inst.CheckShowReward();
					}
				}


				// The lobby-status branch runs only when the arena is not in watching mode, so a
				// spectator never jumps back to the lobby from here.
				if (UIFightPvpArena.Inst.isWatching == false) {
					//Проверка статуса - драка, победа и поражение, дабы понять относится ли ответ с
					//текущей сценой
					if (rc.type == RequestType.Main || rc.type == RequestType.Update)
					{
						// Any one of these three keys means the reply describes the lobby, meaning
						// waiting, countdown or plain status.
						if (response.ContainsKey("pvp_status") || response.ContainsKey("pvp_wait") || response.ContainsKey("pvp_countdown"))
						{
							// A background Update poll must not pull the player out of another
							// screen. Outside PvPLobby it stops here and makes no UI change.
							if (rc.type == RequestType.Update && ActionManager.Instance.State.state != StateMachine.GameState.PvPLobby)
							{
								Debug.Log("Update failed");
								ActionManager.is_request_wait = false;
								yield break;
							}
							UIFightMain_PVP.PanelData data = new UIFightMain_PVP.PanelData();
							data.isFirstTimeShown = response.GetBoolean("php_tutorial");

							// The status object is taken from the first key present, in the order
							// pvp_status, pvp_wait, pvp_countdown. Only the countdown sets a wait
							// count of 5 and the seconds left.
							JSONObject pvp_status = null;
							if (response.ContainsKey("pvp_status"))
							{
								pvp_status = response.GetObject("pvp_status");
							}
							else if (response.ContainsKey("pvp_wait"))
							{
								pvp_status = response.GetObject("pvp_wait");
							}
							else if (response.ContainsKey("pvp_countdown"))
							{
								pvp_status = response.GetObject("pvp_countdown");
								data.PVP_wait_num = 5;
								data.PVP_wait_time = pvp_status.GetInt("time_left");
							}

							// в колизее побеждая выходит окошко наград
							if (response.ContainsKey("pvp_result"))
							{
								JSONObject pvp_result = response.GetObject("pvp_result");

								if (pvp_result.ContainsKey("rewards"))
								{
									JSONObject rewards = pvp_result.GetObject("rewards");
									int silver_all = 0;
									if (rewards.ContainsKey("silver_all"))
									{
										silver_all = rewards.GetInt("silver_all");
									}
									if (rewards.ContainsKey("silver_kill"))
									{
										data.PVP_result_reward_kill = rewards.GetInt("silver_kill");
									}
									if (rewards.ContainsKey("silver_kill_best"))
									{
										data.PVP_result_reward_kill_best = rewards.GetInt("silver_kill_best");
									}

									data.PVP_result_reward = silver_all - data.PVP_result_reward_kill - data.PVP_result_reward_kill_best;
								}
								if (pvp_result.ContainsKey("silver_limit"))
								{
									data.silver_limit = pvp_result.GetBoolean("silver_limit");
								}

								JSONArray pvp_result_players = pvp_result.GetArray("players");

								data.PVP_wait_num = 0;
								data.is_pvp_result = true;
								foreach (var player_ in pvp_result_players)
								{
									JSONObject player = new JSONObject(player_);
									UIFightMain_PVP.players pl = new UIFightMain_PVP.players();
									pl.img = player.GetString("img");
									pl.name = player.GetString("name");
									pl.rating = player.GetInt("rating");
									if (player.ContainsKey("myself"))
									{
										pl.myself = player.GetBoolean("myself");
									}

									if (player.ContainsKey("id"))
									{
										pl.id = player.GetInt("id");
									}

									if (player.ContainsKey("winner"))
									{
										pl.winner = player.GetBoolean("winner");
									}

									if (player.ContainsKey("points"))
									{
										pl.points = player.GetInt("points");
									}

									data.List_players.Add(pl);
								}
							}
							//если все же окажется что - то пришедшее в пвп статус , то будем использовать её вместо пвп результата
							else if (pvp_status.ContainsKey("players"))
							{
								JSONArray players = pvp_status.GetArray("players");
								data.PVP_wait_num = players.Length;

								foreach (var p_ in players)
								{
									JSONObject p = new JSONObject(p_);
									UIFightMain_PVP.players pl = new UIFightMain_PVP.players();
									pl.img = p.GetString("img");
									pl.name = p.GetString("name");
									pl.rating = p.GetInt("rating");
									if (p.ContainsKey("myself"))
									{
										pl.myself = p.GetBoolean("myself");
									}

									if (p.ContainsKey("id"))
									{
										pl.id = p.GetInt("id");
									}

									data.List_players.Add(pl);
								}
							}

							// затем что - то парсится, что интересна только лига и рейтинг игрока

							data.PVP_stat.league_id = pvp_status.GetInt("league_id");
							data.PVP_stat.rating = pvp_status.GetInt("rating");

							//вот это - награда за какой- то квест существующий только в колизее
							if (response.ContainsKey("pvp_task"))
							{
								// Task name, description and progress are always read.
								// PVP_TaskReward is created only when the task has a reward
								// object.
								JSONObject pvp_task = response.GetObject("pvp_task");
								data.PVP_Task = new UIFightMain_PVP.PanelData_pvp_Task();
								data.PVP_Task.name = pvp_task.GetString("name");
								data.PVP_Task.description = pvp_task.GetString("description");
								data.PVP_Task.progress_current = pvp_task.GetInt("progress_current");
								data.PVP_Task.progress_max = pvp_task.GetInt("progress_max");
								if (pvp_task.ContainsKey("reward"))
								{
									JSONObject pvp_task_reward = pvp_task.GetObject("reward");
									data.PVP_TaskReward = new UIFightMain_PVP.PanelData_pvp_TaskReward();
									data.PVP_TaskReward.gold = pvp_task_reward.GetInt("gold");
									data.PVP_TaskReward.exp = pvp_task_reward.GetInt("exp");
									data.PVP_TaskReward.diamond = pvp_task_reward.GetInt("diamond");
								}
							}

							// Waits at most 2 seconds of real time for a running flash to finish.
							// realtimeSinceStartup ignores Time.timeScale.
							float Start_wait = Time.realtimeSinceStartup;
							while (Time.realtimeSinceStartup - Start_wait < 2 && ActionManager.Instance.State.Flash.is_in_play_sv) {
								yield return new WaitForSeconds(0.1f);
							}


							Debug.Log("### ===================== 3");
							/// Запношение экрана колизея
							if(!UIReward_v4.isRewardActive) {
								// The state switches to PvPLobby only when no reward window is
								// open, and only after the lobby scene reports it is ready for
								// this request counter.
								while (!ActionManager.Instance.State.SceneReady("UIFightMain_PVP", Request_number)) {
									yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
								}
								ActionManager.Instance.State.state = StateMachine.GameState.PvPLobby;
							}
							// The panel data is applied even while the reward window is open, so
							// the lobby is already filled when the window closes.
							ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().Set(data);

							ActionManager.is_request_wait = false;
							yield break;
						}
					}
				}

				// The live fight screen is built for Main and Fight replies that contain
				// pvp_fight.
				if (rc.type == RequestType.Main || rc.type == RequestType.Fight)
				{
					if(response.ContainsKey("pvp_fight"))
					{
						Debug.Log("Обработка запроса колизея 2");
						JSONObject Arenainfo = response.GetObject("pvp_fight");
						JSONObject player = Arenainfo.GetObject("player");
						JSONObject player_fight = Arenainfo.GetObject("player");
						JSONObject enemy = Arenainfo.GetObject("target");
						UIFightMain_PVP.PanelData_fight data = new UIFightMain_PVP.PanelData_fight();
                        data.isSyncronus = rc.isSynchronus;

						data.enemies_left = Arenainfo.GetInt("players_left");
						data.player_name = player.GetString("player_name");
						// The player's own strength, defense and maximum health come from the
						// local Player. Only current health, damage and counters come from the
						// reply.
						data.player_strength = Player.strength;
						data.player_defense = Player.defense;
						data.player_health_max = Player.health;
						// The previous health is rebuilt as health_left plus last_damage. For
						// example, 80 left after 15 damage gives 95, which is where the health bar
						// starts.
						data.player_health = player.GetInt("health_left");
						//Корректируем здоровье до боя
						data.player_health_prev = data.player_health + player.GetInt("last_damage");
						data.attack_counter = player.GetInt("attack_count");
						//Плюс коррекция с нерсинхронным временем ударгов
						data.playerAttackNumber = player.GetInt("attack_number");
						// Adds attacks recorded locally since this request was queued, because
						// they are still in attacksTime. For example, a server count of 12 with 2
						// local attacks gives 14.
						data.playerAttackNumber += FightPVPcomponent.attacksTime.Count;

						if(player.ContainsKey("coef_rage")) {
							data.coefRage = player.GetFloat("coef_rage");
						}				
									
						if(player.ContainsKey("coef_punch")) {
							data.coefPunch = player.GetFloat("coef_punch");
						}				

						if (player.ContainsKey("dodge")) {
							data.is_can_dodge = player.GetBoolean("dodge");
						} else {
							data.is_can_dodge = false;
						}
						if (player.ContainsKey("dodge_cooldown")) {
							data.wait_dodge = player.GetInt("dodge_cooldown");
						}
						// The heal button is 2 when isCanHealing is true, otherwise 1 when
						// isCanHeal is true, otherwise 0.
						data.healButtonStat = 0;
						if (player.ContainsKey("isCanHealing") && player.GetBoolean("isCanHealing")) {
							data.healButtonStat = 2;
						}
						else if (player.ContainsKey("isCanHeal") && player.GetBoolean("isCanHeal")) {
							data.healButtonStat = 1;
						}

						data.player_texture_str = Arenainfo.GetString("player_avatar");

						// When the reply has no target, every enemy field keeps the
						// PanelData_fight default.
						if (enemy != null) {
							data.enemy_id = enemy.GetInt("player_id");
							data.enemy_name = enemy.GetString("name");
							data.enemy_strength = enemy.GetInt("strength");
							data.enemy_defense = enemy.GetInt("defense");
							data.enemy_health_max = enemy.GetInt("health");
							data.enemy_health = enemy.GetInt("health_left");
							data.enemy_health_prev = data.enemy_health + enemy.GetInt("last_damage");

							if (enemy.ContainsKey("last_damage_id")) {
								data.enemy_last_damage_id = enemy.GetInt("last_damage_id");
							}
							data.enemy_texture_str = enemy.GetString("avatar");
							if (enemy.ContainsKey("leader")) {
								data.enemy_force = enemy.GetBoolean("leader");
							}
							// A reply to Send_Switch (id -2) is always shown as an enemy switch,
							// and enemy_dodged is not read.
							if (rc.id == -2) {
								data.enemy_switched = true;
							}else if (enemy.ContainsKey("enemy_dodged")) {
								data.enemy_dodged = enemy.GetBoolean("enemy_dodged");
							}
							if (enemy.ContainsKey("coef_block")) {
								data.coefBlock = enemy.GetFloat("coef_block");
							}
							if (enemy.ContainsKey("coef_protect")) {
								data.coefProtect = enemy.GetFloat("coef_protect");
							}
							// When the reply has no dodge_time for the enemy, 1000 is used.
							if (enemy.ContainsKey("dodge_time")) {
								data.enemyDodgeTime = enemy.GetInt("dodge_time");
							}else{
								data.enemyDodgeTime = 1000;
							}
						}


						if(Arenainfo.ContainsKey("messages"))
						{
							JSONArray messages = Arenainfo.GetArray("messages");
							if(messages.Length > 0)
							{
								foreach(var mess_ in messages)
								{
									JSONObject mess = new JSONObject(mess_);
									UIFightMain_PVP.PanelData_fight_log log = new UIFightMain_PVP.PanelData_fight_log();

									log.id = mess.GetInt("id");
									log.code = mess.GetInt("code");
									log.player_id = mess.GetInt("player_id");
									log.player_name = mess.GetString("name");
									if (mess.ContainsKey("ab")) {
										log.ab = mess.GetString("ab");
									}
									log.damage = mess.GetInt("damage");
									log.value = mess.GetInt("value");
									log.target_id = mess.GetInt("target_id");
									log.target_name = mess.GetString("target_name");

									data.L_log.Add(log);
								}
							}
						}

						// Waits at most 1 real second while a flash is playing, or while the lobby
						// is in main mode with its animation state at 10 or higher.
						float Start_wait = Time.realtimeSinceStartup;

						//тупо ждем
						while (Time.realtimeSinceStartup - Start_wait < 1 && (ActionManager.Instance.State.Flash.is_in_play_sv ||
						                                                      (ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().Anim_state_sv >= 10 &&
						                                                      ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().is_main_mode))) {
							yield return new WaitForSeconds(0.1f);
						}


						// The arena is filled before the state switch below, so it already holds
						// this data when it becomes active.
						UIFightPvpArena.Set(UIFightPvpArena.BattleType.Colisey, data, false);

						Debug.Log("### ===================== 1");
						//экран боя
						if(!UIReward_v4.isRewardActive) {
							// The state changes to FightPvpArena only after the arena scene is
							// ready for this request counter, and never while the reward window is
							// open.
							while (!ActionManager.Instance.State.SceneReady("UIFightPvpArena", Request_number))
								yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
							ActionManager.Instance.State.state = StateMachine.GameState.FightPvpArena;
						}

						ActionManager.is_request_wait = false;
						yield break;
					}
				}

				// A Fight reply with pvp_status and no pvp_fight ends the player's own fight with
				// a win or a loss.
				if(rc.type == RequestType.Fight && response.ContainsKey("pvp_status"))
				{
						Debug.Log("Обработка запроса колизея 2222");
					UIFightMain_PVP.PanelData_fight data = new UIFightMain_PVP.PanelData_fight();
                    data.isSyncronus = rc.isSynchronus;

					JSONObject pvp_result = response.GetObject("pvp_result");
					if (response.ContainsKey("pvp_result"))
					{

						if (response.ContainsKey("pvp_result_messages"))
						{
							data.L_log = GetMessagesFromJSON(response.GetArray("pvp_result_messages"));
						}
						if (response.ContainsKey("pvp_result_target"))
						{
							JSONObject pvp_result_target = response.GetObject("pvp_result_target");
							data.enemy_id = pvp_result_target.GetInt("player_id");
							data.enemy_name = pvp_result_target.GetString("name");
							data.enemy_texture_str = pvp_result_target.GetString("avatar");
							data.enemy_strength = pvp_result_target.GetInt("strength");
							data.enemy_defense = pvp_result_target.GetInt("defense");
							data.enemy_health_max = pvp_result_target.GetInt("health");
							data.enemy_health = pvp_result_target.GetInt("health_left");
							data.enemy_health_prev = data.enemy_health + pvp_result_target.GetInt("last_damage");
						}

						// The first entry decides between WinFight and LoseFight. An empty array
						// calls neither.
						JSONArray j_pvp_result_players = response.GetObject("pvp_result").GetArray("players");

						foreach (var j_player in j_pvp_result_players)
						{
							JSONObject player = new JSONObject(j_player);
							// Only the first player entry is examined. A win is decided by the
							// values of both "myself" and "winner".
							if (player.ContainsKey("myself") && player.GetBoolean("myself") && player.ContainsKey("winner") && player.GetBoolean("winner"))
							{
								ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().WinFight(data);
							}
							else
							{
								ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().LoseFight(data);
							}
							break;
						}
					}
					else if(response.ContainsKey("pvp_wait_result"))
						ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().LoseFight();
				}else {
					//когда пришел пвп вейт резалт или пвп резалт
					if (rc.type == RequestType.Main || rc.type == RequestType.Fight)
					{
						// Reached by Main or Fight replies that did not take the
						// Fight-with-pvp_status branch above. Both waiting results and final
						// results are shown here.
						if (response.ContainsKey("pvp_wait_result") || response.ContainsKey("pvp_result"))
						{
							UIFightMain_PVP.PanelData data = new UIFightMain_PVP.PanelData();
							data.isFirstTimeShown = response.GetBoolean("php_tutorial");

							List<UIFightMain_PVP.PanelData_fight_log> L_log = new List<UIFightMain_PVP.PanelData_fight_log>();
							// The log comes from the wait result's messages when present,
							// otherwise from pvp_result_messages. If neither exists, the log stays
							// empty.
							if (response.ContainsKey("pvp_wait_result"))
							{
								JSONObject pvp_result = response.GetObject("pvp_wait_result");

								if (pvp_result.ContainsKey("messages"))
									L_log = GetMessagesFromJSON(pvp_result.GetArray("messages"));

								//тут игроки обновляются последнему игроку также сетят
								if (pvp_result.ContainsKey("players"))
								{
									JSONArray players_ = pvp_result.GetArray("players");
									foreach (var player_ in players_)
									{
										JSONObject p = new JSONObject(player_);
										UIFightMain_PVP.players pl = new UIFightMain_PVP.players();
										pl.img = p.GetString("img");
										pl.name = p.GetString("name");
										pl.rating = p.GetInt("rating");
										if (p.ContainsKey("myself"))
										{
											pl.myself = p.GetBoolean("myself");
										}
										if (p.ContainsKey("id"))
										{
											pl.id = p.GetInt("id");
										}
										if (p.ContainsKey("health_left"))
										{
											pl.health_left = p.GetInt("health_left");
										}
										if (p.ContainsKey("health_max"))
										{
											pl.health_max = p.GetInt("health_max");
										}

										data.List_players.Add(pl);
									}
								}
							}
							else if (response.ContainsKey("pvp_result_messages"))
							{
								L_log = GetMessagesFromJSON(response.GetArray("pvp_result_messages"));
							}

							if (response.ContainsKey("pvp_result"))
							{
								JSONObject pvp_result = response.GetObject("pvp_result");
								data.PVP_stat.league_id = pvp_result.GetInt("league_id");
								data.PVP_stat.rating = pvp_result.GetInt("rating");
							}
							else if (response.ContainsKey("pvp_wait_result"))
							{
								JSONObject pvp_result = response.GetObject("pvp_wait_result");
								data.PVP_stat.league_id = pvp_result.GetInt("league_id");
								data.PVP_stat.rating = pvp_result.GetInt("rating");
							}


							// There are three outcomes. In fight mode, the log is played as a lost
							// fight. When spectating or waiting, the arena switches to watching.
							// Otherwise the lobby shows the results.
							if (ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().is_fight_mode)
							{
								UIFightMain_PVP.PanelData_fight dat = new UIFightMain_PVP.PanelData_fight();
                                dat.isSyncronus = rc.isSynchronus;
								dat.L_log = L_log;

								if (response.ContainsKey("pvp_result_target"))
								{
									JSONObject pvp_result_target = response.GetObject("pvp_result_target");
									dat.enemy_id = pvp_result_target.GetInt("player_id");
									dat.enemy_name = pvp_result_target.GetString("name");
									dat.enemy_texture_str = pvp_result_target.GetString("avatar");
									dat.enemy_strength = pvp_result_target.GetInt("strength");
									dat.enemy_defense = pvp_result_target.GetInt("defense");
									dat.enemy_health_max = pvp_result_target.GetInt("health");
									dat.enemy_health = pvp_result_target.GetInt("health_left");
									dat.enemy_health_prev = dat.enemy_health + pvp_result_target.GetInt("last_damage");
								}

								//проигрывание урона от боя   
								ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().LoseFight(dat);

							}else if (UIFightPvpArena.Inst.isWatching || response.ContainsKey("pvp_wait_result"))
							{
								// The arena gets the parsed players and the log, so spectating
								// continues from the reply's messages.
								UIFightPvpArena.SetWatching(UIFightPvpArena.BattleType.Colisey, true, data.List_players, L_log);

								Debug.Log("### ===================== 2");

								if(!UIReward_v4.isRewardActive) {
									while (!ActionManager.Instance.State.SceneReady("UIFightPvpArena", Request_number))
										yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
									ActionManager.Instance.State.state = StateMachine.GameState.FightPvpArena;
								}
							}else{
								if(!UIReward_v4.isRewardActive) {
									while (!ActionManager.Instance.State.SceneReady("UIFightMain_PVP", Request_number))
										yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
								
									//выходим из боя в лобби
									ActionManager.Instance.State.state = StateMachine.GameState.PvPLobby;
								}
								// As in the status branch, the lobby data is set even when the
								// reward window kept the state from changing.
								ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().Set(data);

							}

							ActionManager.is_request_wait = false;
							yield break;
						}
					}


					//наградная бадя
					if (rc.type == RequestType.Main && response.ContainsKey("pvp_task_reward"))
					{
						// Only a Main reply such as the one from Send_Get_Reward triggers the
						// reward sound and panel.
						AudioManager.PlaySound(AudioManager.SoundList.Reward);
						ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().Set_get_reward();
					}
				}
			}
			else
			{
				// A null response raises is_need_resend and releases the wait in ProcessFinalize.
				// The request itself is not queued again here.
				ActionManager.is_need_resend = true;
				// Clearing the flag lets ProcessFinalize play the reverse flash even when the
				// server gave no reply.
				isNeedReverseFlash = false;
			}

			// Reached by every path that does not stop early, including the null-reply path.
			ActionManager.is_request_wait = false;
		}

		/// <summary>
		/// Процесс завершения битвы (окончание)
		/// </summary>
		/// <param name="isWin">выиграл ли</param>
		public void Inst_FinalizeBattle(bool isWin)
		{
			///запускаем корутин
			StartCoroutine(ProcessFinalize(isWin));
		}

		/// <summary>
		/// Статичный метод для окончания битвы
		/// </summary>
		public static void FinalizeBattle() {
			// With no argument, the battle is treated as won.
			FinalizeBattle (true);
		}

		/// <summary>
		/// Статичный метод для окончания битвы
		/// </summary>
		public static void FinalizeBattle(bool isWin) {
			// Uses the instance captured in ProcessRequest, since coroutines need a live
			// MonoBehaviour.
			Inst.Inst_FinalizeBattle(isWin);
		}

		/// <summary>
		/// Корутин окончания битвы
		/// </summary>
		/// <param name="isWin">Выиграл ли игрок</param>
		public IEnumerator ProcessFinalize(bool isWin) {
			// The sequence is: fade out, wait, mark a pending reply, queue the full-log request,
			// wait until that reply is processed and the flash is idle, then fade back in.
			Log.Write("ProcessFinalize 1");
			//тут и прекращение флеша , если все плохо ...
			if (isWin) {
				Log.Write("ProcessFinalize 2 win");
				// The fade only starts when play_stat is 1. A win fades towards the lobby, and a
				// loss fades to black.
				if(ActionManager.Instance.State.Flash.play_stat == 1)
					ActionManager.Instance.State.Flash.PlayForward(StateMachine.GameState.PvPLobby, false, 0.5f);
			}
			else {
				Log.Write("ProcessFinalize 2 lose");
				Debug.Log("MAZE ProcessFinalize");
				if(ActionManager.Instance.State.Flash.play_stat == 1)
					ActionManager.Instance.State.Flash.PlayForward(false, 0.5f, Color.black);
			}



			// Gives the fade 0.2 seconds to start before any request is queued.
			yield return new WaitForSeconds(0.2f);
			Log.Write("ProcessFinalize 3");
			// The flag is set before Send queues the request, so the reply to that request is what
			// clears it.
			isNeedReverseFlash = true;
			ActionManager.UnActualizeRequests();
			//посылаем запрос, после этого ранее актуализированные запросы считаются не актуальными
			Send();

			Log.Write("ProcessFinalize 4");

			// Polls every 0.2 seconds. Both conditions must be met: no flash running, and a
			// processed reply has cleared the flag.
			while (ActionManager.Instance.State.Flash.is_in_play_sv || isNeedReverseFlash) {
				yield return new WaitForSeconds(0.2f);
			}
			
			ActionManager.Instance.State.Flash.PlayReverse("PlayReverse 6");
			Log.Write("ProcessFinalize 5");
		}

		/// <summary>
		/// Turns a server message array into fight-log entries. An empty array gives an empty list,
		/// not null. Only the "ab" field is optional.
		/// </summary>
		private List<UIFightMain_PVP.PanelData_fight_log> GetMessagesFromJSON(MiniJSON.JSONArray messages)
		{
			List<UIFightMain_PVP.PanelData_fight_log> L_log = new List<UIFightMain_PVP.PanelData_fight_log>();
			if (messages.Length > 0)
			{
				foreach (var mess_ in messages)
				{
					JSONObject mess = new JSONObject(mess_);
					UIFightMain_PVP.PanelData_fight_log log = new UIFightMain_PVP.PanelData_fight_log();

					log.id = mess.GetInt("id");
					log.code = mess.GetInt("code");
					log.player_id = mess.GetInt("player_id");
					log.player_name = mess.GetString("name");
					if (mess.ContainsKey("ab"))
					{
						log.ab = mess.GetString("ab");
					}
					log.damage = mess.GetInt("damage");
					log.value = mess.GetInt("value");
					log.target_id = mess.GetInt("target_id");
					log.target_name = mess.GetString("target_name");

					L_log.Add(log);
				}
			}

			return L_log;
		}

		/// <summary>
		/// Подготовка панели ожидания 
		/// </summary>
		/// <param name="obj">JSONObject</param>
		private void PrepareWaitPanel(JSONObject obj) {
			// Acts only when pvp_wait_result has a players array. log_last_id becomes the largest
			// message id, for example 9 from ids 5, 9 and 7, or 0 when no message has an id.
			if (obj.ContainsKey("pvp_wait_result")) {
				JSONObject pvp_result = obj.GetObject("pvp_wait_result");
				if (pvp_result.ContainsKey("players")) {
					JSONArray players = pvp_result.GetArray("players");

					Debug.Log("PREPARE WAIT PANEL 1");
					UIFightMain_PVP.PanelData data = new UIFightMain_PVP.PanelData();
					foreach (var p_ in players) {
						JSONObject p = new JSONObject(p_);
						UIFightMain_PVP.players pl = new UIFightMain_PVP.players();
						pl.img = p.GetString("img");
						pl.name = p.GetString("name");
						pl.rating = p.GetInt("rating");
						if (p.ContainsKey("myself")) {
							pl.myself = p.GetBoolean("myself");
						}
						if (p.ContainsKey("id")) {
							pl.id = p.GetInt("id");
						}
						if (p.ContainsKey("health_left")) {
							pl.health_left = p.GetInt("health_left");
						}
						if (p.ContainsKey("health_max")) {
							pl.health_max = p.GetInt("health_max");
						}
						data.List_players.Add(pl);
					}

					//нахождение айдишника в id в messanges
					int log_last_id = 0;
					if (pvp_result.ContainsKey("messages")) {
						JSONArray messages = pvp_result.GetArray("messages");
						foreach (var m_ in messages) {
							JSONObject m = new JSONObject(m_);
							if (m.ContainsKey("id")) {
								int id = m.GetInt("id");
								if (id > log_last_id) {
									log_last_id = id;
								}
							}
						}
					}
					// With an empty players array an error is logged, and the wait panel is left
					// unchanged.
					if (data.List_players.Count > 0) {
						UIFightPvpArena.Inst.waitComponent.PreparePanel(data.List_players, log_last_id, true);
					} else {
						Debug.LogError("НЕТ ЭЛЕМЕНТОВ ??");
					}
				}
			}
		}
	}
}

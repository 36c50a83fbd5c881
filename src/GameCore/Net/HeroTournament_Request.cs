/*
 * Queues the hero-tournament API calls, sends them one at a time, and turns each JSON reply into
 * tournament-panel, fight-arena, final-watching or reward screens. Public Send* methods append a
 * RequestClass to a FIFO list, and Update starts one ProcessRequest coroutine per frame once
 * JSONWWW reports at least 0.2 s since the last request. ProcessRequest loads the tournament
 * scene, waits for the reply and the scene, and drops the result if ActionManager's request number
 * has moved on. It then sends the reply down one of several screen paths chosen by phase, user
 * status and request type. Pending attack timers come from FightPVPcomponent's shared list;
 * reward, last-target and watching state persist between requests.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Collections.Generic;

namespace GameCore.Net
{
    public class HeroTournament_Request : MonoBehaviour
    {



        #region русскодельничество
        /// <summary>
        /// Shared opponent id written into every attack URL; 0 is the state SwitchTargetId treats
        /// specially by clearing buffered attacks when leaving it.
        /// </summary>
        public static int target_id = 0;
        /// <summary>
        /// Last positive enemy id seen by FillFightData, reused as the counterpart in the synthetic
        /// final log entry when the reply has no log.
        /// </summary>
        private int lastTargetId = 0;
        private string lastTargetName = string.Empty;
        /// <summary>
        /// Reward held back during a fight so it can be shown after the fight ends; frags, stage
        /// and isQual are copied into data only when it is displayed.
        /// </summary>
        public class RewardData
        {
            public UI.UIReward_v4.PanelData data;
            public int frags = 0;
            public int stage = 1;
            public bool isQual = false;
        }
        /// <summary>
        /// Non-null means a Fight reply carried a reward; ProcessRequest then skips the arena
        /// branches and ProcessFinalize shows and clears it.
        /// </summary>
        private RewardData rewardRemember;
        /// <summary>
        /// Guard so at most one FinalizeFinalWatching coroutine runs; a Main reply also resets it.
        /// </summary>
        private bool isFinalizeFinalWatching = false;

        /// <summary>
        /// Selects how ProcessRequest routes the reply; Fight replies can open or refresh the
        /// arena, Main, Enter and UpdateCouner call different panel setters, History only refreshes
        /// history.
        /// </summary>
        private enum RequestType
        {
            Main,
            Enter,
            UpdateCouner,
            Fight,

            Update,
            History
        }

        /// <summary>
        /// FIFO queue drained by Update, one entry per frame, so requests reach the server in the
        /// order the Send* methods were called.
        /// </summary>
        private List<RequestClass> requsts = new List<RequestClass>();
        /// <summary>
        /// One queued call: relative URL (appended to server_api), optional form body, routing type
        /// and a numeric variant id.
        /// </summary>
        class RequestClass
        {
            public string url = null;
            public WWWForm form = null;
            public RequestType type;
            /// <summary>
            /// Variant code passed to FillFightData: 1/2 update, 3/4 change, 5/6 dodge and heal, 7
            /// suicide, -1 for non-fight calls; values 3 and 4 mark an enemy switch.
            /// </summary>
            public int id = -1;
            /// <summary>
            /// Number of attack timers sent in this request's timeList.
            /// </summary>
            public int attackCount = 0;
            public RequestClass(string url_set, WWWForm form_set, RequestType type_set, int id_set)
            {
                url = url_set;
                form = form_set;
                type = type_set;
                id = id_set;
            }
            public RequestClass() { }
        }
        #endregion








        static HeroTournament_Request InstVal = null;
        /// <summary>
        /// Lazily fetched once through ActionManager.Request and cached in InstVal; static helpers
        /// such as SwitchTargetId and FinalizeBattle go through this.
        /// </summary>
        public static HeroTournament_Request Inst
        {
            get
            {
                if (InstVal == null)
                {
					InstVal = Common.ActionManager.Request<HeroTournament_Request>();
                }
                return InstVal;
            }
        }

        #region REQUESTS

        /// <summary>
        /// Log cursor sent as lastLog; values of 0 or below from FightPVPcomponent are reported as
        /// 0, so the server never gets a negative cursor.
        /// </summary>
        public static int lastLogId
        {
            get
            {
				int lid = UI.FightMain_PVP.FightPVPcomponent.lastMessageId;
                if (lid <= 0)
                    return 0;
                return lid;
            }
        }
        // Update is called once per frame
        void Update()
        {

            // Starts at most one request per frame and only after JSONWWW's 0.2 s spacing, so a
            // burst of Send* calls is spread over several frames.
            if (requsts.Count > 0)
            {
                if (JSONWWW.TimeFromLastRequest >= 0.2f)
                {
                    RequestClass rc = requsts[0];
                    // Removed before the coroutine starts so the same entry is not started again
                    // next frame.
                    requsts.Remove(requsts[0]);
                    StartCoroutine(ProcessRequest(rc));
                }
            }

        }
        /// <summary>
        /// Queues the main tournament status call; its reply updates the main panel and switches
        /// the game state there unless a reward is on screen.
        /// </summary>
        public void Send()
        {
            RequestClass rc = new RequestClass("/api/tourney", null, RequestType.Main, -1);
            requsts.Add(rc);
        }
        /// <summary>
        /// Queues the join call; the reply is routed to UIHeroTournament.SetEnter.
        /// </summary>
        public void SendEnter()
        {
            RequestClass rc = new RequestClass("/api/tourney/in", null, RequestType.Enter, -1);
            requsts.Add(rc);
        }
		/// <summary>
		/// Live reference to FightPVPcomponent.attacksTime, so clearing it here also clears the
		/// fight component's buffer.
		/// </summary>
		public static List<int> attackTimers{
			get{
				return UI.FightMain_PVP.FightPVPcomponent.attacksTime;
			}
		}

		/// <summary>
		/// Changes the opponent, first flushing buffered attacks so they are sent with the old
		/// target_id, because the URL is built inside SendBattle_Update before target_id is
		/// reassigned.
		/// </summary>
		public static void SwitchTargetId(int newId){
			if (target_id != newId) {
				// Leaving target 0 discards buffered timers instead of sending them.
				if (target_id == 0) {
					//if we leave undead condition
					UI.FightMain_PVP.FightPVPcomponent.attacksTime.Clear();
				}
				

				// Only flush when there is something to send; an empty list would queue a plain
				// lastLog refresh instead.
				if (attackTimers.Count > 0) {
					Inst.SendBattle_Update();
				}
				target_id = newId;
			}
		}
		/// <summary>
		/// Builds a JSON-style integer array by hand, for example timers 120 and 340 give
		/// "[120,340]", and adds the count (2 here) to the component's currentPunchNum.
		/// </summary>
		public static string  timersToJson(List<int> timers){
			string r = "[";
			for (int i = 0; i < timers.Count; i++) {
				if(i != 0)
					r += "," + timers[i];
				else
					r += timers[i];
			}
			r += "]";
			UI.FightMain_PVP.FightPVPcomponent.currentPunchNum += timers.Count;
			return r;
		}
        /// <summary>
        /// Queues a fight refresh: id 1 without attacks, id 2 with the buffered timers, target and
        /// lastLog in the query string.
        /// </summary>
        public void SendBattle_Update()
        {
			// No pending attacks, so only the log cursor is sent and targetId is left out.
			if (attackTimers.Count == 0) {
				//request without attacks
				RequestClass rc = new RequestClass ("/api/tourney?lastLog=" + HeroTournament_Request.lastLogId, null, RequestType.Fight, 1);
				requsts.Add (rc);
				return;
			}
			// The timer list is serialized into the URL now, so clearing the buffer afterwards
			// does not lose it.
			RequestClass rc2 = new RequestClass("/api/tourney/attack?lastLog=" + HeroTournament_Request.lastLogId + "&targetId=" + target_id + "&timeList=" + (timersToJson(attackTimers)), null, RequestType.Fight, 2);
            rc2.attackCount = attackTimers.Count;
            requsts.Add(rc2);
			// Cleared after queuing so the same timers are not sent twice; this also empties
			// FightPVPcomponent's shared list.
			attackTimers.Clear ();
        }

        /// <summary>
        /// Same shape as SendBattle_Update against the change endpoint, with ids 3 and 4;
        /// FillFightData reads these ids as an enemy switch when the target changes.
        /// </summary>
        public void SendBattle_Switch()
        {
			if (attackTimers.Count == 0) {
				//request without attacks
				RequestClass rc = new RequestClass ("/api/tourney/change?lastLog=" + HeroTournament_Request.lastLogId, null, RequestType.Fight, 3);
				requsts.Add (rc);
				return;
			}
			RequestClass rc2 = new RequestClass("/api/tourney/change?lastLog=" + HeroTournament_Request.lastLogId + "&targetId=" + target_id + "&timeList=" + (timersToJson(attackTimers)), null, RequestType.Fight, 4);
            rc2.attackCount = attackTimers.Count;
            requsts.Add(rc2);
			attackTimers.Clear ();
        }

        /// <summary>
        /// Dodge endpoint with ids 5 and 6; when the target changes FillFightData marks the enemy
        /// as dodged rather than switched.
        /// </summary>
        public void SendBattle_Dodge()
        {
			if (attackTimers.Count == 0) {
				//request without attacks
				RequestClass rc = new RequestClass ("/api/tourney/dodge?lastLog=" + HeroTournament_Request.lastLogId, null, RequestType.Fight, 5);
				requsts.Add (rc);
				return;
			}
			RequestClass rc2 = new RequestClass("/api/tourney/dodge?lastLog=" + HeroTournament_Request.lastLogId + "&targetId=" + target_id + "&timeList=" + (timersToJson(attackTimers)), null, RequestType.Fight, 6);
            rc2.attackCount = attackTimers.Count;
            requsts.Add(rc2);
			attackTimers.Clear ();
        }
		/// <summary>
		/// Healing endpoint; shares ids 5 and 6 with dodge, so a target change after a heal is also
		/// flagged as a dodge.
		/// </summary>
		public void SendBattle_Heal()
		{
			if (attackTimers.Count == 0) {
				//request without attacks
				RequestClass rc = new RequestClass ("/api/tourney/healing?lastLog=" + HeroTournament_Request.lastLogId, null, RequestType.Fight, 5);
				requsts.Add (rc);
				return;
			}
			RequestClass rc2 = new RequestClass("/api/tourney/healing?lastLog=" + HeroTournament_Request.lastLogId + "&targetId=" + target_id + "&timeList=" + (timersToJson(attackTimers)), null, RequestType.Fight, 6);
			rc2.attackCount = attackTimers.Count;
			requsts.Add(rc2);
			attackTimers.Clear ();
		}

		/// <summary>
		/// Sends no timers or log cursor; id 7 only matters to FillFightData's switch check, where
		/// it counts as not switched.
		/// </summary>
		public void SendBattle_TestSuicide()
		{
			RequestClass rc2 = new RequestClass ("/api/tourney/suicide", null, RequestType.Fight, 7);
			requsts.Add (rc2);
		}







        /// <summary>
        /// Routed as Main, so the reply refreshes the main tournament panel.
        /// </summary>
        public void SendBonus()
        {
            RequestClass rc = new RequestClass("/api/tourney/bonus", null, RequestType.Main, -1);
            requsts.Add(rc);
        }
        public void SendClean()
        {
            RequestClass rc = new RequestClass("/api/tournamentApi/clean", null, RequestType.Main, -1);
            requsts.Add(rc);
        }
        /// <summary>
        /// The History type makes ProcessRequest update the history panel and then call
        /// CheckShowHistory.
        /// </summary>
        public void SendHistory()
        {
            RequestClass rc = new RequestClass("/api/tourney/history", null, RequestType.History, -1);
            requsts.Add(rc);
        }

        /// <summary>
        /// Bypasses the queue and starts the test coroutine at once.
        /// </summary>
        public void SendTestStart(int secs)
        {
            StartCoroutine(ProcessRequestTestStart(secs));
        }

        /// <summary>
        /// Runs one queued request and maps the JSON reply to a screen; every path that finishes
        /// clears ActionManager.is_request_wait.
        /// </summary>
        private IEnumerator ProcessRequest(RequestClass rc)
        {
			// Snapshot of the global request counter; if another action bumps it while this one
			// waits, the reply is discarded.
			int Request_number = Common.ActionManager.Request_number;

			// The tournament scene starts loading in parallel with the web request, so both waits
			// overlap.
			Common.StateMachine.LoadScene("UIHeroTournament");

            JSONWWW www = new JSONWWW(Data.AppplicationData.server_api + rc.url, rc.form);
            while (www.processing)
                yield return 0;
            MiniJSON.JSONObject response = www.GetResponse();
            www.Dispose();
            www = null;
			// Polls the scene at StateMachine.V_waitfor_scene intervals until it reports ready for
			// this request number.
			while (!Common.ActionManager.Instance.State.SceneReady ("UIHeroTournament", Request_number)) {
				yield return new WaitForSeconds (Common.StateMachine.V_waitfor_scene);
			}
			// A newer action has started, so this reply is stale and no UI is touched.
			if (Request_number != Common.ActionManager.Request_number) {
				yield break;
			}


            // A null reply sets is_need_resend instead of changing screens.
            if (response != null)
            {
                // History can arrive at the top level for any request type; the second SetHistory
                // argument is true only for History requests.
                if (response.ContainsKey("tourneyHistory"))
                {
                    MiniJSON.JSONObject tourneyHistory = response.GetObject("tourneyHistory");
                    GameCore.UI.HeroTournament.UIHeroTournament.Inst.SetHistory(SetUpHistory(tourneyHistory), rc.type == RequestType.History);
                    // A reward in the history block takes over the whole reply: the reward is
                    // shown or remembered and nothing else is parsed.
                    if (tourneyHistory.ContainsKey("reward"))
                    {
                        ShowReward(tourneyHistory.GetObject("reward"), rc.type);
                        Common.ActionManager.is_request_wait = false;
                        yield break;
                    }
                }
                // History requests skip tourney parsing and go to CheckShowHistory.
                if ((rc.type == RequestType.Main || rc.type == RequestType.Enter || rc.type == RequestType.UpdateCouner || rc.type == RequestType.Fight))
                {
                    if (response.ContainsKey("tourney"))
                    {
                        // A Main reply first marks the reward screen inactive, so the state
                        // switches below are not held back by an old reward.
                        if (rc.type == RequestType.Main)
                            UI.UIReward_v4.isRewardActive = false;
                        MiniJSON.JSONObject tourney = response.GetObject("tourney");

                        // For non-Fight requests the reward screen replaces everything; for Fight
                        // the reward is only remembered and parsing continues.
                        if (tourney.ContainsKey("reward"))
                        {
                            ShowReward(tourney.GetObject("reward"), rc.type);
                            if (rc.type != RequestType.Fight)
                            {
                                Common.ActionManager.is_request_wait = false;
                                yield break;
                            }
                        }
                        // A nested history block is applied the same way as the top-level one.
                        if (tourney.ContainsKey("history"))
                        {
                            MiniJSON.JSONObject tourneyHistory = tourney.GetObject("history");
                            GameCore.UI.HeroTournament.UIHeroTournament.Inst.SetHistory(SetUpHistory(tourneyHistory), rc.type == RequestType.History);
                        }

                        UI.HeroTournament.UIHeroTournament.PanelData pdata = new UI.HeroTournament.UIHeroTournament.PanelData();
                        pdata.phase = tourney.GetInt("phase");
                        // Phases 2 and 3 set isWaitHistory.
                        if (pdata.phase > 1 && pdata.phase < 4)
                        {
                            UI.HeroTournament.UIHeroTournament.isWaitHistory = true;
                        }
                        pdata.time_left = tourney.GetInt("timeLeft");
                        pdata.curRound = tourney.GetInt("curRound");
                        pdata.totalMemberCount = tourney.GetInt("inCount");
                        pdata.isQualRound = tourney.DefGetBool("isQualRound", false);
                        pdata.aliveCmdCnt = tourney.DefGetInt("aliveCmdCnt", 0);
                        pdata.aliveUsersCnt = tourney.DefGetInt("aliveUsersCnt", 0);
                        pdata.cmdAliveUsersCnt = tourney.DefGetInt("cmdAliveUsersCnt", 0);
                        if (tourney.ContainsKey("type"))
                        {
                            MiniJSON.JSONObject typeData = tourney.GetObject("type");
                            pdata.tornTypeData.typeId = typeData.GetInt("typeId");
                            pdata.tornTypeData.winners = typeData.GetInt("winners");
                            pdata.tornTypeData.members = typeData.GetInt("members");
                            pdata.tornTypeData.useBet = typeData.DefGetBool("useBet", false);
                            // Types 4 and 5 both read the strength cap and warning text from the
                            // tourney object itself, not from the type object.
                            if (pdata.tornTypeData.typeId == 4)
                            {
                                pdata.tornTypeData.maxStrengthLimit = tourney.GetInt("strengthAllow");
                                pdata.tornTypeData.warningMessage = tourney.GetString("message");
                            }
                            if (pdata.tornTypeData.typeId == 5)
                            {
                                pdata.tornTypeData.maxStrengthLimit = tourney.GetInt("strengthAllow");
                                pdata.tornTypeData.warningMessage = tourney.GetString("message");
                            }
                        }
                        if (tourney.ContainsKey("user"))
                            pdata.tornUserData = FillUserData(tourney.GetObject("user"));
                        if (tourney.ContainsKey("target"))
                            pdata.tornTargetData = FillUserData(tourney.GetObject("target"));
                        // Stored in a static so it is kept across requests that leave the key out.
                        if (tourney.ContainsKey("roundTimeLeft"))
                        {
                            UI.HeroTournament.UIHeroTournament.roundFinTimeStat = tourney.GetInt("roundTimeLeft");
                        }

                        // Outside phase 3 the round-win marker is reset; inside it the marker
                        // stores the round, plus 100 once a qualifier status has been recorded.
                        if (pdata.phase != 3)
                            UI.HeroTournament.UIHeroTournament.tornRoundWinStat = 0;
                        else
                        {
                            // Status 3 sets the marker once per round: old 3 with curRound 3 is
                            // unchanged, old 3 with curRound 4 becomes 4, old 103 with curRound 4
                            // becomes 104, and isTornRoundWinStat is raised only when it changes.
                            if (pdata.tornUserData.status == 3)
                            {
                                int oldTornStat = UI.HeroTournament.UIHeroTournament.tornRoundWinStat;
                                // Matches both the plain round and the round offset by 100, so a
                                // repeated reply for the same round does not raise the flag again.
                                if (oldTornStat != pdata.curRound && oldTornStat - 100 != pdata.curRound)
                                {
                                    if (oldTornStat < 100)
                                        UI.HeroTournament.UIHeroTournament.tornRoundWinStat = pdata.curRound;
                                    else
                                        UI.HeroTournament.UIHeroTournament.tornRoundWinStat = pdata.curRound + 100;
                                    UI.HeroTournament.UIHeroTournament.isTornRoundWinStat = true;
                                }
                            }
                            else
                            {
                                // In a qualification round status 4 sets the marker to 100, so the
                                // next status-3 update stores curRound + 100.
                                if (pdata.isQualRound)
                                {
                                    if (pdata.tornUserData.status == 4)
                                        UI.HeroTournament.UIHeroTournament.tornRoundWinStat = 100;
                                }
                            }
                        }

                        // Team roster used for the panel and, in final watching, as the player
                        // list for UpdateFinalWait.
                        if (tourney.ContainsKey("usersInCommand"))
                        {
                            MiniJSON.JSONArray data = tourney.GetArray("usersInCommand");
                            foreach (object item in data)
                            {
                                MiniJSON.JSONObject mitem = new MiniJSON.JSONObject(item);
                                UI.HeroTournament.UIHeroTournament.PanelDataHeroData tdata = new UI.HeroTournament.UIHeroTournament.PanelDataHeroData();
                                tdata.id = mitem.GetInt("id");
                                tdata.name = mitem.GetString("name");
                                tdata.totalStats = mitem.GetInt("sumStats");
                                tdata.healthCur = mitem.GetInt("curHealth");
                                tdata.healthMax = mitem.GetInt("health");
                                if (mitem.ContainsKey("ava"))
                                    tdata.avatar = mitem.GetString("ava");
                                pdata.listHeroes.Add(tdata);
                            }
                        }
                        // The three log arrays are parsed the same way: log feeds the live fight,
                        // finalLog the final-watching screen, roundLog the round panel.
                        if (tourney.ContainsKey("log"))
                        {
                            MiniJSON.JSONArray data = tourney.GetArray("log");
                            foreach (object item in data)
                            {
                                MiniJSON.JSONObject mitem = new MiniJSON.JSONObject(item);
                                pdata.listLogs.Add(GetLogData(mitem));
                            }
                        }

                        if (tourney.ContainsKey("finalLog"))
                        {
                            MiniJSON.JSONArray data = tourney.GetArray("finalLog");
                            foreach (object item in data)
                            {
                                MiniJSON.JSONObject mitem = new MiniJSON.JSONObject(item);
                                pdata.listFinalLogs.Add(GetLogData(mitem));
                            }
                        }


                        if (tourney.ContainsKey("roundLog"))
                        {
                            MiniJSON.JSONArray data = tourney.GetArray("roundLog");
                            foreach (object item in data)
                            {
                                MiniJSON.JSONObject mitem = new MiniJSON.JSONObject(item);
                                pdata.listRoundLogs.Add(GetLogData(mitem));
                            }
                        }


                        Debug.Log("### ====================== " + pdata.tornUserData.status);

						// Phases 0 and 1 always refresh the main panel first; later branches may
						// still switch to other screens.
						if (pdata.phase == 0 || pdata.phase == 1) {
							GameCore.UI.HeroTournament.UIHeroTournament.Inst.Set (pdata);
							if (!UI.UIReward_v4.isRewardActive) {
								Common.ActionManager.Instance.State.state = Common.StateMachine.GameState.HeroTournamentMain;
							}
						}
                        // Final-watching entry: no held reward, first round, phase above 2 and
                        // status 5 or 6 opens the arena in watch mode and ends here.
                        if(rewardRemember == null && pdata.curRound == 1 && pdata.phase>2)
                        {
                            if(pdata.tornUserData.status == 5 || pdata.tornUserData.status == 6)
                            {
                                Debug.Log("Экран просмотра финального боя");
                                Common.StateMachine.LoadScene("UIFightPvpArena");
                                while (!Common.ActionManager.Instance.State.SceneReady("UIFightPvpArena", Request_number)) { yield return new WaitForSeconds(Common.StateMachine.V_waitfor_scene); }

                                UpdateFinalWait(pdata);
                                Common.ActionManager.is_request_wait = false;
                                yield break;
                            }
                        }
                        // The live fight screen is considered only without a held reward, outside
                        // phase 4, and for statuses other than 6 and 3.
                        if (rewardRemember == null &&
                            (pdata.phase != 4) &&   //не показываем таблицу по бои
                            (pdata.tornUserData.status != 6) &&
                            //при смерти человеку в группе
                            !(pdata.tornUserData.status == 3)
                            )
                        {
							// Fight requests, or phase 3 with status 4, open the arena with
							// isFinal false, so no synthetic log or win/lose flag is added.
							if (rc.type == Net.HeroTournament_Request.RequestType.Fight || ((pdata.phase == 3) && (pdata.tornUserData.status == 4))) {
								Common.StateMachine.LoadScene ("UIFightPvpArena");
                                while (!Common.ActionManager.Instance.State.SceneReady("UIFightPvpArena", Request_number)) { yield return new WaitForSeconds(Common.StateMachine.V_waitfor_scene); }

                                var u_UIFightMain_PVP_PanelData_fight = FillFightData(pdata, rc.id, false);
                                UIFightPvpArena.Set(UIFightPvpArena.BattleType.Turnament, u_UIFightMain_PVP_PanelData_fight, false);
                                if (!UI.UIReward_v4.isRewardActive)
                                {
									Common.ActionManager.Instance.State.state = Common.StateMachine.GameState.FightPvpArena;
								}
                                Common.ActionManager.is_request_wait = false;
                                yield break;
							}
                        }

						// Reached when no earlier branch returned: Main, Enter and UpdateCouner
						// each use their own panel setter.
						Debug.Log ("ПРОМЕЖУТОЧНЫЙ ЭКРАН  (rewardRemember == null) " + (rewardRemember==null));
						if (rc.type == Net.HeroTournament_Request.RequestType.Main) {
							GameCore.UI.HeroTournament.UIHeroTournament.Inst.Set (pdata);
						} else if (rc.type == Net.HeroTournament_Request.RequestType.Enter) {
							GameCore.UI.HeroTournament.UIHeroTournament.Inst.SetEnter (pdata);
						} else if (rc.type == Net.HeroTournament_Request.RequestType.UpdateCouner) {
							GameCore.UI.HeroTournament.UIHeroTournament.Inst.SetUpdateCounter (pdata);
						}

						// A Main reply also releases the final-watching guard so a later final can
						// start a new watch.
						if (rc.type == Net.HeroTournament_Request.RequestType.Main) {
							if (!UI.UIReward_v4.isRewardActive) {
								Common.ActionManager.Instance.State.state = Common.StateMachine.GameState.HeroTournamentMain;
							}
                            isFinalizeFinalWatching = false;
                        }
						else
						{
							// Fight replies that reach here get the finished-fight view with
							// isFinal true.
							if (rc.type == Net.HeroTournament_Request.RequestType.Fight && pdata.phase != 4)
                            {
                                // These two conditions together cover every phase other than 3,
                                // plus phase 3 with status 3, 4, 5 or 6; in each case the same
                                // finished-fight data is built.
                                if ((pdata.phase != 3) || (pdata.tornUserData.status == 6) || (pdata.tornUserData.status == 5))
                                {
                                    var gg_fight_data = FillFightData(pdata, rc.id, true);
                                    UIFightPvpArena.Set(UIFightPvpArena.BattleType.Turnament, gg_fight_data, isFinished: true);
                                }
                                //рапорт одиночника
                                else if ((pdata.phase == 3) && ((pdata.tornUserData.status == 3) || (pdata.tornUserData.status == 4)) )//(Рапортовщик=3)
								{
                                    var gg_fight_data = FillFightData(pdata, rc.id, true);
                                    UIFightPvpArena.Set(UIFightPvpArena.BattleType.Turnament, gg_fight_data, isFinished: true);
								}
							}

							// Phase 4 Fight replies either continue final watching or show the
							// result, depending on whether watching is already active.
							if (rc.type == Net.HeroTournament_Request.RequestType.Fight && pdata.phase == 4) {
                                // While watching, the log is appended and a single finalizer waits
                                // for the wait panel to finish before returning to the main panel.
                                if (UIFightPvpArena.Inst.isWatching)
                                {
                                    Debug.Log("Экран ожидания финального боя");
                                    Common.StateMachine.LoadScene("UIFightPvpArena");
                                    while (!Common.ActionManager.Instance.State.SceneReady("UIFightPvpArena", Request_number)) { yield return new WaitForSeconds(Common.StateMachine.V_waitfor_scene); }
                                    UpdateFinalWait(pdata);
                                    Inst_FinalizeFinalWatching(pdata);
                                }
                                else
                                {
                                    // Not watching: stay in the arena if already there, otherwise
                                    // fall back to the main tournament panel.
                                    if (Common.ActionManager.Instance.State.state == Common.StateMachine.GameState.FightPvpArena)
                                    {
                                        var gg_fight_data = FillFightData(pdata, rc.id, true);
                                        UIFightPvpArena.Set(UIFightPvpArena.BattleType.Turnament, gg_fight_data, true);
                                    }
                                    else
                                    {
                                        GameCore.UI.HeroTournament.UIHeroTournament.Inst.Set(pdata);
                                        if (!UI.UIReward_v4.isRewardActive)
                                            Common.ActionManager.Instance.State.state = Common.StateMachine.GameState.HeroTournamentMain;
                                    }
                                }




                            }
                        }
                    }
                }
                else if (rc.type == RequestType.History)
                {
                    // History replies end by asking the panel whether to show the history view.
                    GameCore.UI.HeroTournament.UIHeroTournament.Inst.CheckShowHistory();
                }
            }
            else
            {
                // Marks the action for resending.
                Common.ActionManager.is_need_resend = true;
            }
			// Clears the wait flag on the normal exit; the earlier exits clear it themselves,
			// except the stale-reply exit.
			Common.ActionManager.is_request_wait = false;
        }

        /// <summary>
        /// Builds a roster entry from whichever of name, ava and id are present; missing keys leave
        /// the object's defaults.
        /// </summary>
        private UI.HeroTournament.UIHeroTournament.PanelDataHeroData FillHeroData(MiniJSON.JSONObject obj)
        {
            UI.HeroTournament.UIHeroTournament.PanelDataHeroData gg = new UI.HeroTournament.UIHeroTournament.PanelDataHeroData();
            if (obj.ContainsKey("name"))
                gg.name = obj.GetString("name");
            if (obj.ContainsKey("ava"))
                gg.avatar = obj.GetString("ava");
            if (obj.ContainsKey("id"))
                gg.id = obj.GetInt("id");
            return gg;
        }

        /// <summary>
        /// Converts a user or target JSON object into panel data; most fields stay at the object's
        /// defaults when their key is absent.
        /// </summary>
        private UI.HeroTournament.UIHeroTournament.PanelDataUserData FillUserData(MiniJSON.JSONObject obj)
        {
            UI.HeroTournament.UIHeroTournament.PanelDataUserData user_data = new UI.HeroTournament.UIHeroTournament.PanelDataUserData();
            if (obj.ContainsKey("status"))
                user_data.status = obj.GetInt("status");
            // round and the four ability values default to 0 through DefGetInt.
            user_data.round = obj.DefGetInt("round", 0);
            if (obj.ContainsKey("name"))
                user_data.userName = obj.GetString("name");
            if (obj.ContainsKey("ava"))
                user_data.avatar = obj.GetString("ava");
            if (obj.ContainsKey("curHealth"))
                user_data.healthCur = obj.GetInt("curHealth");
            if (obj.ContainsKey("health"))
                user_data.healthMax = obj.GetInt("health");
            if (obj.ContainsKey("defense"))
                user_data.def = obj.GetInt("defense");
            if (obj.ContainsKey("strength"))
                user_data.str = obj.GetInt("strength");
            if (obj.ContainsKey("id"))
                user_data.id = obj.GetInt("id");
            if (obj.ContainsKey("hasBonus"))
                user_data.hasBonus = obj.GetBoolean("hasBonus");
            if (obj.ContainsKey("attackersCount"))
                user_data.attackersNum = obj.GetInt("attackersCount");
            if (obj.ContainsKey("hitNumber"))
                user_data.hitNum = obj.GetInt("hitNumber");
            if (obj.ContainsKey("bonusPrice"))
                user_data.bonusPrice = obj.GetInt("bonusPrice");
            user_data.abilityRage = obj.DefGetInt("rageValue", 0);
            user_data.abilityPunch = obj.DefGetInt("punchValue", 0);
            user_data.abilityBlock = obj.DefGetInt("blockValue", 0);
            user_data.abilityProtect = obj.DefGetInt("protectValue", 0);
            // Heal button state: 2 when isCanHealing is true, else 1 when isCanHeal is true, else
            // 0; isCanHealing wins when both are true.
            user_data.healButtonStat = 0;
            if (obj.ContainsKey("isCanHealing") && obj.GetBoolean("isCanHealing"))
                user_data.healButtonStat = 2;
            else if (obj.ContainsKey("isCanHeal") && obj.GetBoolean("isCanHeal"))
                user_data.healButtonStat = 1;

            // Defaults to -1, which FillFightData reads as dodge unavailable.
            user_data.dodge_cooldown = obj.DefGetInt("dodgeCd", -1);
            return user_data;
        }

        /// <summary>
        /// Builds arena fight data from the parsed tournament panel; requesId comes from
        /// RequestClass.id, and isFinal adds a synthetic log entry when the reply has no log and
        /// sets the win/lose flags.
        /// </summary>
        private UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight FillFightData(UI.HeroTournament.UIHeroTournament.PanelData tornData, int requesId, bool isFinal)
        {
			UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight gg = new UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight ();
            gg.player_name = tornData.tornUserData.userName;
            gg.player_health = tornData.tornUserData.healthCur;
            gg.player_texture_str = tornData.tornUserData.avatar;
            gg.player_health_max = tornData.tornUserData.healthMax;
            gg.player_defense = tornData.tornUserData.def;
            gg.player_strength = tornData.tornUserData.str;
            gg.player_hasBonus = tornData.tornUserData.hasBonus;
            gg.wait_dodge = tornData.tornUserData.dodge_cooldown;
            gg.healButtonStat = tornData.tornUserData.healButtonStat;
            // A cooldown of 0 or more means dodge is offered; the -1 default hides it.
            gg.is_can_dodge = gg.wait_dodge >= 0;


            gg.enemy_id = tornData.tornTargetData.id;

            gg.enemy_name = tornData.tornTargetData.userName;
            gg.enemy_health = tornData.tornTargetData.healthCur;
            gg.enemy_texture_str = tornData.tornTargetData.avatar;
            gg.enemy_health_max = tornData.tornTargetData.healthMax;
            gg.enemy_defense = tornData.tornTargetData.def;
            gg.enemy_strength = tornData.tornTargetData.str;
            gg.enemy_hasBonus = tornData.tornTargetData.hasBonus;
            gg.enemyDodgeTime = tornData.tornTargetData.dodge_cooldown;


            // Only positive enemy ids are remembered, so a reply without a target keeps the
            // previous name for the synthetic log.
            if (gg.enemy_id > 0)
            {
                lastTargetId = gg.enemy_id;
                lastTargetName = gg.enemy_name;
            }

            // Server hit count plus locally buffered attacks not yet sent, for example 7 sent and
            // 2 pending gives 8 + 1 = 9 shown.
            gg.playerAttackNumber = tornData.tornUserData.hitNum;
			gg.playerAttackNumber += UI.FightMain_PVP.FightPVPcomponent.attacksTime.Count;

            gg.attack_counter = tornData.tornUserData.attackersNum;
            // Ability values arrive as percentages and are stored as fractions, for example 25
            // becomes 0.25.
            gg.coefRage = (float)tornData.tornUserData.abilityRage * 0.01f;
            gg.coefPunch = (float)tornData.tornUserData.abilityPunch * 0.01f;
            gg.coefBlock = (float)tornData.tornUserData.abilityBlock * 0.01f;
            gg.coefProtect = (float)tornData.tornUserData.abilityProtect * 0.01f;

			// Compares against the target currently held by the tournament panel; if that panel
			// has no data, neither flag is set.
			if (GameCore.UI.HeroTournament.UIHeroTournament.Inst.panel_data != null)
            {
				if (gg.enemy_id != GameCore.UI.HeroTournament.UIHeroTournament.Inst.panel_data.tornTargetData.id)
                {
                    //смена оппонента
                    //smena == 3 : change
                    //smena == 5 : dodge
                    gg.enemy_switched = (requesId == 3 || requesId == 4);
                    // Any target change not caused by a change request (ids 3 or 4) is shown as a
                    // dodge, including heal, update and suicide ids.
                    gg.enemy_dodged = !gg.enemy_switched;
                }
            }

            gg.enemies_left = tornData.cmdAliveUsersCnt;
            // Tracks the highest kept log id so a synthetic entry can be numbered above it.
            int lastLogNumber = 0;
            if (tornData.listLogs.Count > 0)
            {
                foreach (UI.HeroTournament.UIHeroTournament.PanelData_FightLog logItem in tornData.listLogs)
                {
                    UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight_log logAttackData = new UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight_log();
                    logAttackData.ConvertFromHeroTornament(logItem);
                    // Entries with code 1000 or higher are dropped from the arena log after
                    // conversion.
                    if (logAttackData.code < 1000)
                    {
                        if (lastLogNumber < logAttackData.id)
                            lastLogNumber = logAttackData.id;
                        gg.L_log.Add(logAttackData);
                    }
                }
            }
            else if(isFinal)//фиктивное сообщение
            {
                // Result source: a held reward's winner flag if present, otherwise status 3 or 4
                // counts as a win.
                bool isWin = false;
                if (rewardRemember != null)
                    isWin = rewardRemember.data.state;
                else
                {
                    if (tornData.tornUserData.status == 3 || tornData.tornUserData.status == 4)
                        isWin = true;
                }
                UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight_log fakeLog = new UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight_log();
                // Numbered after the client cursor, for example lastLogId 41 gives 42, so the
                // arena treats it as new.
                fakeLog.id = lastLogId + 1;
                if(fakeLog.id <= lastLogNumber)
                    fakeLog.id = lastLogNumber + 1;
                fakeLog.code = 5;

                // On a win the player is shown striking the last remembered target; on a loss the
                // player is the target.
                if (isWin)
                {
                    fakeLog.player_id = Data.Player.player_id;
                    fakeLog.target_id = lastTargetId;
                    fakeLog.target_name = lastTargetName;
                }
                else
                {
                    // The attacker is taken from the first log entry aimed at the player; without
                    // one it is the last remembered target.
                    bool isInTop = false;
                    if (tornData.listLogs.Count > 0)
                    {
                        foreach (UI.HeroTournament.UIHeroTournament.PanelData_FightLog logItem in tornData.listLogs)
                        {
                            if (logItem.to_id == Data.Player.player_id)
                            {
                                fakeLog.player_id = logItem.from_id;
                                fakeLog.player_name = logItem.from_name;
                                fakeLog.target_id = Data.Player.player_id;
                                fakeLog.target_name = Data.Player.player_name;
                                isInTop = true;
                                break;
                            }
                        }
                    }
                    if(!isInTop)
                    {
                        fakeLog.player_id = lastTargetId;
                        fakeLog.player_name = lastTargetName;
                        fakeLog.target_id = Data.Player.player_id;
                        fakeLog.target_name = Data.Player.player_name;
                    }
                }
                gg.L_log.Add(fakeLog);
            }

            // Uses the same win rule as the synthetic entry so the flags match its direction.
            if (isFinal)
            {
                //Last Win
                bool isWin = false;
                if (rewardRemember != null)
                    isWin = rewardRemember.data.state;
                else
                {
                    if (tornData.tornUserData.status == 3 || tornData.tornUserData.status == 4)
                        isWin = true;
                }


                gg.isWinLog = isWin;
                gg.isLoseLog = !isWin;
            }




            return gg;
        }

        /// <summary>
        /// Maps one server log entry to panel log data; id becomes num, event becomes action, and
        /// val defaults to 0.
        /// </summary>
        private UI.HeroTournament.UIHeroTournament.PanelData_FightLog GetLogData(MiniJSON.JSONObject item)
        {
            UI.HeroTournament.UIHeroTournament.PanelData_FightLog logData = new UI.HeroTournament.UIHeroTournament.PanelData_FightLog();
            if (item.ContainsKey("id"))
                logData.num = item.GetInt("id");
            if (item.ContainsKey("from"))
                logData.from_id = item.GetInt("from");
            if (item.ContainsKey("from_name"))
                logData.from_name = item.GetString("from_name");
            if (item.ContainsKey("to"))
                logData.to_id = item.GetInt("to");
            if (item.ContainsKey("to_name"))
                logData.to_name = item.GetString("to_name");
            if (item.ContainsKey("event"))
                logData.action = item.GetInt("event");
            // Missing val becomes 0 instead of throwing.
            logData.value = item.DefGetInt("val", 0);
            return logData;
        }

        /// <summary>
        /// Builds a reward panel from whichever currency, experience, ore and item keys are
        /// present; ore maps to mifril.
        /// </summary>
        private void ShowReward(MiniJSON.JSONObject reward, RequestType rt)
        {
            UI.UIReward_v4.PanelData rd = new UI.UIReward_v4.PanelData();
            rd.type = UI.UIReward_v4.RewardType.HeroTournament;

            if (reward.ContainsKey("gold"))
                rd.gold = reward.GetInt("gold");
            if (reward.ContainsKey("silver"))
                rd.silver = reward.GetInt("silver");
            if (reward.ContainsKey("exp"))
                rd.exp = reward.GetInt("exp");
            if (reward.ContainsKey("ore"))
                rd.mifril = reward.GetInt("ore");
            if (reward.ContainsKey("items"))
                rd.FillItemsData(reward.GetArray("items"));
            Debug.Log("Информацию о награде заполнили.");
            int frags = reward.DefGetInt("frags", 0);
            int stage = reward.DefGetInt("round", 0);
            // deadInQual makes the displayed round -1 instead of the reward's round value.
            bool isQual = false;
            if (reward.ContainsKey("deadInQual"))
                isQual = reward.GetBoolean("deadInQual");
            if (reward.ContainsKey("winner"))
                rd.state = reward.GetBoolean("winner");
            else
                rd.state = false;

            // Outside a fight the reward is shown at once; during a fight it replaces any earlier
            // held reward and waits for ProcessFinalize.
            if (rt != RequestType.Fight)
            {
                rd.frags = frags;
                if (isQual) rd.round = -1; else rd.round = stage;

                UI.UIReward_v4.inst.Set(rd);
            }
            else
            {
                // frags and stage are stored apart from data and copied in only when the reward is
                // shown.
                rewardRemember = new RewardData();
                rewardRemember.data = rd;
                rewardRemember.frags = frags;
                rewardRemember.stage = stage;
                rewardRemember.isQual = isQual;
            }
        }

        /// <summary>
        /// Converts a history object into panel data; startTime and countPlayers are read without
        /// defaults, while type and the three hero lists are optional.
        /// </summary>
        private UI.HeroTournament.UIHeroTournament.PanelDataHistory SetUpHistory(MiniJSON.JSONObject tourneyHistory)
        {
            UI.HeroTournament.UIHeroTournament.PanelDataHistory history = new UI.HeroTournament.UIHeroTournament.PanelDataHistory();
            // Read with GetInt, unlike the optional keys below that are checked first.
            history.startTime = tourneyHistory.GetInt("startTime");
            history.countPlayers = tourneyHistory.GetInt("countPlayers");
            if (tourneyHistory.ContainsKey("type"))
            {
                MiniJSON.JSONObject typeData = tourneyHistory.GetObject("type");
                history.tornTypeData.typeId = typeData.GetInt("typeId");
                history.tornTypeData.winners = typeData.GetInt("winners");
                history.tornTypeData.members = typeData.GetInt("members");
                history.tornTypeData.useBet = typeData.DefGetBool("useBet", false);
            }
            if (tourneyHistory.ContainsKey("winners"))
            {
                MiniJSON.JSONArray data = tourneyHistory.GetArray("winners");
                foreach (object item in data)
                {
                    MiniJSON.JSONObject mitem = new MiniJSON.JSONObject(item);
                    history.winners.Add(FillHeroData(mitem));
                }
            }
            if (tourneyHistory.ContainsKey("finalists"))
            {
                MiniJSON.JSONArray data = tourneyHistory.GetArray("finalists");
                foreach (object item in data)
                {
                    MiniJSON.JSONObject mitem = new MiniJSON.JSONObject(item);
                    history.finalists.Add(FillHeroData(mitem));
                }
            }
            if (tourneyHistory.ContainsKey("halfFinalist"))
            {
                MiniJSON.JSONArray data = tourneyHistory.GetArray("halfFinalist");
                foreach (object item in data)
                {
                    MiniJSON.JSONObject mitem = new MiniJSON.JSONObject(item);
                    history.halfFinalist.Add(FillHeroData(mitem));
                }
            }
            return history;
        }

        /// <summary>
        /// Asks the server to start a type-5 test tournament after secs seconds, then queues a main
        /// refresh.
        /// </summary>
        private IEnumerator ProcessRequestTestStart(int secs)
        {
            // In the Windows editor short delays are cut to 6 seconds, for example 20 becomes 6
            // while 45 is left as is.
            if (Application.platform == RuntimePlatform.WindowsEditor && secs < 30)
                secs = 6;

            JSONWWW www = new JSONWWW(Data.AppplicationData.server_api + "/tournament?start=" + secs + "&type=5", null);
            while (www.processing)
                yield return 0;
            Debug.Log("Test Start Request = " + www.GetTextWWW());
            www.Dispose();
            www = null;
            // Goes through the queue, so the refresh waits for Update's spacing.
            Send();
        }
        #endregion

        /// <summary>
        /// Static entry point so fight code can end a tournament battle without holding the
        /// instance.
        /// </summary>
        public static void FinalizeBattle(bool isWin)
        {
            Inst.Inst_FinalizeBattle(isWin);
        }

        public void Inst_FinalizeBattle(bool isWin)
        {
            StartCoroutine(ProcessFinalize(isWin));
        }

        /// <summary>
        /// Fades to white on a win or black on a loss, waits for the fade, then either shows the
        /// held reward or requests fresh tournament data.
        /// </summary>
        public IEnumerator ProcessFinalize(bool isWin)
        {
            Debug.Log("ProcessFinalize = " + isWin);
            if (isWin)
                Common.ActionManager.Instance.State.Flash.PlayForward(false, 0.5f, Color.white);
            else
                Common.ActionManager.Instance.State.Flash.PlayForward(false, 0.5f, Color.black);

            // Polls every 0.1 s until the flash stops playing, so the reward never appears
            // mid-fade.
            while (Common.ActionManager.Instance.State.Flash.is_in_play_sv)
            {
                yield return new WaitForSeconds(0.1f);
            }

            // A reward held during the fight is now completed, shown and cleared, and the flash is
            // reversed.
            if (rewardRemember != null)
            {
                rewardRemember.data.frags = rewardRemember.frags;
                // Same round rule as ShowReward: a qualification death shows -1.
                if (rewardRemember.isQual) rewardRemember.data.round = -1; else rewardRemember.data.round = rewardRemember.stage;
                UI.UIReward_v4.inst.Set(rewardRemember.data);

                rewardRemember = null;
                Common.ActionManager.Instance.State.Flash.PlayReverse("PlayReverse 7");
            }
            else
            {
                // Without a reward, pending actions are invalidated and a fresh Main request is
                // queued through ActionManager.
                Common.ActionManager.UnActualizeRequests();
                Common.ActionManager.RequestAdd(() =>
                {
                    GameCore.Common.ActionManager.Request<HeroTournament_Request>().Send();
                });
            }
        }

        /// <summary>
        /// Prepares or updates the final-battle watching screen from a parsed reply: roster from
        /// listHeroes, log from listFinalLogs newer than the cursor.
        /// </summary>
        private void UpdateFinalWait(UI.HeroTournament.UIHeroTournament.PanelData response)
        {
            Debug.Log("Wait screen");

            //receive players data
            List<UI.FightMain_PVP.UIFightMain_PVP.players> list_p = new List<UI.FightMain_PVP.UIFightMain_PVP.players>();
            // The roster is rebuilt on every call, so health bars follow the latest reply.
            foreach (GameCore.UI.HeroTournament.UIHeroTournament.PanelDataHeroData item in response.listHeroes)
            {
                UI.FightMain_PVP.UIFightMain_PVP.players dB = new UI.FightMain_PVP.UIFightMain_PVP.players();
                dB.id = item.id;
                dB.name = item.name;
                dB.health_left = item.healthCur;
                dB.health_max = item.healthMax;
                dB.img = item.avatar;
                list_p.Add(dB);
            }

            // First entry into watching sets up the wait panel and moves the message cursor to the
            // newest final-log entry.
            if (!UIFightPvpArena.Inst.isWatching)
            {
			
                // Highest num among the final logs, or 0 when there are none.
                int lastMessageId =0;
                //rebuild UI

                foreach (UI.HeroTournament.UIHeroTournament.PanelData_FightLog item in response.listFinalLogs)
                {
                    if (item.num > lastMessageId) lastMessageId = item.num;
                }

                UIFightPvpArena.Inst.waitComponent.PreparePanel(list_p, lastMessageId, false);

                // Status 6 marks the watcher as alive; SetWatching below receives whether status
                // is 5.
                UIFightPvpArena.Inst.isWatchingAlive = response.tornUserData.status == 6;


                UIFightPvpArena.Inst.isWatching = true;
                // With the cursor at the newest entry, the log built below on this first call only
                // holds entries newer than that.
                UI.FightMain_PVP.FightPVPcomponent.lastMessageId = lastMessageId;

                if (UI.FightMain_PVP.FightPVPcomponent.lastMessageId < lastLogId)
                    UI.FightMain_PVP.FightPVPcomponent.lastMessageId = lastLogId;
                Debug.Log("Wait screen 1");
            }

            //receive log
            List<UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight_log> log = new List<UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight_log>();
            // Only entries past the shared cursor are converted, so repeated replies do not replay
            // old events.
            foreach (GameCore.UI.HeroTournament.UIHeroTournament.PanelData_FightLog item in response.listFinalLogs)
            {
                if (item.num > lastLogId)
                {

                    UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight_log dB = new UI.FightMain_PVP.UIFightMain_PVP.PanelData_fight_log();
                    dB.ConvertFromHeroTornament(item);
                    // Code 8 is shown as code 10 in the watching log.
                    if (dB.code == 8)
                        dB.code = 10;
                    log.Add(dB);
                }
            }

            // A reward screen that is ready to close is released, clearing the arena's animation
            // manager.
            if (UI.UIReward_v4.isReadyToClose)
            {
                UIFightPvpArena.AnimationManager.SetNull();
                UI.UIReward_v4.isRewardActive = false;
            }
            // While a reward is on screen the watching view and state change are deferred to a
            // later reply.
            if (!UI.UIReward_v4.isRewardActive)
            {
                UIFightPvpArena.SetWatching(UIFightPvpArena.BattleType.Turnament, response.tornUserData.status == 5, list_p, log);


                Common.ActionManager.Instance.State.state = Common.StateMachine.GameState.FightPvpArena;
                Debug.Log("Wait screen 2");
            }
        }

        /// <summary>
        /// Starts the finalizer only if none is running.
        /// </summary>
        public void Inst_FinalizeFinalWatching(UI.HeroTournament.UIHeroTournament.PanelData pdata)
        {
            if (isFinalizeFinalWatching)
                return;
            StartCoroutine(FinalizeFinalWatching(pdata));
        }

        /// <summary>
        /// Waits for the wait panel, checked every 0.2 s, then returns to the main tournament panel
        /// unless a reward is active.
        /// </summary>
        public IEnumerator FinalizeFinalWatching(UI.HeroTournament.UIHeroTournament.PanelData pdata)
        {
            isFinalizeFinalWatching = true;
            // Polls a static flag on UIFightMain_WaitPanel; if it never becomes true, this
            // coroutine and its guard stay active.
            while (!UI.FightMain_PVP.UIFightMain_WaitPanel.isReadyToFin)
            {
                yield return new WaitForSeconds(0.2f);
            }
            GameCore.UI.HeroTournament.UIHeroTournament.Inst.Set(pdata);
            if (!UI.UIReward_v4.isRewardActive)
            {
                Common.ActionManager.Instance.State.state = Common.StateMachine.GameState.HeroTournamentMain;
            }
            // Releases the guard so a later phase-4 reply can start a new finalizer.
            isFinalizeFinalWatching = false;
        }




    }
}

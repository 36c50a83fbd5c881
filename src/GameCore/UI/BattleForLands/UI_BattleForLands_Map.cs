/*
 * Drives a three-land castle map for a timed clan battle, built from server JSON. The JSON is
 * parsed into PanelData, which holds one capital and four castles per land as PanelDataCastle
 * entries. Init then hands each entry to a castle anchor on screen. Every frame, Update counts
 * down a polling interval to ask the server for a fresh state or start the battle transition. It
 * also refreshes the timer label and enter buttons and, during registration, scrolls the map to
 * the land the player has joined. Static members expose the single map instance, the last status
 * and a shared pulse value to other battle panels.
 */
using System.Collections.Generic;
using I2.Loc;
using MiniJSON;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.Tooltip;
using UnityEngine;

namespace GameCore.UI.BattleForLands {
	public class UI_BattleForLands_Map : MonoBehaviour {
		#region Data

	#region Source
		public const string colorTagBlack = "[000000]";

		/// <summary>
		/// Number of lands; each land has exactly one capital.
		/// </summary>
		public const int capitalsCount = 3;

		/// <summary>
		/// Castles per land besides the capital, so each land has five anchors: index 0 for the
		/// capital and 1 to 4 for castles.
		/// </summary>
		public const int castlesCount = 4;

		/// <summary>
		/// When the countdown drops below this many seconds (15 minutes), entering castles becomes
		/// possible and polling runs twice as often.
		/// </summary>
		public const int timeToEnter = /*sec*/ 900;

		/// <summary>
		/// Base polling interval in seconds used by ForceTimerReset.
		/// </summary>
		public const float timeForceUpdate = /*sec*/ 6;
        #endregion

		#region Set Static
		/// <summary>
		/// Cached instance backing Inst.
		/// </summary>
		private static UI_BattleForLands_Map InstVal ;
		
		/// <summary>
		/// Most recent full state passed to Init; it stays null until then, and Update and
		/// UpdateTimer do nothing while it is null.
		/// </summary>
		private PanelData lastPanelData;
		#endregion

		#region Obliged Objects
		/// <summary>
		/// Last battle phase from the server, compared against BattleEnterPhases values.
		/// </summary>
		public static int currentStatus = 0;

		/// <summary>
		/// Shared phase value kept between 0 and 2; see getCommonTweener.
		/// </summary>
		private static float commonTweener = 0.0f;
		
		
		public UILabel labelLand_0, labelLand_1, labelLand_2;
		
		public UnityEngine.GameObject panelMap;
		public UILabel labelTimer;
		public UnityEngine.GameObject objHistoryButton;
		
		[HeaderAttribute("Расположение замков", order = 1)]
		public UI_BattleForLands_Castles[] anchorCastles_0 = new UI_BattleForLands_Castles[castlesCount];
		public UI_BattleForLands_Castles[] anchorCastles_1 = new UI_BattleForLands_Castles[castlesCount];
		public UI_BattleForLands_Castles[] anchorCastles_2 = new UI_BattleForLands_Castles[castlesCount];

		public FENNOVO_Scroller mapScroller ;
		public TweenPosition tpScroll ;

		//динамический словарь - id замка : объект Unity
		public static Dictionary<int, UI_BattleForLands_Castles> dictOfCastles = new Dictionary<int, UI_BattleForLands_Castles>();
		#endregion

		#region Minor Data
		private float tForceUpdate = 0.0f;

		/// <summary>
		/// Battle countdown, loaded from PanelData.timeToStart.
		/// </summary>
		private GameCore.Data.Player.CoolDown timer = new Player.CoolDown();

		/// <summary>
		/// Lets the registration auto-scroll run once per stay in that phase.
		/// </summary>
		private bool canScroll = true;
		#endregion

        #endregion

        #region SeT
        /// <summary>
        /// Reports false until Init has stored a state.
        /// </summary>
        public static bool isClanOut {
			get { 
				if (Inst.lastPanelData == null) {
					return false;
				}

				return Inst.lastPanelData.isClanOut;
			}
        }
		/// <summary>
		/// Fetched lazily from the GameObject of UI_BattleForLands.Inst and then cached.
		/// </summary>
		public static UI_BattleForLands_Map Inst {
			get {
				if (InstVal == null) {
					InstVal = UI_BattleForLands.Inst.GetComponent<UI_BattleForLands_Map>();
				}
				return InstVal;
			}
		}
		
		public static string timerValue {
			get { return Inst.timer.textValue;  }
		}
		public static bool timerEnterState {
			// True inside the 900-second enter window.
			get { return Inst.timer.cooldown < timeToEnter; }
		}
		
		/// <summary>
		/// Marks as entered only the castle whose id matches and clears all others. Null slots are
		/// skipped, and capitals are not changed.
		/// </summary>
		public static void SwitchEnteredCastle(int newCastleId) {
			if (Inst.lastPanelData == null) {
				return;
			}

			foreach (var castle in Inst.lastPanelData.castles) {
				if (castle == null) {
					continue;
				}

				castle.isEntered = castle.castleId == newCastleId;
			}
		}
		
		/// <summary>
		/// Reads as a triangle wave. After the setter wraps the value into 0 to 2, the getter
		/// mirrors values above 1. For example, 1.3 reads as 0.7. Update adds deltaTime times 0.3
		/// each frame, so one full 0 to 1 to 0 cycle takes about 6.7 seconds.
		/// </summary>
		public static float getCommonTweener {
			get { 		
				if (commonTweener > 1.0f) {
					return 1.0f - (commonTweener-1.0f);
				}
				return commonTweener;
			}
			
			set {
				// The setter adds to the stored value rather than replacing it.
				commonTweener += value;
				
				while (commonTweener > 2.0f) {
					commonTweener -= 2.0f;
				}
			}
		}
		#endregion
		#region GeT

		#region from Source
        /// <summary>
        /// Returns null when no anchor is registered for the id.
        /// </summary>
        public static Sprite GetCastleSprite(int id) {
            if (dictOfCastles.ContainsKey(id)) {
                return dictOfCastles[id].sprCastle.sprite2D;
            }
            return null;
        }
        #endregion

        //from_UI данные ,из пришедшего с сервака джейСОНа
		#region From UI
        public class PanelData {
			#region Initial Data

			public int timeToStart;
			public bool serverReady;
			public int status;

			public int countOur;
			public int countEnemies;
			public int countClans;

			public bool isRecorded;
			public bool isWinner;
			public bool isDead;
			public bool isClanOut;

			public bool hasLandInfo;
			/// <summary>
			/// Capitals and castles are kept in separate arrays. Castle slots are flattened as land
			/// index times four plus castle index.
			/// </summary>
			public PanelDataCastle[] castleData = new PanelDataCastle[capitalsCount * castlesCount + capitalsCount];
			public PanelDataCastle[] capitals = new PanelDataCastle[capitalsCount];
			public PanelDataCastle[] castles = new PanelDataCastle[castlesCount * capitalsCount];
            #endregion

            #region Main Inits

            /// <summary>
            /// Fields missing from the JSON keep their defaults: false for the flags read with
            /// DefGetBool. hasLandInfo stays false when there is no "lands" array.
            /// </summary>
            public PanelData(JSONObject throne) {
				timeToStart = 0;

				//время показываем в целых секундах, округляя до ближайшего,
				//т.е. 5с351мс = 5 секунд
				//	 0 мс = 0 секунд
				timeToStart = (throne.GetInt("time") + 500) / 1000;
				serverReady = throne.DefGetBool("ok", false);
				status = throne.GetInt("status");
				countOur = throne.GetInt("count_our");
				countEnemies = throne.GetInt("count_enemies");
				countClans = throne.GetInt("count_clans");
				isRecorded = throne.DefGetBool("recorded", false);
				isWinner = throne.DefGetBool("is_winner",false);
				isClanOut = throne.DefGetBool("is_clan_out",false);
				isDead = throne.DefGetBool("is_dead",false);

				if (throne.ContainsKey("lands")) {
					hasLandInfo = true;

					JSONArray landsArray = throne.GetArray("lands");
					int k = 0;
					foreach (object objLand in landsArray) {
						// Lands beyond the third are ignored, so capitals never overflows.
						if (k >= capitalsCount) {
							break;
						}

						JSONObject land = new JSONObject(objLand);

						//пишем данные о столице
						capitals[k] = new PanelDataCastle(land);

						JSONArray castlesArray = land.GetArray("castles");

						int i = 0;
						foreach (object objCastle in castlesArray) {
							// Castles beyond the fourth in a land are ignored.
							if (i >= castlesCount) {
								break;
							}

							JSONObject castle = new JSONObject(objCastle);

							Debug.LogFormat("Castle name = {0}", castle.GetString("name"));

							// For example, the third castle (i = 2) of the second land (k = 1)
							// goes to slot 6.
							this.castles[k * castlesCount + i] = new PanelDataCastle(castle);

							i++;
						}

						k++;
					}
				}
			}
            #endregion
        }
        #endregion
        //from_map данные ,из пришедшего с сервака кастла
        #region From Map
        public class PanelDataCastle {
			/// <summary>
			/// Both ids stay -1 only when the constructor is not reached; the constructor always
			/// overwrites them from "id" and "land_id".
			/// </summary>
			public int landId = -1;
			public int castleId = -1; //если -1 -> столица-прототип

			public string castleName;
			public string castleNameB;
			public string castleBonus;
			public int castleBonusExp;
			public int castleBonusDiamonds;
			public int castleBonusGold;
			public string capitalBonus;
			
			public bool isCanEnter;// в замок может записаться

			public bool isBattleInProcess;// идёт ли битва
			public bool isEntered;// записался ли :)
			public string deniedMessage;// сообщение отказ

			public int countClans;
			public int countFriends;
			public int countEnemies;

			//король
			public int kingId = -1;
			public string kingName;
			public string kingAvatar;
			public string kingState;
			public bool isKingMan;
			
			//клан короля
			public int clanId = -1;
			public int clanGerb;
			public string clanName;

			/// <summary>
			/// Parses one capital or castle from a server object.
			/// </summary>
			public PanelDataCastle(JSONObject response) {
				castleId = response.GetInt("id");
				landId = response.GetInt("land_id");

				// A "name" key marks a castle. Otherwise the land name keys are used, which is the
				// capital case.
				if (response.ContainsKey("name")) { //для замков
					this.castleName = response.GetString("name");
					this.castleNameB = response.GetString("name3");
				} else { //для столицы
					this.castleName = response.GetString("land_name");
					this.castleNameB = response.GetString("land_name4");
				}

				#region Bonuses                
                        // Ids of zero or below read the land bonus keys, so the bonus choice
                        // depends on the id rather than on the "name" key.
                        if(castleId > 0) {
					this.castleBonus = response.GetString("bonus");
					this.castleBonusExp = response.GetInt("exp");
					this.castleBonusDiamonds = response.GetInt("diamond");
					this.castleBonusGold = response.GetInt("gold");
				} else {
					this.castleBonus = response.GetString("bonus_land");
					this.castleBonusExp = response.GetInt("exp_land");
					this.castleBonusDiamonds = response.GetInt("diamond_land");
					this.castleBonusGold = response.GetInt("gold_land");
				}

				#endregion

				isCanEnter = response.DefGetBool("can_recorded", false);
				isEntered = response.DefGetBool("recorded", false);

				countClans = response.GetInt("count_clans");
				countFriends = response.GetInt("count_our");
				countEnemies = response.GetInt("count_enemies");
				deniedMessage = response.DefGetString("denied_message", null);

				if (response.ContainsKey("king")) {
					JSONObject king = response.GetObject("king");

					kingId = king.GetInt("id");
					kingName = king.GetString("name");
					kingState = king.GetString("who");
					// Gender code 0 is treated as male.
					isKingMan = king.GetInt("gender") == 0;

					// Falls back to the player's default avatar string when "ava" is absent.
					kingAvatar = king.DefGetString("ava", Player.str_avatar);
				}

				// Without "king_clan", clanId stays -1.
				if (response.ContainsKey("king_clan")) {
					JSONObject clan = response.GetObject("king_clan");

					clanId = clan.GetInt("id");
					clanGerb = clan.GetInt("ava_id");
					clanName = clan.GetString("name");
				}
			}
		}
        #endregion

        #endregion

        #region Main

        /// <summary>
        /// Prepares the button on each of the five anchors (capital plus four castles) in all three
        /// lands.
        /// </summary>
        void Awake () {
			for (int i = 0; i < castlesCount + 1; i++) {
				anchorCastles_0[i].InitBtn();
				anchorCastles_1[i].InitBtn();
				anchorCastles_2[i].InitBtn();
			}
		}
		
		/// <summary>
		/// OnEnable and OnDisable reset this object's TweenScale so a half-finished scale animation
		/// does not carry over.
		/// </summary>
		void OnEnable () {
			GeneralPrefs.SetTweensToNull(true, this.GetComponent<TweenScale>());
        }
        void OnDisable () {
			GeneralPrefs.SetTweensToNull(true, this.GetComponent<TweenScale>());

			// Stops any running auto-scroll so it does not resume when the panel is shown again.
			tpScroll.enabled = false;
		}

		// Update is called once per frame
		void Update () {
			// The shared pulse advances even while the map panel is hidden.
			getCommonTweener = Time.deltaTime * 0.3f;
			
			if (!panelMap.gameObject.activeSelf) {
				return;
			}
			if (lastPanelData == null) {
				return;
			}

			// Polling countdown. When it expires, a cooldown above 3 requests a normal update,
			// while 1 or less starts the battle transition. At 2 to 3 nothing is sent. The poll
			// then reruns after a fixed 3 seconds instead of going through ForceTimerReset.
			if (tForceUpdate > 0.0f) {
				tForceUpdate -= Time.deltaTime;

				if (tForceUpdate <= 0.0f) {
					if (timer.cooldown > 3) {
						ActionManager.RequestAdd(()=>ActionManager.Request<BattleForLandsRequest>().SendMainUpdate(),"Throne");
					} else if (timer.cooldown <= 1) {
						TimeToBattleGo();
					}

					tForceUpdate = 3.0f;
				}
			} else {
				// With no poll pending, a finished countdown asks for an update only when no other
				// request is queued, which avoids stacking duplicates every frame.
				if (timer.cooldown <= 0 && ActionManager.RequestCount == 0) {
					ActionManager.RequestAdd(()=>ActionManager.Request<BattleForLandsRequest>().SendMainUpdate(),"Throne");
				}
			}

			UpdateTimer();

			// Enter buttons on all fifteen anchors follow the enter window.
			for (int i = 0; i < castlesCount + 1; i++) {
				anchorCastles_0[i].UpdateEnterStatus(timer.cooldown < timeToEnter);
				anchorCastles_1[i].UpdateEnterStatus(timer.cooldown < timeToEnter);
				anchorCastles_2[i].UpdateEnterStatus(timer.cooldown < timeToEnter);
			}

			//если таймер готов к битве и статус таков
			if (timerEnterState && currentStatus == (int)BattleEnterPhases.REGISTER) {//переходим к замку, куда уже записались по сигналу с сервера
				// Scrolls to the first land whose first castle anchor shows the enter indicator.
				// If none does, canScroll stays true so the check repeats on later frames.
				if (canScroll) {
					canScroll = false;

					if (anchorCastles_0[1].objEnterIndicator.activeSelf) {
						AutoScroll(1);
					} else if (anchorCastles_1[1].objEnterIndicator.activeSelf) {
						AutoScroll(2);
					} else if (anchorCastles_2[1].objEnterIndicator.activeSelf) {
						AutoScroll(3);
					} else {
						canScroll = true;
					}
				}
			} else {
				canScroll = true;
			}
			// Manual scrolling is blocked while the scroll tween plays so the two do not fight.
			mapScroller.enabled = !tpScroll.enabled;
		}
        #endregion

        //from_UI инициализация UIшных данных
        #region UI_DataInit
        public void Init(PanelData data) {
			// Also sets the status and countdown; InitShort below updates only those two.
			lastPanelData = data;

			currentStatus = data.status;
			timer.cooldown = data.timeToStart;

			// Lands are mapped in reverse: data land 0 fills anchorCastles_2 and labelLand_2, and
			// land 2 fills anchorCastles_0 and labelLand_0.
			InitLand(anchorCastles_2, 0);
			InitLand(anchorCastles_1, 1);
			InitLand(anchorCastles_0, 2);
			
			if (lastPanelData.capitals.Length >= capitalsCount) {
                if (lastPanelData.capitals[2] != null) {
                    labelLand_0.text = lastPanelData.capitals[2].castleName;
                }
                if (lastPanelData.capitals[1] != null) {
                    labelLand_1.text = lastPanelData.capitals[1].castleName;
                }
                if (lastPanelData.capitals[0] != null) {
                    labelLand_2.text = lastPanelData.capitals[0].castleName;
                }
			}
			
			GeneralPrefs.SetObjActive(panelMap);
			UpdateTimer();

			// Restarts polling from the new countdown.
			ForceTimerReset();
			// The history button is shown only to players with a clan id above zero.
			objHistoryButton.SetActive(Player.clan_id > 0);
		}

		/// <summary>
		/// Инитим только статус и таймер
		/// </summary>
		/// <param name="data">Data.</param>
		public void InitShort(PanelData data) {
			// Castle data and lastPanelData are left as set by the last Init.
			currentStatus = data.status;
			timer.cooldown = data.timeToStart;

			UpdateTimer();

			ForceTimerReset();
		}
		
		private void InitLand (UI_BattleForLands_Castles[] land, int num) {
			// A land without capital data is skipped entirely, leaving its anchors as they were.
			if (lastPanelData.capitals[num] == null) {return;}
			
			land[0].Init(lastPanelData.capitals[num]);
			land[1].Init(lastPanelData.castles[num * 4 + 0]);
			land[2].Init(lastPanelData.castles[num * 4 + 1]);
			land[3].Init(lastPanelData.castles[num * 4 + 2]);
			land[4].Init(lastPanelData.castles[num * 4 + 3]);
		}
        #endregion

        #region Events

        //for scroll
        private void AutoScroll (int castlesNum) {
			// A scroll already in progress is not interrupted.
			if (tpScroll.enabled) {
				return;
			}
			
			// The finish handler is attached only once and reused by later scrolls.
			if (tpScroll.onFinished.Count == 0) {
				EventDelegate.Add(tpScroll.onFinished, delegate {
					// The hint tooltip appears only if the tween reached its end and neither the
					// enter window nor the watching window is open.
					if (tpScroll.tweenFactor == 1.0f && !UI_BattleForLands_WindowEnter.Inst.window.activeSelf && !UI_BattleForLands_WindowWatching.Inst.window.activeSelf) {
						UITooltip.Show(ScriptLocalization.Get("Выберите замок, за который будете сражаться"), Inst.gameObject.transform, 0, 50);
					}
				});
			}
			
			tpScroll.from = tpScroll.gameObject.transform.localPosition;
			
			// Vertical targets for lands 1 to 3. Any other number returns before the tween starts.
			switch (castlesNum) {
			case 1:
				tpScroll.to = Vector3.up * (-75);
				break;
			case 2:
				tpScroll.to = Vector3.up * 455;
				break;
			case 3:
				tpScroll.to = Vector3.up * 1090;
				break;
			default:
				return;
			}
			
			// Duration grows with distance. For example, scrolling from 0 to 455 takes 0.91
			// seconds.
			tpScroll.duration = Vector3.Distance(tpScroll.from, tpScroll.to) * 0.002f;
			
			GeneralPrefs.PlayTweenAnimationFromStart(tpScroll, true);
			mapScroller.enabled = false;
		}

		/// <summary>
		/// Sets the next poll delay: 6 seconds, or 3 inside the enter window, capped at the
		/// remaining cooldown. At a cooldown of 2, the poll runs in 2 seconds. At 0 it is 0, so
		/// Update switches to its queue-idle check.
		/// </summary>
		public void ForceTimerReset () {
			tForceUpdate = timeForceUpdate;

			if (timer.cooldown < timeToEnter) {
				tForceUpdate /= 2.0f;
			}

			if (tForceUpdate > timer.cooldown) {
				tForceUpdate = timer.cooldown;
			}
		}
		
		private void TimeToBattleGo () {
			// The battle transition runs only when the screen flash is idle and fully reset, the
			// phase is REGISTER or READY, and isWaitReward is above zero. Otherwise it falls
			// through to a plain update request.
			if (!ActionManager.Instance.State.Flash.is_in_play_sv && ActionManager.Instance.State.Flash.TA_flash.tweenFactor <= 0) {
				if(currentStatus == (int)BattleEnterPhases.REGISTER || currentStatus == (int)BattleEnterPhases.READY) {
					if (UI_BattleForLands_Battle.isWaitReward > 0) {
						ActionManager.RequestAdd(()=>ActionManager.Request<BattleForLandsRequest>().SendMainUpdate(),"ThroneStartBattle");

						GeneralPrefs.PlayTweenAnimationFromStart(this.GetComponent<TweenScale>(), true);
						// Old flash end handlers are cleared before playing, so only this handler
						// resets the scale tween.
						ActionManager.Instance.State.Flash.onEnd.Clear();
						ActionManager.Instance.State.Flash.PlayForward(StateMachine.currentState);
						EventDelegate.Add(ActionManager.Instance.State.Flash.onEnd, delegate {
							GeneralPrefs.SetTweensToNull(true, this.GetComponent<TweenScale>());

							this.GetComponent<TweenScale>().enabled = false;
						});

						return;
					}
				}
			}

			ActionManager.RequestAdd(()=>ActionManager.Request<BattleForLandsRequest>().SendMainUpdate(),"Throne");
		}

		//Update
		private void UpdateTimer () {
			
			if (lastPanelData != null) {
				string msg = string.Empty;

				// Picks a localized format per phase. Phases other than BATTLE, READY and END use
				// the default text.
				switch (currentStatus) {
					case (int)BattleEnterPhases.BATTLE:
						msg = UI_BattleForLands.localize_MapTimer_2 + "\n" + UI_BattleForLands.localize_LogTime;
						break;
					case (int)BattleEnterPhases.READY:
						msg = UI_BattleForLands.localize_MapTimer_1;
						break;
					case (int)BattleEnterPhases.END:
						msg = UI_BattleForLands.localize_MapTimer_4 + "\n" + UI_BattleForLands.localize_LogTime;
						break;
					default:
						msg = UI_BattleForLands.localize_MapTimer_0;
						break;
				}

				// The countdown text is inserted into the format's first slot, preceded by the
				// black color tag.
				labelTimer.text = string.Format(msg, colorTagBlack + timer.textValue);
        	}
		}

		public void ShowEnterError(string text) {
			UITooltip.Show(text, UI_BattleForLands_WindowEnter.Inst.buttonEnter.transform, 0, 100);
		}
		#endregion

		#region On Events Buttons
		public void OnInfo() {
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText,"throne");
		}
		public void OnHistory() {
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestAdd(()=>ActionManager.Request<BattleForLandsRequest>().SendHistory(),"ThroneHistory");
		}
		public void OnAdminTimeSet() {
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestAdd(()=>ActionManager.Request<BattleForLandsRequest>().SendStartAdmin(),"Throne");
		}

		public void OnLinkClan(int clanId) {
			// Ids of zero or below are ignored without a sound or message.
			if (clanId <= 0) {return;}

			// Players below level 10 get a tooltip instead of the clan view.
			if (Player.level < 10) {
				UITooltip.Show(string.Format(ScriptLocalization.Get("clan_not_available_until_10"), 10));
				return;
			}
			
			AudioManager.PlaySound(AudioManager.SoundList.LinkClick);

			// Saves the castle id before leaving the map.
			BattleForLandsRequest.castleIdStatSave = BattleForLandsRequest.castleIdStat;
			if (Player.clan_id == clanId) {
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
			} else {
				ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanShow, clanId);
				// When viewing another clan, the back state returns to this battle screen.
				StateMachine.BackState = StateMachine.GameState.BattleForLands;
			}
		}
		#endregion

    }


}

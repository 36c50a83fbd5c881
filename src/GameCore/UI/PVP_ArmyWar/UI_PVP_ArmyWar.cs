/*
 * Drives the army-war PvP screen. Server responses are parsed into PanelData, and Set applies them
 * to the main panel: door animations, the hero counter, and the wait, pre-battle and history
 * panels. While the main panel is visible, Update counts down timeUpdater and queues a MainUpdate
 * request through ActionManager whenever no other request is pending. When finishLog is set it
 * returns from the battle panel to the main panel, and it shows any stored reward through
 * InitReward. The battle section keeps PanelDataBattle as lastBattleData and lays out four army
 * counters. Parsing code and the UI share the static Inst, isWaitHistory, finishLog and
 * jsonReward.
 */
using UnityEngine;
using MiniJSON;
using I2.Loc;

using GameCore.Common;
using GameCore.Data;
using static GameCore.Data.Player;
using GameCore.Tools;
using GameCore.UI.Common;
using GameCore.UI.Tooltip;
using GameCore.Net;
using GameCore.UI.Animations;


namespace GameCore.UI.PVP_ArmyWar
{
	public class UI_PVP_ArmyWar : MonoBehaviour, UIRootNode {
 
    /// <summary>
    /// While true, Set shows history as soon as a response carries it; otherwise Set queues another
    /// History request.
    /// </summary>
    public static bool isWaitHistory = false;
    /// <summary>
    /// Seconds between MainUpdate polls; Update and PlayFlashAnim both reset timeUpdater to this
    /// value.
    /// </summary>
    const float maxTimeUpdate  = 5f;
    const float maxTimeUpdateBattle  = 1f;
    /// <summary>
    /// 840 seconds; UpdateCharsAnimator divides the cooldown by it, so a 420-second cooldown gives
    /// a factor of 0.5.
    /// </summary>
    const float enterTimeFull  = (60*14);
    [System.NonSerialized]
    public float timeUpdater = 0f;
    /// <summary>
    /// Indexed by army id minus one in BattleUpdateGerbs and by slot 0 to 3 in
    /// BattleUpdateCounters.
    /// </summary>
    public Sprite[] SprSmallGerbs = new Sprite[4];

    public Sprite SprSkull;
    public Sprite SprHelmet;
    public UI_PVP_ArmyWarWaitPanel waitPanel;
    public UI_PVP_ArmyWar_History historyPanel;
    [System.NonSerialized]
    public JSONObject jsonReward;
    // ==========================



		// ==========================
		public class PanelData {

			public JSONObject json;
            public JSONObject jsonHistory;
            public PvpRequestConfigurator.RequstTypeEnum RT;
            public UI_PVP_ArmyWar_preBattle.PanelData prebattleData;
            
			public CoolDown timeLeft = new CoolDown();
			public int phase;
			public int userStatus;
			public string message;
			public int counter;
			public bool isCanEnter;
			public bool isReward = false;

			/// <summary>
			/// The constructor leaves RT at its default, so the caller must assign it; Set branches
			/// on it.
			/// </summary>
			public PanelData (JSONObject response) {

                // Top-level "armyHistory" takes priority; "army.history" is used only when it is
                // absent.
                if (response.ContainsKey("armyHistory")){
                    jsonHistory = response.GetObject("armyHistory");
                }

                // Without "army" the phase is -1 and every other field keeps its default, so
                // userStatus is 0 here rather than -1.
                if (!response.ContainsKey("army")) {
					phase = -1;
					return;
				}

				JSONObject j = response.GetObject("army");
				json = j;

                if (jsonHistory == null && j.ContainsKey("history")) {
                    jsonHistory = j.GetObject("history");
                }

                // One second is added, so a server value of 30 becomes a cooldown of 31 and a
                // missing value becomes 1.
                timeLeft.cooldown = j.DefGetInt("timeLeft", 0)+1;
				counter = j.DefGetInt("inCount", 0);
				phase   = j.DefGetInt("phase", -1);
				isCanEnter   = (phase==1);
				message = j.DefGetString("message", null);

				if (j.ContainsKey("user")) {
					JSONObject jU = j.GetObject("user");
					userStatus = jU.DefGetInt("status", -1);
				} else {
					userStatus = -1;
				}
				if (j.ContainsKey("commands")) {
					// Built from the whole army object; Set uses whether this exists to pick the
					// door animation and to decide whether to show the pre-battle panel.
					prebattleData = new UI_PVP_ArmyWar_preBattle.PanelData(j);
				}
				if (j.ContainsKey("reward")) {
					// Goes through the singleton, so Inst must resolve when a response with a
					// reward is parsed.
					UI_PVP_ArmyWar.Inst.jsonReward = j.GetObject("reward");
				}
			}
		}


		// =========================

		private static UI_PVP_ArmyWar InstVal;
		/// <summary>
		/// Fetched from the current state's scene component on first use and cached; Unity's null
		/// check also re-fetches after the cached object is destroyed.
		/// </summary>
		public static UI_PVP_ArmyWar Inst {
			get {
				if (InstVal == null) {
					InstVal = ActionManager.Instance.State.GetSceneComponent<UI_PVP_ArmyWar>();
				}
				return InstVal;
			}
		}

		private PanelData lastPanelData;
		public static MiniJSON.JSONObject finishLog;

		public GameObject PanelMain;
		public GameObject PanelBattle;
		public GameObject PanelBattleOverlay;
		public UI_PVP_ArmyWar_preBattle PanelPreBattle;
		// -------------------------
		public FENNOVO_Button btnInfo;
		public FENNOVO_Button btnHistory;
		public FENNOVO_Button btnDoor;
		public FENNOVO_Button btnStart;
		public FENNOVO_Button btnExit;
        public UI_PVP_StartCharsAnimator pvpCharAnimator;
        // -------------------------
        public GameObject objDoor;
		public UILabel labelTimeLeft;
		public UILabel labelTimeLeftPrefix;
		public UILabel labelCounter;
		public GameObject objDoorOpened;
		public GameObject objDoorClosed;
		public GameObject prefabPress;

		bool isFlashPlayed = false;

        /// <summary>
        /// Fills the {0} slot of the name with a newline or a space; the localized names only
        /// change if their text contains {0}.
        /// </summary>
        public static string GetArmyName(int id, bool isPrefix, bool isNewLine) {
            if (isNewLine)
                return string.Format(GetArmyName(id, isPrefix), "\n");
            else
                return string.Format(GetArmyName(id, isPrefix), " ");
        }

        /// <summary>
        /// Ids 0 to 3 map to localization keys, in prefixed or plain form.
        /// </summary>
        static string GetArmyName(int id, bool isPrefix) {
            switch (id) {
                	case 0: if (isPrefix) return ScriptLocalization.Get("в Чемпионов короля"); else return ScriptLocalization.Get("Чемпионы короля");
                	case 1: if (isPrefix) return ScriptLocalization.Get("в Великую орду"); else return ScriptLocalization.Get("Великая орда");
                	case 2: if (isPrefix) return ScriptLocalization.Get("в Войско севера"); else return ScriptLocalization.Get("Войско севера");
                	case 3: if (isPrefix) return ScriptLocalization.Get("в Альянс юга"); else return ScriptLocalization.Get("Альянс юга");
                	// Unknown ids fall back to text with a {0} slot followed by id + 1, so id 5
                	// ends in 6.
                	default: return "Армия{0}№" + (id + 1);
            }
        }


		/// <summary>
		/// Returns true only while the game state is ArmyWar and both this screen and its history
		/// panel are active; with isClose it also hides the history panel.
		/// </summary>
		public static bool CheckShownHistory(bool isClose) {
			if (
				StateMachine.inst.state == StateMachine.GameState.ArmyWar 
				&&
				Inst.gameObject.activeSelf
				&&
                Inst.historyPanel.gameObject.activeSelf)
			{
				if (isClose) {
					GeneralPrefs.SetObjActive(Inst.historyPanel.gameObject, false);
				}
				return true;
			}
			return false;
		}


		// -------------------------

		public void Set (PanelData data) {
			// Called explicitly so buttons and the initial door state exist even if Set runs
			// before Unity's Awake; the isAwaked guard keeps it to one run.
			Awake();
            if (!string.IsNullOrEmpty(data.message)) {
                UITooltip.Show(data.message, gameObject.transform, 0f, 260f);
            }
            // The history branch returns before lastPanelData is stored and before the main panel
            // is touched.
            if (data.RT == PvpRequestConfigurator.RequstTypeEnum.History || UI_PVP_ArmyWar.isWaitHistory) {
                if (data.jsonHistory != null) {
                    if (UIReward_v4.isRewardActive && UIReward_v4.isReadyToClose)
                        UIReward_v4.isRewardActive = false;
                    UI_PVP_ArmyWar.isWaitHistory = false;
                    historyPanel.Set(data.jsonHistory);
                    return;
                }
            }
            // Reaching this point with the flag still set means the response had no history, so a
            // History request is queued; its callback sends ArmyWarRequest.
            if (UI_PVP_ArmyWar.isWaitHistory) {
                ActionManager.RequestAdd(()=> {
                    PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.ArmyWar, PvpRequestConfigurator.RequstTypeEnum.History, ()=> {
                       ArmyWarRequest.Inst.Send();
                    });
                });
            }

			// Read by UpdateCooldown, TimerStat, UpdateCharsAnimator and PlayFlashAnim, which all
			// dereference it without checking RT.
			lastPanelData = data;
            if (UIReward_v4.isRewardActive && UIReward_v4.isReadyToClose)
                UIReward_v4.isRewardActive = false;
            if (data.RT == PvpRequestConfigurator.RequstTypeEnum.Main) {
                
                // On a Main response, user status 5 puts the door in stage 2 and any other status
                // resets it to stage 0.
                if (data.userStatus == 5) {
                    PlayDoorAnimation(2);
                } else {
                    PlayDoorAnimation(0);
                }
            }
            else if (data.RT == PvpRequestConfigurator.RequstTypeEnum.Enter && data.userStatus == 5) {
                
                // An Enter response with status 5 plays the door tweens from the start.
                PlayDoorAnimation(1);
			}
			else if (
				data.RT == PvpRequestConfigurator.RequstTypeEnum.MainUpdate 
				&& 
				data.userStatus != 5 
                && data.prebattleData == null
                && objDoor.GetComponent<UITweener>().tweenFactor == 1
                ) {
                // Stage 3 runs only after the door tween has fully finished (factor 1), and only
                // when no pre-battle data is present.
                PlayDoorAnimation(3);
            }
            // Exactly one of the opened and closed door objects is active, decided by whether the
            // phase is 1.
            GeneralPrefs.SetObjActive(objDoorOpened, data.phase == 1);
			GeneralPrefs.SetObjActive(objDoorClosed, data.phase != 1);
			GeneralPrefs.SetObjActive(PanelMain, true);
			GeneralPrefs.SetObjActive(PanelBattle, false);
			GeneralPrefs.SetObjActive(PanelBattleOverlay, false);
            // The counter label shows only when at least one hero is counted and the phase is
            // below 3.
            GeneralPrefs.SetObjActive(labelCounter.gameObject, data.counter > 0 && data.phase <3);
			labelCounter.text = string.Format( ScriptLocalization.Get("fight.tornament.heroesCount"), data.counter.ToString());
			if (data.phase == 3 && data.userStatus != 2)
				waitPanel.Set(new UI_PVP_ArmyWarWaitPanel.PanelData(data.json));
			
			else if (data.phase != 3) {
                // When leaving phase 3 with the wait panel still up, the history panel is filled
                // first and the wait panel is then hidden.
                if (waitPanel.gameObject.activeSelf && data.jsonHistory != null) {
                    historyPanel.Set(data.jsonHistory);
                }
                waitPanel.SetActive(false);
            }
            if (data.prebattleData == null) {
                GeneralPrefs.SetObjActive(PanelPreBattle.gameObject, false);
            } else {
                // The pre-battle panel is only filled when it is not already open and the phase is
                // below 3, so repeated MainUpdate responses do not reset it while it is open.
                if (!PanelPreBattle.gameObject.activeSelf)
                    if (data.phase < 3)
                        PanelPreBattle.Set(data.prebattleData);
            }

            // Resets the scale tween and forces the scale back to one, so a scale left by the
            // flash animation does not persist.
            GeneralPrefs.SetTweensToNull(true, GetComponent<TweenScale>());
            this.transform.localScale= Vector3.one;
		}

        /// <summary>
        /// Shows the battle panel and its overlay in place of the main panel, with the same scale
        /// reset as Set.
        /// </summary>
        public void SetBattle() {
            GeneralPrefs.SetObjActive(PanelMain, false);
            GeneralPrefs.SetObjActive(PanelBattle, true);
            GeneralPrefs.SetObjActive(PanelBattleOverlay, true);
            GeneralPrefs.SetTweensToNull(true, GetComponent<TweenScale>());
            this.transform.localScale = Vector3.one;
        }

        bool isAwaked = false;
		void Awake() {
			if (isAwaked)
				return;
			isAwaked = true;

			InitButtons();
			PlayDoorAnimation(0);
			GeneralPrefs.SetObjActive(waitPanel.gameObject, false);
            GeneralPrefs.SetObjActive(historyPanel.gameObject, false);
        }
		/// <summary>
		/// Resets the battle layout counter, the flash flag and the scale tween, and hides the wait
		/// and history panels, so the next enable starts clean.
		/// </summary>
		void OnDisable() {
            OnDisableBattle();
            isFlashPlayed = false;
			GeneralPrefs.SetTweensToNull(true, GetComponent<TweenScale>());
			GeneralPrefs.SetObjActive(waitPanel.gameObject, false);
            GeneralPrefs.SetObjActive(historyPanel.gameObject, false);
        }
		void Update() {
            UpdateBattle();
            if (PanelMain.activeSelf) {
                UpdateCooldown();
                // The poll timer only runs while the ActionManager queue is empty, so polls never
                // pile up behind pending requests.
                if (ActionManager.RequestCount == 0) {
                    timeUpdater -= Time.deltaTime;
                    // -0 equals 0, so this fires as soon as the timer is at or below zero.
                    if (timeUpdater <= -0) {
                        ActionManager.RequestAdd(()=> {PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.ArmyWar, PvpRequestConfigurator.RequstTypeEnum.MainUpdate, ()=> {
                            ArmyWarRequest.Inst.Send();
                        });});    
                        timeUpdater = maxTimeUpdate;
                    }
                }
            // UpdateCharsAnimator runs after the poll check but only in the main-panel branch.
            UpdateCharsAnimator();
            } else if (PanelBattle.activeSelf) {
                if (finishLog != null) {
                    // The return to the main panel waits until the flash light tween is at factor
                    // 1; the flash is then reversed and the state set back to ArmyWar.
                    if (ActionManager.Instance.State.Flash.TA_light.tweenFactor == 1) {
                        ActionManager.Instance.State.Flash.PlayReverse();
                        ActionManager.Instance.State.state = global::GameCore.Common.StateMachine.GameState.ArmyWar;
                        PlayDoorAnimation(0);
                        GeneralPrefs.SetObjActive(PanelMain, true);
                        GeneralPrefs.SetObjActive(PanelBattle, false);
                        GeneralPrefs.SetObjActive(PanelBattleOverlay, false);
                        GeneralPrefs.SetObjActive(labelCounter.gameObject, false);
                        GeneralPrefs.SetObjActive(PanelPreBattle.gameObject, false);
                        GeneralPrefs.SetObjActive(historyPanel.gameObject, false);
                        // A MainUpdate is queued right away so the main panel is refreshed after
                        // the battle.
                        ActionManager.RequestAdd(() => { PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.ArmyWar, PvpRequestConfigurator.RequstTypeEnum.MainUpdate, () => {
                            ArmyWarRequest.Inst.Send();
                        });});
                    }
                }
            }

            // Runs every frame, whichever panel is shown, so a stored reward appears as soon as
            // InitReward's conditions allow.
            InitReward();
		}
		/// <summary>
		/// Called only from the guarded Awake; a second call would register duplicate click
		/// handlers.
		/// </summary>
		void InitButtons() {
			EventDelegate.Add(btnDoor.onClick, ()=>{ButtonDoor();});
			EventDelegate.Add(btnHistory.onClick, ()=>{ButtonHistory();});
			EventDelegate.Add(btnInfo.onClick, ()=>{ButtonInfo();});
			EventDelegate.Add(btnStart.onClick, ()=>{ButtonStart();});
			EventDelegate.Add(btnExit.onClick, ()=>{
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
			});
		}

		private void ButtonInfo() {
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText, "army");
		}
		private void ButtonHistory() {
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(()=> {
                PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.ArmyWar, PvpRequestConfigurator.RequstTypeEnum.History, ()=> {
                        ArmyWarRequest.Inst.Send();
                });
            });
            
        }
		/// <summary>
		/// Spawns the press effect on the door button, then sends Enter directly instead of through
		/// the ActionManager queue.
		/// </summary>
		private void ButtonDoor() {
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			GameObject newPress = NGUITools.AddChild(btnDoor.gameObject, prefabPress);
			newPress.transform.localPosition = Vector3.zero;
			PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.ArmyWar, PvpRequestConfigurator.RequstTypeEnum.Enter, ()=> {
				ArmyWarRequest.Inst.Send();
			});
		}

        /// <summary>
        /// Sends a StartAdmin request, which also ends with ArmyWarRequest.
        /// </summary>
        private void ButtonStart() {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.ArmyWar, PvpRequestConfigurator.RequstTypeEnum.StartAdmin, ()=> {
                ArmyWarRequest.Inst.Send();
            });
        }

        /// <summary>
        /// Waits while the battle panel is shown and the flash is still playing; play_stat 0
        /// reverses the flash before the reward panel opens.
        /// </summary>
        void InitReward() {
			if (jsonReward == null)
				return;
			
			if (PanelBattle.activeSelf && ActionManager.Instance.State.Flash.play_stat > 0)
				return;
            
            if (ActionManager.Instance.State.Flash.play_stat == 0)
                ActionManager.Instance.State.Flash.PlayReverse();
 
            ActionManager.Instance.State.state = global::GameCore.Common.StateMachine.GameState.ArmyWar;
            UIReward_v4.PanelData rewData = new UIReward_v4.PanelData(jsonReward, false, UIReward_v4.RewardType.HeroTournament);
            // The reward is shown with round -1.
            rewData.round = -1;
            UIReward_v4.inst.Set(rewData);
			// Cleared after showing, so each reward opens only once.
			jsonReward = null;
		}


		/// <summary>
		/// TimerStat is 1 only for phases 0 to 2; phases 3 and 4, and -1 from a response without
		/// "army", hide the time label.
		/// </summary>
		void UpdateCooldown() {
			if (lastPanelData == null) return;

			GeneralPrefs.SetObjActive(labelTimeLeft.gameObject, TimerStat == 1);


			if (lastPanelData.phase == 1)
				if (lastPanelData.timeLeft.cooldown <= 0)
				{
					// Forces a poll as soon as the queue is empty once the phase-1 timer has run
					// out.
					timeUpdater = 0.01f;
				}
			if (TimerStat == 1) {
				labelTimeLeft.text = StringTools.SecondsToTwoCount(lastPanelData.timeLeft.cooldown);
			}

			if (lastPanelData == null) 
				return;


			// Phase 2 keeps the label active (TimerStat 1), but its text is blanked and the font
			// shrinks to 36 with no prefix.
			if (lastPanelData.phase >= 2) {
				GeneralPrefs.SetObjActive(labelTimeLeftPrefix.gameObject, false);
				labelTimeLeft.fontSize = 36;
				if (lastPanelData.phase == 3)
					labelTimeLeft.text = "";
				if (lastPanelData.phase == 4)
					labelTimeLeft.text = "";
				if (lastPanelData.phase == 2)
					labelTimeLeft.text =  "";
			} else {
				GeneralPrefs.SetObjActive(labelTimeLeft.gameObject, TimerStat == 1);
				// The font size is 48 and the prefix is shown only for phases 0 and 1; phase 1
				// also forces a poll when the timer has run out.
				if (lastPanelData.phase == 1) {
					if (lastPanelData.timeLeft.cooldown <= 0) 
					{
                        if (lastPanelData.userStatus == 5 && !isFlashPlayed) {
                        }
                        timeUpdater = 0.01f;
					}
				}
				if (TimerStat == 1) {
					labelTimeLeft.fontSize = 48;
					GeneralPrefs.SetObjActive(labelTimeLeftPrefix.gameObject);

					labelTimeLeft.text = StringTools.SecondsToTwoCount(lastPanelData.timeLeft.cooldown);
				}
			}

		}

		/// <summary>
		/// 1 means a countdown phase (0, 1 or 2); anything else gives 0.
		/// </summary>
		int TimerStat {
			get {
				if (lastPanelData.phase == 0 || lastPanelData.phase == 1 || lastPanelData.phase == 2)
					return 1;
				return 0;
			}
		}



		/// <summary>
		/// Always queues a MainUpdate and resets the poll timer; the flash and scale tween play
		/// only for user status 6, and lastPanelData must already be set.
		/// </summary>
		public void PlayFlashAnim() {
			ActionManager.RequestAdd(()=> {PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.ArmyWar, PvpRequestConfigurator.RequstTypeEnum.MainUpdate, ()=> {
				ArmyWarRequest.Inst.Send();
			});});
			timeUpdater = maxTimeUpdate;
			if (lastPanelData.userStatus != 6) 
				return;
				
			isFlashPlayed = true;
			GeneralPrefs.PlayTweenAnimationFromStart(GetComponent<TweenScale>());
			// onEnd is cleared before the handler is added, so only this single scale-reset
			// handler runs when the flash ends.
			ActionManager.Instance.State.Flash.onEnd.Clear();
			ActionManager.Instance.State.Flash.PlayForward(StateMachine.currentState);
			EventDelegate.Add(ActionManager.Instance.State.Flash.onEnd, ()=> {
				GeneralPrefs.SetTweensToNull(true, GetComponent<TweenScale>());
			});
		}

		/// <summary>
		/// Passes the remaining entry time as a fraction of 840 seconds; the state flag is true
		/// only for a Main response.
		/// </summary>
		void UpdateCharsAnimator() {
			if (lastPanelData == null) return;
			
			bool bNeedState = lastPanelData.RT == PvpRequestConfigurator.RequstTypeEnum.Main;
			float factory = lastPanelData.timeLeft.cooldown/enterTimeFull;
			pvpCharAnimator.UpdateCharsAnimator(factory, bNeedState);
		}

		/// <summary>
		/// The scale and alpha tweens sit on the door button's parent; stage 0 and any unlisted
		/// stage fall to the default reset.
		/// </summary>
		void PlayDoorAnimation(int stage) {
			TweenScale tS = btnDoor.transform.parent.GetComponent<TweenScale>();
			TweenAlpha tA = btnDoor.transform.parent.GetComponent<TweenAlpha>();
			switch (stage) {
			case 1:
				GeneralPrefs.PlayTweenAnimationFromStart(objDoor.GetComponent<TweenHighlight>());
				GeneralPrefs.PlayTweenAnimationFromStart(tS);
				GeneralPrefs.PlayTweenAnimationFromStart(tA);
				break;
			case 2:
				GeneralPrefs.SetTweensToNull(false, objDoor.GetComponent<TweenHighlight>(), tS, tA);
				break;
			case 3:
				GeneralPrefs.PlayTweenAnimationFromStart(objDoor.GetComponent<TweenHighlight>(), false);
				GeneralPrefs.PlayTweenAnimationFromStart(tS, false);
				GeneralPrefs.PlayTweenAnimationFromStart(tA, false);
				break;
			default:
				GeneralPrefs.SetTweensToNull(true, objDoor.GetComponent<TweenHighlight>(), tS, tA);
				break;
			}

		}

        // ==================================================== BATTLE ===============================
		[Header(" == Экран сражения == ", order=1)]
		public UI2DSprite sprHeroGerb;
		public UI2DSprite sprOponentGerb;
		public UI2DSprite sprGradient;


		/// <summary>
		/// Parsed from a battle response; the army ids are 1-based and -1 when absent.
		/// </summary>
		public class PanelDataBattle {
			public int heroArmyId = -1;
			public int oponentArmyId = -1;
			public int[] counters = new int[4];
			public PanelDataBattle (JSONObject response) {
				if (response.ContainsKey("army")) {
					JSONObject ja = response.GetObject("army");
					if (ja.ContainsKey("user")) {
						JSONObject ju = ja.GetObject("user");
						heroArmyId = ju.DefGetInt("cmdId", -1);
					}
					if (ja.ContainsKey("target")) {
						JSONObject jt = ja.GetObject("target");
						oponentArmyId = jt.DefGetInt("cmdId", -1);
					}
					if (ja.ContainsKey("commands")) {
						JSONArray jcommands = ja.GetArray("commands");
						foreach (object o in jcommands) {
							JSONObject jocmd = new JSONObject(o);
							// Command ids are expected in 1 to 4 and map to slots 0 to 3; a
							// missing id counts as slot 0.
							int id = jocmd.DefGetInt("id", 1) - 1;
							counters[id] = jocmd.DefGetInt("aliveUserCount", 0);
						}
					} else if (Inst.lastBattleData != null) {
						// When "commands" is absent, the counts from the previous battle data, if
						// any, are carried over.
						for (int i = 0; i < 4; i++)
							counters [i] = Inst.lastBattleData.counters [i];
					}
				}
				// The constructor registers itself as the current battle data and refreshes the
				// counters, so constructing it is enough to update the screen.
				Inst.lastBattleData = this;
				Inst.BattleUpdateCounters();
			}
		}
		/// <summary>
		/// Applied to the hero's own army label; colorEnemies goes to the other three.
		/// </summary>
		public Color colorFriends;
		public Color colorEnemies;

		PanelDataBattle lastBattleData;
		public UI2DSprite[] Gerbs = new UI2DSprite[4];
		public UILabel[] labelsHeroCounters = new UILabel[4];
		/// <summary>
		/// Re-arms ten frames of layout refresh and the gradient anchor for the next enable.
		/// </summary>
		void OnDisableBattle() {
			updBattleCounter = 10;
			isWaitFirstInit = true;
		}

		/// <summary>
		/// Frames left in which UpdateBattle re-runs the counter layout; starts at 10.
		/// </summary>
		int updBattleCounter = 10;

		/// <summary>
		/// Each refresh frame also re-arms isWaitFirstInit, so the gradient anchor is recomputed on
		/// every one of those frames.
		/// </summary>
		void UpdateBattle() {
			if (updBattleCounter > 0) {
				updBattleCounter--;
				isWaitFirstInit = true;
				BattleUpdateCounters();
			}
		}
		bool isWaitFirstInit = true;
		/// <summary>
		/// Vertical spacing unit for counter rows: the hero row sits at 75 and the others at 25,
		/// -25 and -75.
		/// </summary>
		float battlePosDiv = 50f;
		/// <summary>
		/// Ids of 0 or below leave the coat-of-arms sprites unchanged.
		/// </summary>
		public void BattleUpdateGerbs() {
			if (lastBattleData.heroArmyId > 0)
				sprHeroGerb.sprite2D = SprSmallGerbs[lastBattleData.heroArmyId - 1];
			if (lastBattleData.oponentArmyId > 0)
				sprOponentGerb.sprite2D = SprSmallGerbs[lastBattleData.oponentArmyId - 1];
		}
		/// <summary>
		/// Example: with hero army 2, slot 1 moves to y 75, and slots 0, 2 and 3 move to 25, -25
		/// and -75 in slot order.
		/// </summary>
		public void BattleUpdateCounters() {
            
            int maxW = 0;
			if (lastBattleData == null)
				return;
			float posStep = 0.5f;
			for (int i = 0; i < 4; i++) {
				bool isHero = (i + 1 == lastBattleData.heroArmyId);
				labelsHeroCounters[i].text = lastBattleData.counters [i].ToString();
                labelsHeroCounters[i].transform.parent.GetComponent<UI2DSprite>().sprite2D = SprSmallGerbs[i];

                labelsHeroCounters [i].color = (isHero) ? colorFriends : colorEnemies;
				// Refreshes the label geometry so its width reflects the new text before it is
				// measured.
				labelsHeroCounters [i].UpdateNGUIText ();

                if (labelsHeroCounters[i].width > maxW)
                    maxW = labelsHeroCounters[i].width;

                if (isHero) {
					// Adding the difference sets y to the target while keeping x and z.
					labelsHeroCounters[i].transform.parent.localPosition += Vector3.up*(1.5f*battlePosDiv - labelsHeroCounters[i].transform.parent.localPosition.y);
				} else {
					labelsHeroCounters[i].transform.parent.localPosition += Vector3.up*(posStep*battlePosDiv - labelsHeroCounters[i].transform.parent.localPosition.y);
					posStep--;
				}
			}
			if (isWaitFirstInit) {
				// The gradient's right edge follows the widest label, so a widest label of 60
				// gives 15.
				sprGradient.rightAnchor.absolute = -45 + maxW;
				isWaitFirstInit = false;
			}
        }
	}
}

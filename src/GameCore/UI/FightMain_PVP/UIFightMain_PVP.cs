/*
 * Drives the coliseum PVP lobby screen: it polls the server on a timer, shows rating, league and
 * task, animates the queue as players join, counts down to the fight and passes fight data to
 * UIFightPvpArena. Update is the hub: it advances a small animation state machine fed by tween
 * callbacks, picks the coliseum request type from is_on_enter_state and the wait panel, ticks the
 * static countdown V_wait_time, and shows a stored reward once the arena is not being watched.
 * Server responses arrive through the Set overloads, Set_wait_result and Set_reward, which call
 * Awake first so the one-time setup has run. Static fields such as V_wait_time, V_update_time and
 * is_waiting_pvp_result are shared state, and the last is read back from PlayerPrefs in Awake and
 * OnEnable. Nested data classes parse and order fight logs and player lists before they are
 * displayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common;
using static GameCore.Common.StateMachine;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.UI.Common;
using GameCore.UI.HeroTournament;
using GameCore.UI.Reward;
using GameCore.UI.Tooltip;
using I2.Loc;
using MiniJSON;
using UnityEngine;

namespace GameCore.UI.FightMain_PVP
{
    /// <summary>
    /// Scene component reached through Inst. All timing runs from Update, so nothing advances while
    /// the object is disabled, and OnDisable rewinds the screen through SetDisableNull.
    /// </summary>
    public class UIFightMain_PVP : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Cache for Inst. It stays null until first access, and it is looked up again if the scene
        /// object behind it is destroyed, because Unity's overloaded null check then reports true.
        /// </summary>
        private static UIFightMain_PVP InstVal;
        public static UIFightMain_PVP Inst
        {
            get
            {
                if (InstVal == null)
                    InstVal = ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>();
                return InstVal;
            }
        }

        /// <summary>
        /// True only after Set handles a pvp result while the wait panel is hidden, which is the
        /// one place CurrentState becomes Main.
        /// </summary>
        public bool is_main_mode { get { return CurrentState == StateMode.Main; } }
        /// <summary>
        /// Fighting means the arena game state is active and the player is not only spectating.
        /// </summary>
        public bool is_fight_mode { get { return (ActionManager.Instance.State.state == GameState.FightPvpArena && !UIFightPvpArena.Inst.isWatching); } }
        /// <summary>
        /// The wait panel lives on the arena screen. Whether it is active decides both the poll
        /// interval and the request type in Update_Main.
        /// </summary>
        public UIFightMain_WaitPanel wait_panel { get { return UIFightPvpArena.Inst.waitComponent; } }
        [HideInInspector]
        public StateMode CurrentState = StateMode.Null;
        public enum StateMode { Main, Fight, Wait, Null }
        public GameObject Obj_state_main;
        public GameObject Obj_btn_info;
        public GameObject Obj_btn_task;
        
        /// <summary>
        /// Indexed by league_id - 1, so with five entries league ids 1 to 5 are valid. Set and
        /// UpdateHeader both index it.
        /// </summary>
        public Color[] C_league_color = new Color[5];
        
        /// <summary>
        /// Seconds left in the pre-fight countdown. Zero means no countdown and switches
        /// Update_Main to polling; Set loads it from PVP_wait_time and Update_Main counts it down
        /// to zero.
        /// </summary>
        public static float V_wait_time = 0;

        public UILabel L_rating;
        public UILabel L_league;
        public UILabel L_wait_time;
        public UIButton Btn_enter;
        public UI2DSprite Spr_league_quality;
        public UI2DSprite Spr_league_color;
        public GameObject Left_door;
        public GameObject Right_door;
        public GameObject Obj_wait_panel;
        public UILabel L_wait;
        public GameObject Obj_timewait_panel;
        public UIFightMain_PVP_avatars_pin Avatars_pin;
        public Transform Tr_avatar_anchor;
        public bool IsButtonSlice;

        public GameObject Obj_quest_panel;
        public UIButton Btn_get_quest_reward;
        public UI2DSprite Spr2D_progress_fg;
        public UILabel L_quest_description;
        public UILabel L_quest_progress;
        public UI2DSprite Spr2D_ico_gold;
        public UI2DSprite Spr2D_ico_exp;
        public UI2DSprite Spr2D_ico_diamonds;
        public GameObject Obj_finished_label;
        public GameObject Obj_info_panel;
        public TweenAlpha TA_info;
        public TweenScale TS_info;
        public TweenAlpha Black_back_TA;
        public GameObject Obj_pvp_result_panel;
        public UILabel L_pvp_result_title;
        public UIFightMain_PVP_reward PVP_reward;
        public GameObject Obj_pvp_wait_result_panel;
        
        /// <summary>
        /// Four queue figures. Figure i slides in once more than i + 1 players are queued.
        /// </summary>
        public TweenPosition[] TP_players_wait = new TweenPosition[4];
        /// <summary>
        /// Rating still needed for the next league. A value of -1 or 0 makes OnRatingClick show the
        /// top-league tooltip instead.
        /// </summary>
        private int neededRating = -1;

        public void SetNeededRating(int val)
        {
            this.neededRating = val;
        }

        private PanelData panel_data;
        private PanelData_fight panel_data_fight;
        /// <summary>
        /// Static flag for a fight whose result has not been shown yet. It is read from PlayerPrefs
        /// in Awake and OnEnable, and ShowReward clears it together with the pref.
        /// </summary>
        public static bool is_waiting_pvp_result = false;
        private bool isFirstEnemy = false;
        /// <summary>
        /// Lobby animation step. Tween callbacks set 1 and 4, and Update_Main moves 1 to 2 to 3,
        /// starting the doors at 2. It holds 10 during the countdown and turns any other value into
        /// 5.
        /// </summary>
        private int Anim_state = 0;
        public int Anim_state_sv { get { return Anim_state; } }

        private players[] Players_data = new players[5];
        /// <summary>
        /// Second last shown on the countdown label. It is reset to 10 while idle, so the first
        /// second drawn differs and gets its pulse and sound.
        /// </summary>
        private int last_wait_time = 10;
        private float time_to_update = 2f;
        private float time_to_update_max = 2f;
        private float timeToFillRage = 5f;

        private bool need_set = false;
        private int Loaded_manekens = 0;
        private bool is_awaked = false;
        private bool effectsShown = false;
        /// <summary>
        /// Seconds since the last poll request, compared against V_update_time and
        /// V_update_time_waiting.
        /// </summary>
        private float time_after_last_request = 0;
        /// <summary>
        /// Current poll interval. It starts at 5, Set lowers it to 0.75 while queued, and the
        /// countdown, Set and SetDisableNull put it back to V_update_time_norm.
        /// </summary>
        public static float V_update_time = 5;
        public static float V_update_time_norm = 9;
        public static float V_update_time_waiting = 3;
        public static int V_last_log_id = -1;
        /// <summary>
        /// Delay before the flash transition into the arena. It is set to 0.5 when the countdown
        /// ends, and SetDisableNull sets it to -1, which keeps the flash block idle.
        /// </summary>
        public static float time_before_flash = 0;
        private bool test_case = false;
        private bool is_PVP_start_maniken_animation = false;
        /// <summary>
        /// Result data held until Update_Main can show it. It is stored only while
        /// is_waiting_pvp_result is set.
        /// </summary>
        private PanelData data_reward = null;
        /// <summary>
        /// Set by On_enter. While it is true Update_Main polls with Coliseum_Enter, and Set clears
        /// it once the server reports a queue position or a countdown.
        /// </summary>
        private bool is_on_enter_state = false;
        private string change_message = string.Empty;
        private string current_enemy_avatar = string.Empty;
        

        /// <summary>
        /// Set and Set_wait_result call this directly, so the is_awaked guard keeps the setup to
        /// one run whether Unity or a data callback reaches it first.
        /// </summary>
        void Awake()
        {
            if (is_awaked)
            {
                return;
            }
            is_waiting_pvp_result = PlayerPrefs.GetInt("is_waiting_pvp_result", 0) == 1;
            is_awaked = true;
            SetDisableNull();
            Obj_finished_label.gameObject.SetActive(false);
            // Small buttons start fully shown. ShowSmallButtons and HideSmallButtons only act when
            // the factor is exactly 0 or 1.
            Obj_btn_info.GetComponent<TweenScale>().tweenFactor = 1;
            Obj_btn_task.GetComponent<TweenScale>().tweenFactor = 1;
        }

        public void ShowInfo()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            // Asks the shared info-text panel for the coliseum text by key rather than opening the
            // local info panel.
            ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText, "coliseum");
            
        }

        public void HideInfo()
        {
            
        }

        void OnEnable()
        {
            is_waiting_pvp_result = PlayerPrefs.GetInt("is_waiting_pvp_result", 0) == 1;
        }

        void Update()
        {
            Update_Main();
        }

        void Update_Main()
        {
            // Advances the animation steps driven by the enter-button and door tweens.
            switch (Anim_state)
            {
                case 1:
                    Debug.Log("Anim_state = 2");
                    Anim_state = 2;
                    break;

                case 2:
                    // Reached one frame after the enter-button scale tween finishes. It marks the
                    // first enemy and opens the doors.
                    isFirstEnemy = true;
                    StartDoorTween();
                    Debug.Log("Anim_state = 3");
                    Anim_state = 3;
                    break;
    
                case 10:
                    // Holds 10 until this object's scale tween reaches its end value, then drops
                    // to 0. Update_Main keeps setting 10 for as long as a countdown runs.
                    if (GetComponent<TweenScale>().value == GetComponent<TweenScale>().to) Anim_state = 0;
                    break;
                
                // Every unlisted step, including 0, 3 and 4, ends up as 5 on the next frame.
                default:
                    Anim_state = 5;
                    break;
            }

	        // With no countdown running, the screen polls the server.
	        if (V_wait_time == 0)
	        {
	            time_after_last_request += Time.deltaTime;
	            // Polls every V_update_time seconds, or every V_update_time_waiting seconds while
	            // the wait panel is up, whichever comes first. With the wait panel up and the
	            // normal 9 s interval, a request goes out every 3 s.
	            if (time_after_last_request > V_update_time 
	                || (wait_panel.gameObject.activeSelf && time_after_last_request > V_update_time_waiting))
	            {
	                time_after_last_request = 0f;
	                // Request type: Coliseum_Enter after On_enter until the server answers with a
	                // queue or countdown; plain Coliseum when the wait panel is hidden;
	                // Coliseum_Update_Wait while it is shown.
	                if (is_on_enter_state)
	                {
	                    ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_Enter);
	                }
	                else if (!wait_panel.gameObject.activeSelf)
	                {
	                    ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum);
	                }
	                else
	                {
	                    ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_Update_Wait);
	                }
	            }
	            last_wait_time = 10;
	        }
	        else
	        {
                Anim_state = 10;

                // The display rounds up. With V_wait_time at 4.3 the label shows 5, and it changes
                // to 4 once the value drops below 4. Set stores PVP_wait_time - 0.001, so a 5 s
                // wait first shows 5, not 6.
                int time = (int)V_wait_time + 1;
	            L_wait_time.text = time.ToString();
                // The pulse and heartbeat play only once per whole second.
                if (time != last_wait_time)
                {
					L_wait_time.GetComponent<TweenScale>().ResetToBeginning();
                    L_wait_time.GetComponent<TweenScale>().tweenFactor = 0;
                    L_wait_time.GetComponent<TweenScale>().PlayForward();
                    AudioManager.PlaySound(AudioManager.SoundList.HeartBeat, 0.485f);
                }

                last_wait_time = time;
                V_wait_time -= Time.deltaTime;

	            // Countdown over. Polling returns to the normal interval, the fight request is
	            // queued through the request pool, the countdown panel slides out with no delay,
	            // this screen's scale tween plays, and the flash is scheduled half a second later.
	            if (V_wait_time <= 0)
	            {
	                L_wait_time.text = "0";
	                V_wait_time = 0;
	                time_after_last_request = 0f;
	                V_update_time = V_update_time_norm;

	                ActionManager.RequestAdd(() =>
	                {
	                    ActionManager.request_pool_static.GetRequest<FightMain_PVP_Request>().SendWithoutFullLog();
	                });

                    Obj_timewait_panel.GetComponent<TweenPosition>().delay = 0;
	                Tween_hide_panel(Obj_timewait_panel.GetComponent<TweenPosition>());
	                
	                GetComponent<TweenScale>().PlayForward();
	                time_before_flash = 0.5f;
	                is_PVP_start_maniken_animation = true;
	            }
	        }

            // Counts down the delay set when the countdown ended. When it passes zero, the flash
            // tween plays with FightPvpArena as its target state. A negative value, as set by
            // SetDisableNull, skips this block.
            if (time_before_flash > 0)
            {
                time_before_flash -= Time.deltaTime;
                if (time_before_flash <= 0)
                {
                    Log.Write("TimeBeforeFlash = 0f");
                    Debug.LogError("TimeBeforeFlash = 0f");
                    time_before_flash = 0;
                    ActionManager.Instance.State.Flash.PlayForward(GameState.FightPvpArena);
                }
            }


	        // A stored result is shown only when a result is pending, its data has come in through
	        // Set_reward, and the arena is not spectating. ForceShowReward clears both, so this
	        // fires once.
	        if (is_waiting_pvp_result && data_reward != null && UIFightPvpArena.Inst.isWatching == false)
	        {
	            ForceShowReward();
	        }
	    }

        /// <summary>
        /// Needs data_reward to be non-null, because it is read for logging before use. Update_Main
        /// checks this; other callers can check HasRewardData first.
        /// </summary>
        public void ForceShowReward()
        {
            Debug.Log("Забираем награду");
            Log.Write("Забираем награду");
	        Log.Write("Забираем награду = "+data_reward.PVP_result_reward_kill);
			ShowReward(data_reward);
			  data_reward = null; 
				is_waiting_pvp_result = false;
                PlayerPrefs.SetInt("is_waiting_pvp_result", 0);
                Log.Write("Забрали награду");
		}

        /// <summary>
        /// Leaving the screen rewinds every panel and tween, so the next enable starts from the
        /// idle lobby.
        /// </summary>
        void OnDisable()
        {
            Debug.Log("Anim_state = 0");
            Anim_state = 0;
            SetDisableNull();
            GeneralPrefs.SetObjActive(Obj_wait_panel, false);
        }

        /// <summary>
        /// Returns the lobby to idle. It stops the countdown and pending flash, re-enables the
        /// enter button and restores the normal poll interval. It hides the countdown, result,
        /// wait-result and wait panels, and snaps the quest, info, door, enter-button,
        /// tracked-panel and own-scale tweens back to their start.
        /// </summary>
        public void SetDisableNull()
        {
            GeneralPrefs.SetTweensToNull(true, Black_back_TA);
            V_wait_time = 0;
            // Uses -1 rather than 0 so that Update_Main's flash block cannot fire.
            time_before_flash = -1;
            Anim_state = 0;
            Btn_enter.enabled = true;
            V_update_time = V_update_time_norm;

            if (Obj_timewait_panel.activeSelf)
                Obj_timewait_panel.SetActive(false);
            // The quest panel is only reset when it is not already at its start.
            if (Obj_quest_panel.GetComponent<TweenScale>().tweenFactor != 0f)
                GeneralPrefs.SetTweensToNull(true, Obj_quest_panel.GetComponent<TweenScale>(), Obj_quest_panel.GetComponent<TweenAlpha>());

            GeneralPrefs.SetTweensToNull(true, TS_info, TA_info);
            if (Obj_pvp_result_panel.activeSelf)
                Obj_pvp_result_panel.SetActive(false);
            if (Obj_pvp_wait_result_panel.activeSelf)
                Obj_pvp_wait_result_panel.SetActive(false);
            if (wait_panel.gameObject.activeSelf)
                wait_panel.gameObject.SetActive(false);
            SetNullDoorTween();

            // The enter button's scale goes straight to its from value, so it is not mid-animation
            // when the lobby reopens.
            TweenScale TS = Btn_enter.GetComponent<TweenScale>();
            TS.tweenFactor = 0;
            TS.value = TS.from;
            ResetPanelsTweens();

			GeneralPrefs.SetTweensToNull(true, GetComponent<TweenScale>());
        }

        /// <summary>
        /// Passing null for both switches the task area to its finished label and leaves the reward
        /// icons as they are.
        /// </summary>
        public void Set_get_reward()
        {
            UpdateTask(null, null);            
        }

        /// <summary>
        /// Keeps result data only while a result is pending; otherwise the data is dropped.
        /// </summary>
        public void Set_reward(PanelData data)
        {
            if (is_waiting_pvp_result)
            {
                data_reward = data;
            }
        }

        public bool HasRewardData()
        {
            return is_waiting_pvp_result && data_reward != null;
        }

        private void ShowReward(PanelData data)
        {
            AudioManager.SwitchBackgroundBattleMusic("pvp");
            
                Debug.Log("============================= Показываем результаты боя!");
                is_waiting_pvp_result = false;
                PlayerPrefs.SetInt("is_waiting_pvp_result", 0);

                // Sorting puts the winner first, which the state flag below relies on.
                data.SortByPoints();

                UIReward_v4.PanelData reward_data = new UIReward_v4.PanelData();
                if (data.PVP_result_reward > 0)
                {
                    reward_data.add_silver.Add(data.PVP_result_reward);
                    reward_data.add_silver_text.Add(ScriptLocalization.Get("reward.res.silver.forBattle"));
                }
                // Kill and best-kill silver are merged into one line: 30 and 20 give a single 50
                // entry. Zero totals add no line.
                if (data.PVP_result_reward_kill + data.PVP_result_reward_kill_best > 0)
                {
                    reward_data.add_silver.Add(data.PVP_result_reward_kill + data.PVP_result_reward_kill_best);
                    reward_data.add_silver_text.Add(ScriptLocalization.Get("reward.res.silver.forFrag"));
                }

                // state is true when the first player after sorting, which is the winner if one is
                // flagged, is the local player.
                reward_data.state = (data.List_players[0].id == Player.player_id);

            reward_data.type = UIReward_v4.RewardType.Colisey;

            reward_data.isSilverLimit = data.silver_limit;
            Log.Write("Показываем окно награды");
            // The player list is assigned before UIReward_v4.inst.Set is called with reward_data.
            UIReward_v4_Colisey.L_players = data.List_players;
            UIReward_v4.inst.Set(reward_data);
        }

        /// <summary>
        /// Applies a lobby response in this order: header, task, queue figures, countdown, small
        /// buttons and first-time tutorial.
        /// </summary>
        public void Set(PanelData data)
        {
            Awake();

            // A result that arrives while the wait panel is still open only speeds up the next
            // poll. With the 9 s interval, time_after_last_request becomes 8.25, already above
            // V_update_time_waiting, so the next Update_Main frame without a countdown sends a
            // request.
            if (data.is_pvp_result)
            {
                if (wait_panel.gameObject.activeSelf)
                {
                    V_update_time = V_update_time_norm;
                    time_after_last_request = V_update_time - 0.75f;

                    return;
                }
                else
                    CurrentState = StateMode.Main;
            }

            UpdateTask(data.PVP_Task, data.PVP_TaskReward);

            Debug.Log("====================== SET");
            need_set = false;
            time_after_last_request = 0;

            L_rating.text = string.Format(ScriptLocalization.fight_yourRating, data.PVP_stat.rating);
            L_league.text = StringTools.GetLeagueString(data.PVP_stat.league_id - 1);
            // league_id must be at least 1, because each lookup here uses league_id - 1.
            Spr_league_quality.sprite2D = ActionManager.Instance.GetComponent<IconCollection>().quality_sprites[data.PVP_stat.league_id - 1];
            Spr_league_color.color = C_league_color[data.PVP_stat.league_id - 1];

            // Queue state. A positive PVP_wait_num shows the wait panel; for example, 3 fills the
            // queue text with 3/5.
            if (data.PVP_wait_num > 0)
            {
                is_on_enter_state = false;
                GeneralPrefs.SetObjActive(Obj_wait_panel);
                L_wait.text = string.Format(ScriptLocalization.fight_queue, data.PVP_wait_num + "/5");

                // If the enter button's scale tween is at its start, the door tweens are placed by
                // SetEndDoorTween instead of being played.
                if (Btn_enter.GetComponent<TweenScale>().tweenFactor == 0) SetEndDoorTween();

                // With PVP_wait_num at 3, figures 0 and 1 slide in and figures 2 and 3 are reset.
                // A figure that is already moving or finished is left alone, so each arrival plays
                // its sound once.
                for (int i = 0; i < 4; i++)
                {
                    if (data.PVP_wait_num > (i + 1))
                    {
                        if (!TP_players_wait[i].enabled && TP_players_wait[i].tweenFactor != 1f)
                        {
                            TP_players_wait[i].value = TP_players_wait[i].from;
                            TP_players_wait[i].tweenFactor = 0;
                            TP_players_wait[i].PlayForward();

							AudioManager.PlaySound(AudioManager.SoundList.WaitPlayersAddOne);
                        }
                    }
                    else
                    {
                        if (TP_players_wait[i].tweenFactor != 0)
                        {
                            TP_players_wait[i].ResetToBeginning();
                            TP_players_wait[i].value = TP_players_wait[i].from;
                            TP_players_wait[i].tweenFactor = 0;
                            TP_players_wait[i].enabled = false;
                        }
                    }
                }
                // Polls faster while queued. The countdown branch below restores the normal
                // interval.
                V_update_time = 0.75f;
            }
            else if (Obj_wait_panel.activeSelf)
            {
                // Leaving the queue hides the panel and puts every figure back.
                Obj_wait_panel.SetActive(false);
                ResetWaitPlayersFigures();
            }

            // A non-zero PVP_wait_time starts or refreshes the countdown. The panel and avatars
            // are only set up the first time it appears.
            if (data.PVP_wait_time != 0)
            {
                is_on_enter_state = false;
                if (!Obj_timewait_panel.activeSelf)
                {
                    // A one-second delay before the panel slides in. Update_Main sets it to 0
                    // before sliding the panel out.
                    Obj_timewait_panel.GetComponent<TweenPosition>().delay = 1.0f;

                    Avatars_pin.Switching();
                    Tween_show_panel(Obj_timewait_panel.GetComponent<TweenPosition>());

                    // Avatars are shown in descending rating order.
                    data.SortByRating();
                    Avatars_pin.InitAvatars(data.List_players, 1);
                    Avatars_pin.SetPin(Obj_timewait_panel.transform, -120, -150, 130);
                    Avatars_pin.show_best = true;
                }

                V_wait_time = data.PVP_wait_time - 0.001f;
                V_update_time = V_update_time_norm;
            }

            // && binds tighter than ||, so the buttons hide when a pending result arrives, the
            // result panel is up, a queue exists or a countdown is running.
            if (data.is_pvp_result && UIFightMain_PVP.is_waiting_pvp_result || Obj_pvp_result_panel.gameObject.activeSelf || data.PVP_wait_num > 0 || data.PVP_wait_time > 0)
            {
                HideSmallButtons();
            }
            else
            {
                ShowSmallButtons();
            }

            panel_data = data;
            if (panel_data.isFirstTimeShown)
            {
                ActionManager.Instance.Tutorial.V_height_sv = 0;
                ActionManager.Instance.Tutorial.Init_OneTimeTutorial(6);
            }
        }

        /// <summary>
        /// Same header update as in Set, but from separate values. leag is 1-based, and rating is
        /// formatted as a string.
        /// </summary>
        public void UpdateHeader(int leag, int rating)
        {
			L_rating.text = string.Format(ScriptLocalization.fight_yourRating, rating.ToString());
            L_league.text = StringTools.GetLeagueString(leag - 1);
            Spr_league_quality.sprite2D = ActionManager.Instance.GetComponent<IconCollection>().quality_sprites[leag - 1];
            Spr_league_color.color = C_league_color[leag - 1];
        }

        private void ResetWaitPlayersFigures()
        {
            ResetWaitPlayersFigures(-1);
        }

        /// <summary>
        /// A num of -1 resets all four figures. Any other value resets only that figure, by jumping
        /// the index to it and leaving after one pass.
        /// </summary>
        private void ResetWaitPlayersFigures(int num)
        {
            for (int i = 0; i < 4; i++)
            {
                if (num != -1) 
                    i = num;
                if (TP_players_wait[i].tweenFactor != 0)
                {
                    TP_players_wait[i].ResetToBeginning();
                    TP_players_wait[i].value = TP_players_wait[i].from;
                    TP_players_wait[i].tweenFactor = 0;
                    TP_players_wait[i].enabled = false;
                }
                if (num != -1)
                    break;
            }
        }

        /// <summary>
        /// Shows the wait-result panel with players in descending rating and the given log. While
        /// that panel is active, Update_Main polls with Coliseum_Update_Wait.
        /// </summary>
        public void Set_wait_result(PanelData data, List<PanelData_fight_log> L_log)
        {
            Awake();
                
            Debug.Log("=================================== WAIT RESULT SET");
            data.SortByRating();
            GeneralPrefs.SetObjActive(wait_panel.gameObject, true);
            wait_panel.Set(data.List_players, L_log);
        }

        private void UpdateTask(PanelData_pvp_Task task, PanelData_pvp_TaskReward reward)
        {
            // A non-null task shows progress; a null one means every task is done.
            if (task != null)
            {
                // Coming back from the finished state, the normal task elements are shown again.
                if (Obj_finished_label.gameObject.activeSelf)
                {
                    Obj_finished_label.gameObject.SetActive(false);
                    Spr2D_ico_gold.transform.parent.gameObject.SetActive(true);
                    Spr2D_progress_fg.transform.parent.gameObject.SetActive(true);
                    L_quest_description.gameObject.SetActive(true);
                    L_quest_progress.gameObject.SetActive(true);
                }

                L_quest_description.text = task.description;
                L_quest_progress.text = string.Format(ScriptLocalization.fight_progress, task.progress_current, task.progress_max);
                // The bar fill is hidden at zero progress. Otherwise its right anchor is the
                // progress fraction, so 3 of 10 gives 0.3.
                if (task.progress_current == 0)
                {
                    if (Spr2D_progress_fg.gameObject.activeSelf) Spr2D_progress_fg.gameObject.SetActive(false);
                }
                else
                {
                    if (!Spr2D_progress_fg.gameObject.activeSelf) Spr2D_progress_fg.gameObject.SetActive(true);
                    Spr2D_progress_fg.rightAnchor.relative = (float)task.progress_current / (float)task.progress_max;
                }

                // The claim button appears only once progress reaches the maximum, and its active
                // state is only touched when it differs.
                bool can = (task.progress_current >= task.progress_max);
                if (Btn_get_quest_reward.gameObject.activeSelf != can) Btn_get_quest_reward.gameObject.SetActive(can);
            }
            else
            {
                // The finished label replaces the icons, bar, claim button and texts.
                if (!Obj_finished_label.gameObject.activeSelf)
                {
                    Obj_finished_label.gameObject.SetActive(true);
                    Spr2D_ico_gold.transform.parent.gameObject.SetActive(false);
                    Spr2D_progress_fg.transform.parent.gameObject.SetActive(false);
                    Btn_get_quest_reward.gameObject.SetActive(false);
                    L_quest_description.gameObject.SetActive(false);
                    L_quest_progress.gameObject.SetActive(false);
                }
            }

            // A null reward keeps the previous icons and numbers.
            if (reward != null)
            {
                SetRewardInt(Spr2D_ico_gold, reward.gold);
                SetRewardInt(Spr2D_ico_exp, reward.exp);
                SetRewardInt(Spr2D_ico_diamonds, reward.diamond);
            }
        }

        /// <summary>
        /// Only buttons that are fully hidden (factor 0) are animated in, so repeated calls do not
        /// restart the show.
        /// </summary>
        void ShowSmallButtons()
        {
            if (Obj_btn_info.GetComponent<TweenScale>().tweenFactor == 0)
                GeneralPrefs.PlayTweenAnimation_show(Obj_btn_info.GetComponent<TweenScale>());
            if (Obj_btn_task.GetComponent<TweenScale>().tweenFactor == 0)
                GeneralPrefs.PlayTweenAnimation_show(Obj_btn_task.GetComponent<TweenScale>());
        }

        /// <summary>
        /// Hides only fully shown buttons, and also closes the quest and info panels if they are
        /// open.
        /// </summary>
        public void HideSmallButtons()
        {
            if (Obj_btn_info.GetComponent<TweenScale>().tweenFactor == 1)
                GeneralPrefs.PlayTweenAnimation_hide(Obj_btn_info.GetComponent<TweenScale>());
            if (Obj_btn_task.GetComponent<TweenScale>().tweenFactor == 1)
                GeneralPrefs.PlayTweenAnimation_hide(Obj_btn_task.GetComponent<TweenScale>());
            On_close_quest();
            On_close_info();
        }

        /// <summary>
        /// Zero hides the icon. Any other number shows it and writes the number into its child
        /// named Label.
        /// </summary>
        void SetRewardInt(UI2DSprite Spr2D, int num)
        {
            if (num == 0)
            {
                if (Spr2D.gameObject.activeSelf)
                    Spr2D.gameObject.SetActive(false);
            }
            else
            {
                if (!Spr2D.gameObject.activeSelf)
                    Spr2D.gameObject.SetActive(true);
                 Spr2D.transform.Find("Label").GetComponent<UILabel>().text = num.ToString();
            }
        }

        /// <summary>
        /// Rewinds and then plays the enter-button tween and both door tweens with their
        /// backgrounds. The button's finish sets Anim_state to 4. onFinished is cleared first so
        /// that repeated runs do not stack callbacks.
        /// </summary>
        void StartDoorTween()
        {
            SetNullDoorTween();
            TweenPosition TP = Btn_enter.GetComponent<TweenPosition>();
            TP.onFinished.Clear();
            EventDelegate.Add(TP.onFinished, () =>
            {
                Debug.Log("Anim_state = 4");
                Anim_state = 4;
            });
            TP.PlayForward();

            TP = Left_door.GetComponent<TweenPosition>();
            TP.PlayForward();
            TP = Left_door.transform.Find("Tween_bg").GetComponent<TweenPosition>();
            TP.PlayForward();

            TP = Right_door.GetComponent<TweenPosition>();
            TP.PlayForward();
            TP = Right_door.transform.Find("Tween_bg").GetComponent<TweenPosition>();
            TP.PlayForward();
        }

        /// <summary>
        /// Resets the five door-related tweens through GeneralPrefs.SetTweensToNull with true.
        /// SetDisableNull and StartDoorTween both rely on it.
        /// </summary>
        void SetNullDoorTween()
        {
            GeneralPrefs.SetTweensToNull(true,
                Btn_enter.GetComponent<TweenPosition>(),
                Left_door.GetComponent<TweenPosition>(),
                Left_door.transform.Find("Tween_bg").GetComponent<TweenPosition>(),
                Right_door.GetComponent<TweenPosition>(),
                Right_door.transform.Find("Tween_bg").GetComponent<TweenPosition>());
        }

        /// <summary>
        /// Passes the same five tweens with false. Set uses it when a queue is shown but the doors
        /// were not played.
        /// </summary>
        void SetEndDoorTween()
        {
            GeneralPrefs.SetTweensToNull(false,
                Btn_enter.GetComponent<TweenPosition>(),
                Left_door.GetComponent<TweenPosition>(),
                Left_door.transform.Find("Tween_bg").GetComponent<TweenPosition>(),
                Right_door.GetComponent<TweenPosition>(),
                Right_door.transform.Find("Tween_bg").GetComponent<TweenPosition>());
        }

        /// <summary>
        /// Snaps the panel last shown by Tween_show_panel to its start pose, deactivates it and
        /// forgets it, with no hide animation or sound.
        /// </summary>
        void ResetPanelsTweens()
        {
            if (Last_tp_shown != null)
            {
                Last_tp_shown.ResetToBeginning();
                Last_tp_shown.tweenFactor = 0;
                Last_tp_shown.Sample(0, true);
                if (Last_tp_shown.gameObject.activeSelf)
                    Last_tp_shown.gameObject.SetActive(false);
                Last_tp_shown = null;
            }
        }

        public void On_enter()
        {
            // The coliseum log memory is cleared on every press, even one that the guard below
            // ignores.
            FENNOVO_log_list_2.ClearMemoryColisey(UIFightPvpArena.BattleType.Colisey.ToString());

            // Repeated presses are ignored until Set reports a queue position or a countdown.
            if (is_on_enter_state) return;
            is_on_enter_state = true;
            
            ResetWaitPlayersFigures();
            AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_Enter);
            
            // The button stays disabled until SetDisableNull re-enables it. When its scale tween
            // finishes, Anim_state becomes 1, which leads to the door animation.
            Btn_enter.enabled = false;
            TweenScale TS = Btn_enter.GetComponent<TweenScale>();
            TS.tweenFactor = 0f;
            TS.value = TS.from;
            TS.onFinished.Clear();
            EventDelegate.Add(TS.onFinished, () =>
            {
                Debug.Log("Anim_state = 1");
                Anim_state = 1;
            });
            TS.PlayForward();
            need_set = true;
        }

        public void On_quest()
        {
            // Opens only from the fully closed state.
            if (Obj_quest_panel.GetComponent<TweenScale>().tweenFactor == 0)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                // The backdrop is shared by the quest, info and slide panels. Its factor is saved
                // and re-sampled after the show call, so it continues from its current fade.
                float tw_value = Black_back_TA.tweenFactor;

                GeneralPrefs.PlayTweenAnimation_show(Obj_quest_panel.GetComponent<TweenScale>(),
                    Obj_quest_panel.GetComponent<TweenAlpha>(), Black_back_TA);

                Black_back_TA.tweenFactor = tw_value;
                Black_back_TA.Sample(tw_value, false);
                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);
            }
        }

        /// <summary>
        /// Closes only from the fully open state, with the same backdrop handling as On_quest.
        /// </summary>
        public void On_close_quest()
        {
            if (Obj_quest_panel.GetComponent<TweenScale>().tweenFactor == 1)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                float tw_value = Black_back_TA.tweenFactor;

                GeneralPrefs.PlayTweenAnimation_hide(Obj_quest_panel.GetComponent<TweenScale>(),
                    Obj_quest_panel.GetComponent<TweenAlpha>(), Black_back_TA);

                Black_back_TA.tweenFactor = tw_value;
                Black_back_TA.Sample(tw_value, false);
                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);
			} 
		}
        
        public void OnRatingClick()
        {
            // A positive needed rating is shown in the tooltip; otherwise the top-league message
            // appears.
            if (neededRating > 0)
            {
                UITooltip.Show(string.Format(ScriptLocalization.tooltip_colisey_ratingNeed, neededRating));
            }
            else
            {
                UITooltip.Show(ScriptLocalization.tooltip_colisey_maxLeage);
            }
        }

        /// <summary>
        /// Unlike On_quest, this starts the backdrop again through PlayTweenAnimations instead of
        /// re-sampling it.
        /// </summary>
        public void On_info()
        {
            if (Obj_info_panel.GetComponent<TweenScale>().tweenFactor == 0)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                float tw_value = Black_back_TA.tweenFactor;
                
                GeneralPrefs.PlayTweenAnimation_show(
                    Obj_info_panel.GetComponent<TweenScale>(),
                    Obj_info_panel.GetComponent<TweenAlpha>(), Black_back_TA);

                GeneralPrefs.PlayTweenAnimations(Black_back_TA);

                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);
            }
        }

        public void On_close_info()
        {
            if (Obj_info_panel.GetComponent<TweenScale>().tweenFactor == 1)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                
                float tw_value = Black_back_TA.tweenFactor;

                GeneralPrefs.PlayTweenAnimation_hide(Obj_info_panel.GetComponent<TweenScale>(),
                    Obj_info_panel.GetComponent<TweenAlpha>(), Black_back_TA);

                Black_back_TA.tweenFactor = tw_value;
                Black_back_TA.Sample(tw_value, false);
                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);
            }
        }

        /// <summary>
        /// Clears the persisted pending-result flag, slides the result panel out and brings the
        /// small buttons back.
        /// </summary>
        public void On_close_pvp_result()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            PlayerPrefs.SetInt("is_waiting_pvp_result", 0);
            Tween_hide_panel(Obj_pvp_result_panel.GetComponent<TweenPosition>());
            
            ShowSmallButtons();
        }

        /// <summary>
        /// Sets time_to_update just above zero, exactly as SpeedUpUpdate does.
        /// </summary>
        public void ForceUpdating()
        {
            time_to_update = 0.001f;
        }

        public void SpeedUpUpdate()
        {
            time_to_update = 0.001f;
        }

        public void Set(PanelData_fight data)
        {
            Set(data, false);
        }

        /// <summary>
        /// Stores the fight data for WinFight and passes it to the arena screen as a coliseum
        /// battle. isFinalLog marks the closing log.
        /// </summary>
        public void Set(PanelData_fight data, bool isFinalLog)
        {
            Awake();
            panel_data_fight = data;
            UIFightPvpArena.Set(UIFightPvpArena.BattleType.Colisey, data, isFinalLog);
        }

        public void Leave()
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }


        /// <summary>
        /// Ends the fight without a server log. The stored log is replaced by one entry from the
        /// local player to the current enemy, with a fixed id and code, marked as a win with one
        /// enemy left, and sent as the final log. is_battle_finished makes it run once.
        /// </summary>
        public void WinFight()
        {
            {
                Debug.Log("WinFight ======================= БЕЗ ЛОГА "+is_battle_finished);
                if (is_battle_finished)
                    return;

                is_battle_finished = true;

                // Needs an earlier Set(PanelData_fight) call, because panel_data_fight is null
                // until then.
                panel_data_fight.L_log.Clear();
                
                PanelData_fight_log log_element = new PanelData_fight_log();
                log_element.player_id = Player.player_id;
                log_element.target_id = panel_data_fight.enemy_id;

                log_element.id = 9000;
                log_element.code = 6;

                panel_data_fight.L_log.Add(log_element);
                panel_data_fight.isWinLog = true;
                panel_data_fight.enemies_left = 1;

                Set(panel_data_fight, true);
            }
        }

        /// <summary>
        /// Marks the battle finished and builds a lose element for the battle log manager.
        /// is_battle_finished makes it run once.
        /// </summary>
        public void LoseFight()
        {
            {
                Debug.Log("LoseFight ======================= БЕЗ ЛОГА "+is_battle_finished);
                if (is_battle_finished)
                    return;

                is_battle_finished = true;

                

                PvpBattleLogManager.LogElement log = new PvpBattleLogManager.LogElement();
                log.aType = PvpBattleLogManager.ActionType.Lose;
                log.attackType = PvpBattleAnimationManager.AnimationAttackType.Enemy_kick_Player;
                Debug.Log("UIFightPvpArena.LogManager.listLogs.Add 19");
            }
        }

        /// <summary>
        /// Uses the server data as the final log. It checks is_battle_finished but does not set it.
        /// </summary>
        public void WinFight(PanelData_fight data)
        {
            if (is_battle_finished)
                return;

            Debug.Log("WinFight ============================ with DATA");
            data.isWinLog = true;
            data.enemies_left = 1;
            Set(data, true);
        }

        /// <summary>
        /// Same as the winning overload, but marks the data as a loss and leaves enemies_left as it
        /// is.
        /// </summary>
        public void LoseFight(PanelData_fight data)
        {
            if (is_battle_finished)
                return;

            Debug.Log("loseFight ============================ with DATA");
            data.isLoseLog = true;
            Set(data, true);
        }

        /// <summary>
        /// The slide panel currently shown through Tween_show_panel. At most one is tracked.
        /// </summary>
        TweenPosition Last_tp_shown = null;
        /// <summary>
        /// Slides the previous panel out first, so only one slide panel is open at a time.
        /// </summary>
        void Tween_show_panel(TweenPosition TP)
        {
            if (Last_tp_shown != null)
            {
                Tween_hide_panel(Last_tp_shown);
            }

            if (!TP.gameObject.activeSelf) TP.gameObject.SetActive(true);

            // Clears any hide callback left over from an earlier Tween_hide_panel, so the panel
            // does not switch itself off after showing.
            TP.onFinished.Clear();

            float tw_value = Black_back_TA.tweenFactor;
            GeneralPrefs.PlayTweenAnimation_show(GeneralPrefs.AnimationSpeed.medium, TP, Black_back_TA);
            Black_back_TA.tweenFactor = tw_value;
            Black_back_TA.Sample(tw_value, false);
            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);

            Last_tp_shown = TP;
        }

        /// <summary>
        /// The object is activated so the tween can play, and the finish callback deactivates it
        /// again.
        /// </summary>
        void Tween_hide_panel(TweenPosition TP)
        {
            if (!TP.gameObject.activeSelf) TP.gameObject.SetActive(true);

            TP.onFinished.Clear();
            EventDelegate.Add(TP.onFinished, () =>
            {
                if (TP.gameObject.activeSelf) TP.gameObject.SetActive(false);
            });

            float tw_value = Black_back_TA.tweenFactor;
            GeneralPrefs.PlayTweenAnimation_hide(GeneralPrefs.AnimationSpeed.medium, TP, Black_back_TA);
            Black_back_TA.tweenFactor = tw_value;
            Black_back_TA.Sample(tw_value, false);
            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);

            // The panel is only forgotten if it is the tracked one.
            if (TP == Last_tp_shown)
            {
                Last_tp_shown = null;
            }
        }

        public void OnExit()
        {
            // Unlike Leave, this increments Request_number before asking for the main menu, and
            // plays no click sound.
            ActionManager.Request_number++;
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
        }

        /// <summary>
        /// Toggle. A positive time_to_update, including the 0.001 set by ForceUpdating, becomes -1;
        /// zero or negative becomes 1.
        /// </summary>
        public void OnDisableUpdating()
        {
            if (time_to_update > 0)
            {
                Debug.Log("Апдейт отключен");
                time_to_update = -1f; 
            }
            else
            {
                Debug.Log("Апдейт включен");
                time_to_update = 1f;
            }
        }

		#region Лог боя данные
        [HideInInspector]
        public float wait_dodge;
        [HideInInspector]
        public string Player_name;
        [HideInInspector]
        public string Target_name;
        [HideInInspector]
        public bool Target_gender_man = true;
        
        /// <summary>
        /// Lobby response model. PVP_wait_num is the queue count, PVP_wait_time the countdown
        /// seconds, and the result fields hold silver for the battle and for kills.
        /// </summary>
        public class PanelData
        {
            public PanelData_pvp_status PVP_stat = new PanelData_pvp_status();
            public PanelData_pvp_Task PVP_Task = null;
            public PanelData_pvp_TaskReward PVP_TaskReward = null;
            public List<players> List_players = new List<players>();
            public int PVP_wait_num = 0;
            public int PVP_wait_time = 0;
            public bool is_pvp_result = false;
            public int PVP_result_reward = 0;
            public int PVP_result_reward_kill = 0;
            public int PVP_result_reward_kill_best = 0;
            public bool silver_limit;
            public bool isFirstTimeShown;

            /// <summary>
            /// Selection sort by descending points; ties keep earlier entries first because the
            /// comparison is strict. The first player flagged as winner is then moved to the front.
            /// With points 5, 9, 7 and the 7 as winner, the list becomes 9, 7, 5 and then 7, 9, 5.
            /// </summary>
            public void SortByPoints()
            {
                List<players> list = new List<players>();
                int counter = 10;
                while (List_players.Count > 0)
                {
                    // The counter allows at most eleven passes. Players not moved by then are left
                    // out of the new list.
                    if (counter-- < 0)
                    {
                        Debug.Log("================== ///// Экстренное завершение цикла");
                        break;
                    }
                    
                    players nearest_to_up = List_players[0];
                    for (int i = 1; i < List_players.Count; i++)
                    {
                        if (nearest_to_up.points < List_players[i].points)
                            nearest_to_up = List_players[i];
                    }

                    list.Add(nearest_to_up);
                    List_players.Remove(nearest_to_up);
                }

                int ind = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].winner)
                    {
                        ind = i;
                        break;
                    }
                }
                // ind stays 0 when no winner is found or the winner already leads, so nothing
                // moves.
                if (ind != 0)
                {
                    players target_player = new players();
                    target_player = list[ind];
                    list.RemoveAt(ind);
                    list.Insert(0, target_player);
                }

                List_players = list;
            }

            /// <summary>
            /// Same selection sort, with the same eleven-pass limit, but by descending rating and
            /// without moving a winner.
            /// </summary>
            public void SortByRating()
            {
                List<players> list = new List<players>();
                int counter = 10;
                while (List_players.Count > 0)
                {
                    if (counter-- < 0)
                    {
                        Debug.Log("================== ///// Экстренное завершение цикла");
                        break;
                    }
                    players nearest_to_up = List_players[0];
                    for (int i = 1; i < List_players.Count; i++)
                    {
                        if (nearest_to_up.rating < List_players[i].rating)
                            nearest_to_up = List_players[i];
                    }

                    list.Add(nearest_to_up);
                    List_players.Remove(nearest_to_up);
                }

                List_players = list;
            }
        }

        /// <summary>
        /// Snapshot of one fight step for the arena screen: both fighters, the local player's
        /// ability state and the message log.
        /// </summary>
        public class PanelData_fight
        {
            public PanelData_fight() { }

            public PanelData_fight(JSONObject response, bool isSwitched)
            {
                JSONObject data_pvp_fight = response.GetObject("pvp_fight");

                JSONObject data_player = data_pvp_fight.GetObject("player");
                JSONObject data_target = data_pvp_fight.GetObject("target");
                Debug.LogError(data_target.ToString());
                Debug.LogError(data_target.GetString("name"));
                

                player_name = data_player.GetString("name");

                // Strength, defense and maximum health come from the local Player, not from the
                // response.
                player_strength = Player.strength;
                player_defense = Player.defense;

                player_health_max = Player.health;
                player_health = data_player.GetInt("health_left");
                // Health before the last hit: health_left 80 and last_damage 20 give 100.
                player_health_prev = player_health + data_player.GetInt("last_damage");

                player_texture_str = data_player.GetString("avatar");

                attack_counter = data_player.GetInt("attack_count");

                // Optional keys keep their field defaults when absent.
                if (data_player.ContainsKey("dodge"))
                    is_can_dodge = data_player.GetBoolean("dodge");
                if (data_player.ContainsKey("dodge_cooldown"))
                    wait_dodge = data_player.GetInt("dodge_cooldown");

                if (data_player.ContainsKey("coef_rage"))
                    coefRage = data_player.GetFloat("coef_rage");
                if (data_player.ContainsKey("coef_punch"))
                    coefPunch = data_player.GetFloat("coef_punch");
                // Block and protect coefficients are read from the target object, while rage and
                // punch come from the player.
                if (data_target.ContainsKey("coef_block"))
                    coefBlock = data_target.GetFloat("coef_block");
                if (data_target.ContainsKey("coef_protect"))
                    coefProtect = data_target.GetFloat("coef_protect");

                // Heal button state: 2 when isCanHealing is true, otherwise 1 when isCanHeal is
                // true, otherwise 0.
                healButtonStat = 0;
                if (data_player.ContainsKey("isCanHealing") && data_player.GetBoolean("isCanHealing"))
                    healButtonStat = 2;
                else if (data_player.ContainsKey("isCanHeal") && data_player.GetBoolean("isCanHeal"))
                    healButtonStat = 1;

                playerAttackNumber = data_pvp_fight.GetInt("players_left");
                Debug.LogError("playerAttackNumber = "+playerAttackNumber);

                enemy_id = data_target.GetInt("player_id");
                enemy_name = data_target.GetString("name");

                enemy_strength = data_target.GetInt("strength");
                enemy_defense = data_target.GetInt("defense");

                enemy_health_max = data_target.GetInt("health");
                enemy_health = data_target.GetInt("health_left");
                enemy_health_prev = enemy_health + data_target.GetInt("last_damage");
                if (data_target.ContainsKey("last_damage_id"))
                    enemy_last_damage_id = data_target.GetInt("last_damage_id");

                enemy_texture_str = data_target.GetString("avatar");

                if (data_target.ContainsKey("leader"))
                    enemy_force = data_target.GetBoolean("leader");

                // A switched enemy sets enemy_switched and skips reading enemy_dodged.
                if (isSwitched)
                    enemy_switched = true;
                else if (data_target.ContainsKey("enemy_dodged"))
                    enemy_dodged = data_target.GetBoolean("enemy_dodged");

                // Without dodge_time, the enemy dodge time is 1000.
                if (data_target.ContainsKey("dodge_time")) enemyDodgeTime = data_target.GetInt("dodge_time");
                else { enemyDodgeTime = 1000;}

                // Messages at the top level of the response take priority over those inside
                // pvp_fight.
                JSONArray messages = null;
                if (response.ContainsKey("messages"))
                {
                    messages = response.GetArray("messages");
                }
                else if (data_pvp_fight.ContainsKey("messages"))
                {
                    messages = data_pvp_fight.GetArray("messages");
                }
                if (messages != null && messages.Length > 0)
                {
                    foreach (object response1 in messages)
                    {

                        // Each message becomes a log entry, and ab stays null when the message has
                        // none.
                        JSONObject data1 = new JSONObject(response1);

                        PanelData_fight_log element = new PanelData_fight_log();
                        element.id = data1.GetInt("id");
                        element.code = data1.GetInt("code");
                        element.player_id = data1.GetInt("player_id");
                        element.player_name = data1.GetString("name");
                        if (data1.ContainsKey("ab"))
                            element.ab = data1.GetString("ab");
                        element.damage = data1.GetInt("damage");
                        element.target_id = data1.GetInt("target_id");
                        element.target_name = data1.GetString("target_name");

                        L_log.Add(element);
                    }
                }
                
            }

            /// <summary>
            /// Drops entries already handled (id at or below lastMessageId) and every entry with
            /// code 9, whatever its target. It records the highest remaining id in lastId, then
            /// orders the log by ascending id. With lastMessageId 5 and ids 7, 3, 6, the log
            /// becomes 6, 7 and lastId is 7. An empty log returns early and leaves lastId
            /// unchanged; if everything is dropped, lastId becomes -1.
            /// </summary>
            public void CutAndSortingMessages(int lastMessageId)
            {
                if (L_log.Count == 0) return;

                int tempLastMessageId = -1;
                for (int i = 0; i < L_log.Count; i++)
                {
                    if (L_log[i] != null)
                    {
                        
                        if (L_log[i].id <= lastMessageId)
                        {
                            L_log.RemoveAt(i);
                            // Steps back after each removal so the entry now at i is not skipped.
                            i--;
                        }
                        else if (L_log[i].code == 9 && L_log[i].target_id != Player.player_id)
                        {
                            L_log.RemoveAt(i);
                            i--;
                        }
                        else if (L_log[i].code == 9 && L_log[i].target_id == Player.player_id)
                        {
                            L_log.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            if (tempLastMessageId < L_log[i].id)
                                tempLastMessageId = L_log[i].id;
                        }
                    }
                }
                lastId = tempLastMessageId;

                // Selection sort that takes the smallest remaining id on each pass.
                List<PanelData_fight_log> list = new List<PanelData_fight_log>();
                while (L_log.Count > 0)
                {
                    PanelData_fight_log nearest_to_up = null;
                    foreach (PanelData_fight_log element1 in L_log)
                    {
                        if (nearest_to_up == null || nearest_to_up.id > element1.id)
                            nearest_to_up = element1;
                    }

                    list.Add(nearest_to_up);
                    L_log.Remove(nearest_to_up);
                }

                L_log = list;
            }

            /// <summary>
            /// Highest id in the log, or 0 when the log is empty or holds no positive id.
            /// </summary>
            public int GetLastLogId()
            {
                int id = 0;
                for (int i = 0; i < L_log.Count; i++)
                {
                    if (L_log[i].id > id)
                        id = L_log[i].id;
                }
                return id;
            }

            /// <summary>
            /// Removes entries where prevTargetId is the actor or the target, except those aimed at
            /// the local player. When isAddTolog is set, each removed entry is first passed to
            /// PvP.AddMessageToLog. i only advances when an entry is kept. With prevTargetId 7, an
            /// entry from 7 to another player is removed, while one from 7 to the local player
            /// stays.
            /// </summary>
            public void CutUnactualLogs(int prevTargetId, FightPVPcomponent PvP, bool isAddTolog)
            {
                int i = 0;
                while (i < L_log.Count)
                {
                    if (i < L_log.Count)
                    {
                        if ((L_log[i].player_id == prevTargetId || L_log[i].target_id == prevTargetId)
                            && (L_log[i].target_id != Player.player_id))
                        {
                            Debug.Log("НЕАКТУАЛЬНОЙ ЛОГ = " + L_log[i].target_id + "  damage = " + L_log[i].damage);
							if(isAddTolog)
                                PvP.AddMessageToLog(L_log[i], true, false);

                            L_log.RemoveAt(i);
                        }
                        else
                            i++;
                    }
                    else
                        break;
                }
            }
            
			/// <summary>
			/// Dodge cooldown taken from dodge_cooldown; -1 when the response has none.
			/// </summary>
			public float wait_dodge = -1; 
			
            public string player_name;
            public int player_strength;
            public int player_defense;
            public int player_health_max;
            public int player_health_prev;
            public int player_health;
            public bool player_hasBonus = false;
            public string player_texture_str;
            public bool is_can_dodge = false;
            public int attack_counter = 0;
            public float coefRage = 0;
            public float coefPunch = 0;
            public float coefBlock = 0;
            public float coefProtect = 0;
            public int healButtonStat = 0;
            /// <summary>
            /// Set from players_left in the response.
            /// </summary>
            public int playerAttackNumber = -1;
            public int enemyDodgeTime = -1;

            public int enemy_id;
            public string enemy_name;
            public string enemy_clan;
            public int enemy_clan_gerb;
            public string enemy_clanRange;
            public int enemy_strength;
            public int enemy_defense;
            public int enemy_health_max;
            public int enemy_health_prev;
            public int enemy_health;
            public int enemy_last_damage_id;
            public string enemy_texture_str;
            public bool enemy_force;
            public bool enemy_dodged;
            public bool enemy_switched = false;
            public bool enemy_hasBonus = false;

            public bool isSyncronus = false;
            /// <summary>
            /// WinFight sets this to 1 for the final log.
            /// </summary>
            public int enemies_left = 0;

            public List<PanelData_fight_log> L_log = new List<PanelData_fight_log>();

            /// <summary>
            /// Highest id kept by CutAndSortingMessages; -1 until it runs.
            /// </summary>
            public int lastId = -1;

            public bool isLoseLog = false;
            public bool isWinLog = false;
        }

        /// <summary>
        /// One fight message. code selects the kind of event, and ab names the ability, which
        /// ConvertFromHeroTornament fills for code 4.
        /// </summary>
        public class PanelData_fight_log
        {
            public PanelData_fight_log() { }

            /// <summary>
            /// Maps a hero tournament log entry onto the coliseum log format. Id, damage and both
            /// sides copy straight across, and the action number becomes a code; ability actions
            /// all become code 4 with a name in ab. Unmapped actions keep their number as the code
            /// and also copy the value.
            /// </summary>
            public void ConvertFromHeroTornament(UIHeroTournament.PanelData_FightLog data)
            {
                id = data.num;
                damage = data.value;
                player_id = data.from_id;
                player_name = data.from_name;
                target_id = data.to_id;
                target_name = data.to_name;

                switch (data.action)
                {
                    case 1: //получены повреждения
                    case 12:// из пропущщенных атак
                        code = 8;
                        break;
                    case 2: //Взят на слом
                        code = 10;
                        // This action is recorded with actor and target swapped.
                        ReversePlayerTarget();
                        break;
                    case 3: //ярость
                        code = 4;  ab = "rage";
                        break;
                    case 4: //Зарядика
                        code = 4; ab = "punch";
                        break;
                    case 5: //Блок
                        code = 4; ab = "block";
                        
                        break;
                    case 6: //Защита
                        code = 4; ab = "protect";
                        break;
                    case 7: //Уворот
                        code = 4; ab = "dodge";
                        break;
                    case 9: //побочка ярости
                    case 10://побочка защиты
                    case 11://побочка
                        code = 5;
                        break;
                    default:
                        code = data.action;
                        value = data.value;
                        break;
                }
            }

            /// <summary>
            /// Swaps the id and name pairs of actor and target.
            /// </summary>
            public void ReversePlayerTarget()
            {
                int player_id_temp = target_id;
                string player_name_temp = target_name;
                target_id = player_id;
                target_name = player_name;
                player_id = player_id_temp;
                player_name = player_name_temp;
            }

            public int id = -1;
            public int code = -1;
            public string ab;
            public int player_id = -1;
            public string player_name = string.Empty;
            public int target_id = -1;
            public string target_name = string.Empty;
            public int damage;
            public int value;
        }

        /// <summary>
        /// Player entry in lobby, queue and result lists. points and winner drive SortByPoints, and
        /// rating drives SortByRating.
        /// </summary>
        public class players
        {
            public players() { }
            public int id;
            public string name;
            public string img;
            public int rating;
            public bool myself;
            public bool winner;
            public int points;
            public float health_left;
            public float health_max;
        }

        public class PanelData_pvp_status
        {
            public PanelData_pvp_status() { }
            public int rating;
            public int league_id;
        }

        /// <summary>
        /// progress_current over progress_max feeds the task bar and decides when the claim button
        /// appears.
        /// </summary>
        public class PanelData_pvp_Task
        {
            public PanelData_pvp_Task() { }

            public string name = string.Empty;
            public string description = string.Empty;
            public int progress_current;
            public int progress_max;
        }

        /// <summary>
        /// UpdateTask shows gold, exp and diamond; a zero amount hides its icon.
        /// </summary>
        public class PanelData_pvp_TaskReward
        {
            public PanelData_pvp_TaskReward() { }
            public int gold;
            public int silver;
            public int exp;
            public int diamond;
        }

        public class PanelData_pvp_wait
        {
            public PanelData_pvp_wait() { }
            public int rating;
            public int league_id;
        }

        public enum AnimationTypes
        {
            Null,

            Ability_player,
            Ability_target,

            Kick_player_target,
            Kick_player_other,
            Kick_target_player,
            Kick_target_other,
            Switch,

            Win,
            Lose
        }

        /// <summary>
        /// A queued animation step held in L_b_anims.
        /// </summary>
        public class BattleAnimation
        {
            public AnimationTypes Type;
            public string Str_tag;
            public int V_int;
            public int V_health;
            public PanelData_fight pd_post;
            public bool is_ready_to_next;
            public float wait_time;
            public int V_stage;
        }

        public List<BattleAnimation> L_b_anims = new List<BattleAnimation>();
        #endregion

        float currTime = 0;
        public UI2DSprite sprIndicatorSendAttack;

        /// <summary>
        /// Guard for the win and lose methods. Only the parameterless versions set it.
        /// </summary>
        bool is_battle_finished = false;
    }
}
